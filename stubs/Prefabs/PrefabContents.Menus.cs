// Stand-in content of the game's prefabs (see PrefabContents.cs): the menus' and the flying things'
// prefabs.
using System.Linq;
using System.Reflection;
using Slipways.General.Audio;
using Slipways.General.Betatesting;
using Slipways.General.Data;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.Video;
using Slipways.Main.Things.Probes.Views;
using Slipways.Toplevel.Background;
using UnityEngine;
using UnityEngine.U2D;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>
        /// The icon resolver's gamepad atlas, under the name the resolver asks for; a block list's
        /// first container, the list itself, which its own group lays out; a button panel's contents,
        /// the panel itself, whose group lays out its buttons; mutex tabs' row, the tabs; a slider block's
        /// slider joined to the block's change handler; the community links the menus name; the
        /// how-to-play videos (two chapters, the first of two parts), captioned from the English
        /// sheet; the briefing hologram's sprite variant ("columnless", the one the briefing window
        /// names); the audio setup's sound effects, a one-second blank clip for each sound cue; and the
        /// menu background's presets, each with its camera anchor ("main" for the menus, "out", nearer
        /// the nebula, for the outro, "galaxy" before the campaign's galaxy map); the sector page's mask
        /// of the galaxy's area, where a sector may lie.
        /// </summary>
        private static void Menus()
        {
            Placeholders.Contents<Slipways.Toplevel.Preps.Views.Galaxies.VSeedSelection>(page => page.areaMask = AreaMask());
            Placeholders.Contents<IconResolver>(icons => icons.namedAtlases = new[]
            {
                new KeyedSpriteAtlas { key = "pad_xbox", atlas = new SpriteAtlas { name = "pad_xbox" } },
            });
            Placeholders.Contents<HVBlockList>(list =>
            {
                Object.Destroy(list.initialContainer.gameObject);
                list.initialContainer = (RectTransform)list.transform;
                list.vGroup = Own<Slipways.General.UI.LayoutExtensions.VGroup>(list, list.vGroup);
            });
            Placeholders.Contents<BlkButtonPanel>(panel =>
            {
                panel.contents = (RectTransform)panel.transform;
                panel.layoutGroup = Own<Slipways.General.UI.LayoutExtensions.HGroup>(panel, panel.layoutGroup);
            });
            Placeholders.Contents<Slipways.General.UI.Comboboxes.BlkHVMutexTabs>(tabs =>
            {
                Own<UnityEngine.UI.HorizontalLayoutGroup>(tabs, tabs.container);
                tabs.container = (RectTransform)tabs.transform;
            });
            var sliderChanged = typeof(BlkSlider).GetMethod("InternalValueChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            Placeholders.Contents<BlkSlider>(block => block.slider.onValueChanged.AddListener(_ => sliderChanged.Invoke(block, null)));
            Placeholders.Contents<HVEngagementButtons>(links => links.availableButtons = new[]
            {
                Link("discord", "https://discord.com/"),
                Link("twitter", "https://twitter.com/"),
                Link("reddit", "https://www.reddit.com/"),
                Link("mailing", "https://example.org/newsletter"),
                Link("steam", "https://store.steampowered.com/"),
            });
            Placeholders.Contents<VideoList>(videos =>
            {
                videos.rootPath = "Video/HowToPlay";
                videos.captionsRoot = "howto";
                videos.videos = new[]
                {
                    new VideoList.VideoEntry { videoName = "basics-map", chapter = true },
                    new VideoList.VideoEntry { videoName = "basics-slipways" },
                    new VideoList.VideoEntry { videoName = "economy-trade", chapter = true },
                };
            });
            Placeholders.Contents<Slipways.Toplevel.Preps.Views.Briefings.HVComputerHologram>(hologram => hologram.spriteVariants = new[]
            {
                new KeyedSprite { key = "columnless", sprite = Resources.Load<Sprite>("Chrome/columnless") },
            });
            Placeholders.Contents<AudioService>(audio => audio.sfxList.sfx = Meve.Enums.RichEnum.AllValuesOfType<SoundCue>()
                .Select(cue => new SoundEffectData
                {
                    triggerName = cue.EnumName,
                    clip = new AudioClip { name = cue.EnumName, length = 1f },
                    mixingGroup = audio.defaultSfxGroup,
                    volume = 1f,
                })
                .ToList());
            Placeholders.Contents<VMenuBackground>(background => background.presets = new[]
            {
                CameraAnchor(background, "main", new Vector3(0f, 1f, -12f)),
                CameraAnchor(background, "out", new Vector3(0f, 0f, -3f)),
                CameraAnchor(background, "galaxy", new Vector3(0f, 0f, 2f)),
            });
        }

        private static VMenuBackground.Preset CameraAnchor(VMenuBackground background, string preset, Vector3 position)
        {
            var anchor = new GameObject(preset + " camera").transform;
            anchor.SetParent(background.transform, false);
            anchor.localPosition = position;
            return new VMenuBackground.Preset { name = preset, cameraAnchor = anchor };
        }

        /// <summary>Opaque within the galaxy's border where seeds lie (Seeding's largest distance, 0.97 of
        /// the map's half width), clear outside.</summary>
        private static Texture2D AreaMask()
        {
            const int size = 64;
            var pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                var uv = new Vector2((i % size + 0.5f) / size, (i / size + 0.5f) / size);
                pixels[i] = new Color(1f, 1f, 1f, (uv - Vector2.one * 0.5f).magnitude < 0.485f ? 1f : 0f);
            }
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = "AreaMask" };
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }

        private static HVEngagementButtons.ButtonData Link(string id, string url) =>
            new HVEngagementButtons.ButtonData { id = id, url = url, image = Resources.Load<Sprite>("UI/Links/" + id) };

        /// <summary>A probe's force, which the prefab sets (the flight takes about a second).</summary>
        private static void Things()
        {
            Placeholders.Contents<VProbe>(probe => probe.acceleration = 2f);
        }
    }
}
