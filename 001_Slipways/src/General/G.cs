/*
 * Holds the current World and SceneRoot in static fields and exposes shortcuts to models and
 * services inside that world. ResetWorld must run before any accessor other than IsInitialized and
 * SceneRoot, because every other lookup dereferences the stored world; LoadingScene calls it
 * during its early init. Registry models come from the world's single instance of each type, and
 * services come from its service registry. Each property looks its target up again on every read
 * instead of caching it.
 */
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.Services;
using Slipways.General.Audio;
using Slipways.General.Bookkeeping;
using Slipways.General.Modding;
using Slipways.General.Templates;
using Slipways.General.UI;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Scripts;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Unlocks;
using Slipways.Rendering;
using Slipways.General.Canvases;

namespace Slipways.General
{
    /// <summary>
    /// Global accessors to many things.
    /// </summary>
    public static class G
    {
        private static World s_world;
        private static SceneRoot s_scene;

        public static void ResetWorld(World world, SceneRoot scene)
        {
            s_world = world;
            s_scene = scene;
        }

        /// <summary>
        /// Strict lookup through the registry's Get; every service accessor except Audio goes
        /// through here.
        /// </summary>
        private static T GetService<T>() where T : class, IService =>
            s_world.Services.Get<T>();

        /// <summary>
        /// Goes through GetIfAvailable, and callers guard the result with ?., as LoadingScene.Load
        /// does for Audio.
        /// </summary>
        private static T GetServiceSafely<T>() where T : class, IService =>
            s_world.Services.GetIfAvailable<T>();

        /// <summary>
        /// World.Only&lt;T&gt; fetches the single model of that type held by the world.
        /// </summary>
        private static T GetModel<T>() where T : class, IModel =>
            s_world.Only<T>();

        /// <summary>
        /// False until ResetWorld stores a world; the first LoadingScene.Load, made from
        /// InitializerScene, runs before any LoadingScene has reset it.
        /// </summary>
        public static bool IsInitialized => s_world != null;

        public static SceneRoot SceneRoot => s_scene;

        public static ConstantRegistry Constants => GetModel<ConstantRegistry>();
        public static QualityRegistry Qualities => GetModel<QualityRegistry>();
        public static UnlockRegistry Unlocks => GetModel<UnlockRegistry>();
        public static Triggering Triggering => GetModel<Triggering>();
        public static GlobalConditions Conditions => GetModel<GlobalConditions>();
        public static TechSystem Technology => GetModel<TechSystem>();

        public static AssetService Assets => GetService<AssetService>();
        public static Templating Templating => GetService<Templating>();
        public static IconResolver IconResolver => GetService<IconResolver>();
        public static AudioService Audio => GetServiceSafely<AudioService>();
        public static ScriptingService Scripting => GetService<ScriptingService>();
        public static DelayedCollector Collector => GetService<DelayedCollector>();
        public static CommonAssetsService CommonAssets => GetService<CommonAssetsService>();

        public static World World => s_world;
        public static ServiceRegistry Services => s_world.Services;
    }
}
