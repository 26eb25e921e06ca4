using System.Linq;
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
            PrefabContents();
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

            var noise = Spawn<NoiseService>("Services/NoiseService");
            if (noise.noiseTexture == null || noise.noiseTexture.width < noise.noiseResolution)
            {
                noise.noiseTexture = NoiseTexture(noise.noiseResolution);
            }
            services.Register(noise);

            var graphicsDetail = Spawn<GraphicsDetailService>("Services/GraphicsDetail");
            DetailLevels(graphicsDetail.definitions);
            services.Register(graphicsDetail);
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

        /// <summary>
        /// The named elements of the modular blocks, as their code addresses them.
        /// </summary>
        private static readonly string[] s_modularElements =
        {
            "AltText", "Blocks", "CenteredText", "Checkmark", "Cost", "CostText", "Darkening", "Description", "Effects",
            "From", "FullArt", "GamepadIcon", "Greening", "Icon", "LevelInfo", "Main", "MainImage", "MainText", "Mark",
            "Name", "Padlock", "Place", "Respect", "RightAnnotation", "Score", "ScoreText", "Source", "SourcesText",
            "TitleBar", "Upgrade", "ValueText",
        };

        /// <summary>
        /// What the prefabs carry where the code reads it by name or index, for prefabs the engine
        /// stand-in gives as blanks: a modular block's named elements (each with a text and an
        /// image named after it), a music's parts (ambience and highlight by level), a potential's
        /// styles (the default "normal" one, the only key the scripts give), the icon resolver's
        /// gamepad atlas (the one it reads, "pad_xbox"), the briefing hologram's sprite variant
        /// ("columnless", the one the briefing window names), the how-to-play's video list (a few
        /// videos in two sections, captioned from the English sheet), and the planet
        /// generation's engine specs (one per engine class, each with a blank asset for
        /// every asset field of the engine's config).
        /// </summary>
        private static void PrefabContents()
        {
            Placeholders.Contents<UI.BlockLists.Blocks.BlkHVModular>(block =>
            {
                if (block.elements != null && block.elements.Length > 0)
                {
                    return;
                }
                var elements = new RectTransform[s_modularElements.Length];
                for (int i = 0; i < elements.Length; i++)
                {
                    var element = new GameObject(s_modularElements[i], typeof(RectTransform));
                    element.transform.SetParent(block.transform, false);
                    var text = new GameObject(s_modularElements[i] + "Text", typeof(RectTransform));
                    text.transform.SetParent(element.transform, false);
                    text.AddComponent<TMPro.TextMeshProUGUI>();
                    var image = new GameObject(s_modularElements[i] + "Image", typeof(RectTransform));
                    image.transform.SetParent(element.transform, false);
                    image.AddComponent<UnityEngine.UI.Image>();
                    elements[i] = (RectTransform)element.transform;
                }
                block.elements = elements;
            });
            Placeholders.Contents<Audio.Highlights.MultipartMusic>(music =>
            {
                if (music.parts != null && music.parts.Length > 0)
                {
                    return;
                }
                music.parts = new Audio.Highlights.MultipartMusic.Part[5];
                for (int i = 0; i < music.parts.Length; i++)
                {
                    music.parts[i] = new Audio.Highlights.MultipartMusic.Part { clip = new AudioClip { name = music.name + " " + i, length = 60f } };
                }
            });
            Placeholders.Contents<Main.Things.Potentials.Views.VPotential>(potential =>
            {
                if (potential.styles != null && potential.styles.Length > 0)
                {
                    return;
                }
                potential.styles = new[]
                {
                    new Main.Things.Potentials.Views.VPotential.PotentialStyle
                    {
                        key = "normal",
                        sphereMaterial = new Material((Shader)null) { name = "normal sphere" },
                        ringMaterial = new Material((Shader)null) { name = "normal ring" },
                        maxHighlight = 1f,
                    },
                };
            });
            Placeholders.Contents<UI.IconResolver>(resolver =>
            {
                if (resolver.namedAtlases != null && resolver.namedAtlases.Length > 0)
                {
                    return;
                }
                resolver.namedAtlases = new[] { new Data.KeyedSpriteAtlas { key = "pad_xbox", atlas = new UnityEngine.U2D.SpriteAtlas { name = "pad_xbox" } } };
            });
            Placeholders.Contents<Toplevel.Preps.Views.Briefings.HVComputerHologram>(hologram =>
            {
                if (hologram.spriteVariants != null && hologram.spriteVariants.Length > 0)
                {
                    return;
                }
                hologram.spriteVariants = new[] { new Data.KeyedSprite { key = "columnless", sprite = Resources.Load<Sprite>("Chrome/columnless") } };
            });
            Placeholders.Contents<Video.VideoList>(list =>
            {
                if (list.videos != null && list.videos.Length > 0)
                {
                    return;
                }
                list.rootPath = "videos";
                list.captionsRoot = "howto";
                list.videos = new[]
                {
                    new Video.VideoList.VideoEntry { videoName = "basics-map", chapter = true },
                    new Video.VideoList.VideoEntry { videoName = "basics-slipways" },
                    new Video.VideoList.VideoEntry { videoName = "economy-trade", chapter = true },
                };
            });
            Placeholders.Contents<Main.Generation.PlanetGenerationService>(service =>
            {
                if (service.engines == null || service.engines.GetComponents<Main.Generation.EngineSpec>().Length > 0)
                {
                    return;
                }
                foreach (var engineClass in s_engineClasses)
                {
                    var spec = service.engines.AddComponent<Main.Generation.EngineSpec>();
                    spec.className = engineClass.FullName;
                    spec.parameters = EngineParameters(engineClass);
                }
            });
        }

        /// <summary>
        /// The planet generation engines, each registered under its EngineID.
        /// </summary>
        private static readonly System.Type[] s_engineClasses =
        {
            typeof(Main.Generation.Earthlikes.EarthlikeEngine), typeof(Main.Generation.Earthlikes.SwampEngine),
            typeof(Main.Generation.Custom.CustomEngine), typeof(Main.Generation.Mining.MiningPlanetEngine),
            typeof(Main.Generation.Primordials.PrimordialEngine), typeof(Main.Generation.Lavas.LavaEngine),
            typeof(Main.Generation.Forges.ForgeworldEngine), typeof(Main.Generation.Forges.RemnantEngine),
            typeof(Main.Generation.Placeholders.PlaceholderEngine),
        };

        /// <summary>
        /// A blank asset of the field's type for each asset field of the engine's config (the type of
        /// its _config field).
        /// </summary>
        private static Main.Generation.EngineSpec.ConfigValue[] EngineParameters(System.Type engineClass)
        {
            System.Reflection.FieldInfo configField = null;
            for (var type = engineClass; type != null && configField == null; type = type.BaseType)
            {
                configField = type.GetField("_config", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }
            return configField.FieldType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                .Where(f => typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                .Select(f => new Main.Generation.EngineSpec.ConfigValue
                {
                    name = f.Name,
                    value = Resources.Load(engineClass.Name + "/" + f.Name, f.FieldType),
                })
                .ToArray();
        }

        /// <summary>
        /// One entry per detail level the settings offer (Low/Medium/High, Off/Normal/Ultra) in each
        /// list the service's prefab carries none in: blank post-processing profiles, MSAA off, 4x
        /// and 8x at full render scale, and the default nebula detail.
        /// </summary>
        private static void DetailLevels(GraphicsDetailDefinition definitions)
        {
            const int levels = 3;
            if (definitions.mainPostprocessLevels == null || definitions.mainPostprocessLevels.Length < levels)
            {
                definitions.mainPostprocessLevels = BlankProfiles(levels);
            }
            if (definitions.closeupPostprocessLevels == null || definitions.closeupPostprocessLevels.Length < levels)
            {
                definitions.closeupPostprocessLevels = BlankProfiles(levels);
            }
            if (definitions.msaaQuality == null || definitions.msaaQuality.Length < levels)
            {
                definitions.msaaQuality = new[] { UnityEngine.Rendering.Universal.MsaaQuality.Disabled, UnityEngine.Rendering.Universal.MsaaQuality._4x, UnityEngine.Rendering.Universal.MsaaQuality._8x };
            }
            if (definitions.renderScale == null || definitions.renderScale.Length < levels)
            {
                definitions.renderScale = new[] { 1f, 1f, 1f };
            }
            if (definitions.nebulaSettings == null || definitions.nebulaSettings.Length < levels)
            {
                definitions.nebulaSettings = new[] { new NebulaDetailSettings(), new NebulaDetailSettings(), new NebulaDetailSettings() };
            }
        }

        private static UnityEngine.Rendering.VolumeProfile[] BlankProfiles(int count)
        {
            var profiles = new UnityEngine.Rendering.VolumeProfile[count];
            for (int i = 0; i < count; i++)
            {
                profiles[i] = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            }
            return profiles;
        }

        /// <summary>
        /// A square of white noise (in the green channel, which NoiseService samples) for when the
        /// service's prefab carries no texture of the size it samples.
        /// </summary>
        private static Texture2D NoiseTexture(int size)
        {
            var random = new System.Random(size);
            var texture = new Texture2D(size, size);
            var pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                float value = (float)random.NextDouble();
                pixels[i] = new Color(value, value, value, 1f);
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
