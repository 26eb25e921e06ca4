// Stand-in content of the game's prefabs: prefabs and art are blank placeholders here, and this is what
// the game's prefabs carry where its code reads it by name or index (a list's entries, a named child,
// a baked texture), given to the placeholders through Placeholders.Contents. Registered by the start
// (run/) and the tests before the engine runs.
using System.Linq;
using Slipways.General.Audio.Highlights;
using Slipways.General.Noises;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Generation;
using Slipways.Main.Things.Potentials.Views;
using Slipways.Rendering;
using Slipways.Rendering.DetailLevels;
using Slipways.Rendering.PerlinNoises;
using UnityEngine;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>Gives the placeholders of the game's prefabs their contents.</summary>
        public static void Register()
        {
            Services();
            Blocks();
            Views();
            Menus();
            Things();
            Endgame();
            Campaign();
        }

        /// <summary>
        /// The services' prefabs: the music's parts (ambience and highlight by level), the planet
        /// generation's engine specs (one per engine class, each with a blank asset for every asset
        /// field of the engine's config), the noise texture and the baked composite noise, and one
        /// entry per graphics detail level the settings offer.
        /// </summary>
        private static void Services()
        {
            Placeholders.Contents<MultipartMusic>(music =>
            {
                music.parts = new MultipartMusic.Part[5];
                for (int i = 0; i < music.parts.Length; i++)
                {
                    music.parts[i] = new MultipartMusic.Part { clip = new AudioClip { name = music.name + " " + i, length = 60f } };
                }
            });
            Placeholders.Contents<PlanetGenerationService>(service =>
            {
                if (service.engines == null)
                {
                    return;
                }
                foreach (var engineClass in s_engineClasses)
                {
                    var spec = service.engines.AddComponent<EngineSpec>();
                    spec.className = engineClass.FullName;
                    spec.parameters = EngineParameters(engineClass);
                }
            });
            Placeholders.Contents<NoiseService>(noise => noise.noiseTexture = NoiseTexture(noise.noiseResolution));
            Placeholders.Contents<CommonAssetsService>(assets => assets.perlinCompositeTexture = PerlinComposite());
            Placeholders.Contents<GraphicsDetailDefinition>(DetailLevels);
        }

        /// <summary>
        /// A modular block's named elements, as its code addresses them, each with its layout group and
        /// a text and an image named after it, laid out by the block's own layout group; a column's blocks
        /// (an event's choices), each as big as what it holds, which the column's own group lays out; a
        /// button's pad highlight, over the whole button and out of its layout; and a potential's styles:
        /// the default "normal" one, the only key the scripts give.
        /// </summary>
        private static void Blocks()
        {
            Placeholders.Contents<BlkHVModular>(block =>
            {
                var elements = new RectTransform[s_modularElements.Length];
                for (int i = 0; i < elements.Length; i++)
                {
                    var element = new GameObject(s_modularElements[i], typeof(RectTransform));
                    element.transform.SetParent(block.transform, false);
                    element.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                    var text = new GameObject(s_modularElements[i] + "Text", typeof(RectTransform));
                    text.transform.SetParent(element.transform, false);
                    text.AddComponent<TMPro.TextMeshProUGUI>();
                    var image = new GameObject(s_modularElements[i] + "Image", typeof(RectTransform));
                    image.transform.SetParent(element.transform, false);
                    image.AddComponent<UnityEngine.UI.Image>();
                    elements[i] = (RectTransform)element.transform;
                }
                block.elements = elements;
                // The block's own layout group lays out its elements, so a block is as big as what it shows.
                Object.Destroy(block.optionalLayoutGroup.gameObject);
                block.optionalLayoutGroup = block.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
            });
            Placeholders.Contents<BlkVertical>(column =>
            {
                Object.Destroy(column.container.gameObject);
                column.container = (RectTransform)column.transform;
                column.vGroup = Own<Slipways.General.UI.LayoutExtensions.VGroup>(column, column.vGroup);
                column.layout = Own<UnityEngine.UI.LayoutElement>(column, column.layout);
            });
            Placeholders.Contents<Slipways.General.Gamepads.Emulation.PadHighlightArea>(highlight =>
            {
                var area = highlight.highlightedArea;
                area.anchorMin = Vector2.zero;
                area.anchorMax = Vector2.one;
                area.sizeDelta = Vector2.zero;
                area.gameObject.AddComponent<UnityEngine.UI.LayoutElement>().ignoreLayout = true;
            });
            Placeholders.Contents<VPotential>(potential =>
            {
                potential.styles = new[]
                {
                    new VPotential.PotentialStyle
                    {
                        key = "normal",
                        sphereMaterial = new Material((Shader)null) { name = "normal sphere" },
                        ringMaterial = new Material((Shader)null) { name = "normal ring" },
                        maxHighlight = 1f,
                    },
                };
            });
        }

        private static readonly string[] s_modularElements =
        {
            "AltText", "Blocks", "CenteredText", "Checkmark", "Cost", "CostText", "Darkening", "Description", "Effects",
            "From", "FullArt", "GamepadIcon", "Greening", "Icon", "LevelInfo", "Main", "MainImage", "MainText", "Mark",
            "Name", "Padlock", "Place", "Portrait", "Respect", "RightAnnotation", "Score", "ScoreText", "Source", "SourcesText",
            "TitleBar", "Upgrade", "ValueText",
        };

        /// <summary>The planet generation engines, each registered under its EngineID.</summary>
        private static readonly System.Type[] s_engineClasses =
        {
            typeof(Slipways.Main.Generation.Earthlikes.EarthlikeEngine), typeof(Slipways.Main.Generation.Earthlikes.SwampEngine),
            typeof(Slipways.Main.Generation.Custom.CustomEngine), typeof(Slipways.Main.Generation.Mining.MiningPlanetEngine),
            typeof(Slipways.Main.Generation.Primordials.PrimordialEngine), typeof(Slipways.Main.Generation.Lavas.LavaEngine),
            typeof(Slipways.Main.Generation.Forges.ForgeworldEngine), typeof(Slipways.Main.Generation.Forges.RemnantEngine),
            typeof(Slipways.Main.Generation.Placeholders.PlaceholderEngine),
        };

        /// <summary>
        /// A blank asset of the field's type for each asset field of the engine's config (the type of
        /// its _config field).
        /// </summary>
        private static EngineSpec.ConfigValue[] EngineParameters(System.Type engineClass)
        {
            System.Reflection.FieldInfo configField = null;
            for (var type = engineClass; type != null && configField == null; type = type.BaseType)
            {
                configField = type.GetField("_config", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            }
            return configField.FieldType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
                .Where(f => typeof(Object).IsAssignableFrom(f.FieldType))
                .Select(f => new EngineSpec.ConfigValue
                {
                    name = f.Name,
                    value = Resources.Load(engineClass.Name + "/" + f.Name, f.FieldType),
                })
                .ToArray();
        }

        /// <summary>
        /// One entry per detail level the settings offer (Low/Medium/High, Off/Normal/Ultra): blank
        /// post-processing profiles, MSAA off, 4x and 8x at full render scale, and the default nebula
        /// detail.
        /// </summary>
        private static void DetailLevels(GraphicsDetailDefinition definitions)
        {
            definitions.mainPostprocessLevels = BlankProfiles(3);
            definitions.closeupPostprocessLevels = BlankProfiles(3);
            definitions.msaaQuality = new[] { UnityEngine.Rendering.Universal.MsaaQuality.Disabled, UnityEngine.Rendering.Universal.MsaaQuality._4x, UnityEngine.Rendering.Universal.MsaaQuality._8x };
            definitions.renderScale = new[] { 1f, 1f, 1f };
            definitions.nebulaSettings = new[] { new NebulaDetailSettings(), new NebulaDetailSettings(), new NebulaDetailSettings() };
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
        /// A square of white noise (in the green channel, which NoiseService samples) of the size the
        /// service samples.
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

        private const int CompositeSize = 256;

        /// <summary>Baked noise, one field per colour channel, which shapes the map.</summary>
        private static Texture2D PerlinComposite()
        {
            var generator = new PerlinGenerator(null, CompositeSize, CompositeSize, TextureFormat.RGBA32);
            var channels = new Color[3][];
            for (int c = 0; c < 3; c++)
            {
                channels[c] = ((Texture2D)generator.GenerateNoise(new Vector3(17f * c, -11f * c, 5f * c), 1f)).GetPixels();
            }

            var pixels = new Color[CompositeSize * CompositeSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(channels[0][i].r, channels[1][i].r, channels[2][i].r, 1f);
            }

            var texture = new Texture2D(CompositeSize, CompositeSize, TextureFormat.RGBA32, false) { name = "PerlinComposite" };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
