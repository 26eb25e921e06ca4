// The start: does the engine's part and no more. It sets up the stand-in engine, loads the first scene
// (InitializerScene, or the scene named as the first argument) and runs frames until the game calls
// Application.Quit() or --frames N frames have passed. The game reads its own arguments (-load, -quit ...)
// from Environment.GetCommandLineArgs(), the whole command line, as it does under the engine: it picks
// out its own options and their values and passes over the scene name and --frames N.
// Usage: dotnet run --project run -- [SceneName] [game arguments...] [--frames N]
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        var sceneName = args.Length > 0 && !args[0].StartsWith("-") ? args[0] : "InitializerScene";
        int? frames = null;
        int framesAt = Array.IndexOf(args, "--frames");
        if (framesAt >= 0 && framesAt + 1 < args.Length) frames = int.Parse(args[framesAt + 1]);

        // Loads the game's assembly, where the scene classes are.
        _ = typeof(Dorsadex.DataDrivens.DataDriven).Assembly;
        if (EngineHost.FindSceneClass(sceneName) == null)
        {
            Console.WriteLine($"{sceneName} is not in the build yet (see build/NotYetBuilt.props).");
            return 1;
        }

        Prefabs.PrefabContents.Register();
        EngineHost.Setup();
        EngineHost.LoadScene(sceneName);
        EngineHost.Run(frames);
        return 0;
    }
}
