using Xunit;

// The engine stand-in's frame loop, keyboard and scene are one per process, as the engine's are:
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestSetup
{
    // The placeholder prefabs' stand-in content, as the start registers it.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RegisterPrefabContents() => Prefabs.PrefabContents.Register();
}
