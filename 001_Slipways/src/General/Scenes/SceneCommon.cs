using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Services;
using Slipways.General.Audio;
using Slipways.General.Billboards;
using Slipways.General.Bookkeeping;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Modding;
using Slipways.General.Noises;
using Slipways.General.Templates;
using Slipways.General.Templates.Processors;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.Main.Generation;
using Slipways.Main.Scripts.Consoles;
using Slipways.Rendering;
using Slipways.Rendering.DetailLevels;
using Slipways.Rendering.Nebulas;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;

namespace Slipways.General.Scenes
{
    /// <summary>
    /// Set-up shared by the game's scenes: the type cache at start, and the services every scene
    /// expects beside the world's built-in ones.
    /// </summary>
    public static class SceneCommon
    {
        /// <summary>
        /// Builds the cache of the program's type names once, up front, so saving, loading and
        /// data references don't pay for the assembly scan mid-game.
        /// </summary>
        public static void ConfigureTypeCache()
        {
            TypeNameCache.Grab();
        }

        /// <summary>
        /// Services needed before the game data is set up: the store integration, audio, the
        /// canvas, frame-end scheduling, delayed destruction, assets (bundles load during setup),
        /// templating and the formatting of errors.
        /// </summary>
        public static void PrepareCrucialServices(ServiceRegistry services)
        {
            // Exactly one store answers as IStoreIntegration; with none configured the game runs
            // without one.
            if (FeatureFlags.SteamIntegration)
            {
                SteamService.Setup(services);
            }
            else if (FeatureFlags.GOGIntegration)
            {
                GOGService.Setup(services);
            }
            else
            {
                NoIntegrationService.Setup(services);
            }

            AudioService.Setup(services);
            services.Register(Spawn<CanvasService>("UI/MainCanvas"));
            services.Register(Spawn<EofService>("Services/EofService"));
            services.Register(Spawn<DelayedCollector>("Services/DelayedCollector"));
            services.Register(Spawn<RealtimeService>("Services/RealtimeService"));
            services.Register(Spawn<AppEventsService>("Services/AppEventsService"));
            services.Register(new AssetService());
            services.Register(new DebugFormattingService());

            var templating = services.Register(new Templating());
            templating.AddProcessor(services.Register(new PropertyExplainer()));
            templating.AddProcessor(services.Register(new RefExpander()));
            // After the references, whose names it emphasises.
            templating.AddProcessor(services.Register(new MarkupExpander()));

            APIService.Setup(services);
        }

        /// <summary>
        /// Services the scene's models and views use once the game data is in.
        /// </summary>
        public static void PrepareCommonServices(ServiceRegistry services)
        {
            services.Register(Spawn<IconResolver>("UI/IconResolver"));
            services.Register(Spawn<LanguageService>("Services/LanguageService"));
            services.Register(Spawn<CommonAssetsService>("Services/CommonAssets"));

            var billboards = Spawn<BillboardingService>("Services/BillboardingService");
            // Billboards face the scene's camera.
            billboards.camera = services.Get<CameraService>().Camera;
            services.Register(billboards);

            services.Register(Spawn<NoiseService>("Services/NoiseService"));
            services.Register(Spawn<GraphicsDetailService>("Services/GraphicsDetail"));
            services.Register(Spawn<NebulaGenerator>("Rendering/NebulaGenerator"));
            services.Register(Spawn<PlanetGenerationService>("Rendering/PlanetGeneration"));
        }

        /// <summary>
        /// The service's object if one is already in the scene (or kept from an earlier scene),
        /// else a new one from its prefab.
        /// </summary>
        private static T Spawn<T>(string prefabPath) where T : Component
        {
            var existing = Object.FindObjectOfType<T>();
            if (existing != null)
            {
                return existing;
            }
            var instance = Object.Instantiate(Resources.Load<GameObject>(prefabPath));
            instance.name = typeof(T).Name;
            return instance.GetComponent<T>() ?? instance.AddComponent<T>();
        }
    }
}
