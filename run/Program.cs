// The start: does the engine's part and no more. It makes the first scene (InitializerScene, or the
// scene named as the first argument) and runs the stand-in engine's frames.
using System;
using System.Linq;

public static class Program
{
    public static int Main(string[] args)
    {
        var sceneName = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : "InitializerScene";
        var game = typeof(Dorsadex.DataDrivens.DataDriven).Assembly;
        var sceneClass = game.GetTypes().FirstOrDefault(t => t.Name == sceneName);
        if (sceneClass == null)
        {
            Console.WriteLine($"{sceneName} is not in the build yet (see build/NotYetBuilt.props).");
            return 1;
        }
        Console.WriteLine($"{sceneName} is in the build, but the engine stand-in cannot run scenes yet.");
        return 1;
    }
}
