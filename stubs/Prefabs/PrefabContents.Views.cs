// Stand-in content of the game's view prefabs: the list entries their code indexes or looks up by key
// (one per value it reads), the children and nested views a prefab holds, and the views' own
// transforms where the prefab names them. See PrefabContents.cs.
using System.Linq;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.General.Data;
using Slipways.General.Modding.API;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.Views;
using Slipways.General.Video;
using Slipways.Main.Commands.Views;
using Slipways.Main.Empires.Views;
using Slipways.Main.RunResults;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Tutorials.Views;
using Slipways.Main.Zooms.Structures;
using Slipways.Toplevel.Preps.Views.Races;
using UnityEngine;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>Slipway channels: 0 for slipways, 1 for the sub-relay's.</summary>
        private const int Channels = 2;

        /// <summary>Industry levels 0 to 3 (the sheets' "Level 0" to "Level 3").</summary>
        private const int Levels = 4;

        private static void Views()
        {
            // A scripted view comes only from a mod's bundle; the game's own structure visuals and
            // race packs carry their other modding-API components (SWStructureVisual, SWRaceAssets,
            // SWRacePortraitPrefab), which the game reads from its built-in prefabs.
            Placeholders.NotCarried<SWDynamicView>();

            Placeholders.Contents<VPlannedInfo>(info => info.colorSets = System.Enum.GetValues(typeof(VPlannedInfo.InfoState))
                .Cast<VPlannedInfo.InfoState>()
                .Select(state => new VPlannedInfo.StateColors { key = state, text = Color.white, glow = Color.white })
                .ToArray());
            Placeholders.Contents<VPlannedSlipway>(plan =>
            {
                plan.rayMaterials = Materials("ray", Channels);
                plan.hologramColors = Enumerable.Repeat(Color.cyan, Channels).ToArray();
            });
            Placeholders.Contents<VSlipway>(slipway =>
            {
                slipway.lineMaterials = Materials("line", Channels);
                slipway.nexusMaterials = Materials("nexus", Channels);
                slipway.shipMaterials = Materials("ship", Channels);
            });
            // A shown value's text is the template its value fills.
            Placeholders.Contents<VPropValue>(value => value.text.text = "{1}");
            Placeholders.Contents<HVUndoBanner>(banner =>
            {
                var text = Child(banner, "Text").AddComponent<TMPro.TextMeshProUGUI>();
                banner.textParts = new[] { new HVUndoBanner.TextPart { text = text, rt = text.rectTransform } };
            });
            Placeholders.Contents<BlkHVNTechButton>(button => button.techStates =
                new[] { "available", "locked", "skipped", "outpriced", "invented" }
                    .Select(key => new BlkHVNTechButton.ButtonState { key = key, invented = key == "invented" })
                    .ToArray());
            Placeholders.Contents<BlkHVTechRangeHighlight>(highlight => highlight.mainTransform = highlight.GetComponent<RectTransform>());
            Statistics();
            // The node popup's under-shelf group frames the popup by its first child, which lays out
            // like the shelf.
            Placeholders.Contents<BlkDumb>(dumb =>
            {
                if (dumb.name.StartsWith("BlkUnderShelf"))
                {
                    Child(dumb, "Shelf").AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                }
            });
            // A scroller scrolls its content, which its content group lays out as tall as it holds from
            // the scroller's top, inside its own rectangle, whose size its own layout element takes.
            Placeholders.Contents<BlkScroller>(scroller =>
            {
                scroller.layout = Own<UnityEngine.UI.LayoutElement>(scroller, scroller.layout);
                scroller.content = scroller.contentGroup.GetComponent<RectTransform>();
                scroller.content.anchorMin = Vector2.up;
                scroller.content.anchorMax = Vector2.one;
                scroller.content.pivot = new Vector2(0.5f, 1f);
                scroller.content.sizeDelta = Vector2.zero;
                scroller.contentGroup.gameObject.AddComponent<UnityEngine.UI.ContentSizeFitter>().verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
                scroller.scrollRect.viewport = scroller.scrollRect.GetComponent<RectTransform>();
                scroller.scrollRect.viewport.anchorMin = Vector2.zero;
                scroller.scrollRect.viewport.anchorMax = Vector2.one;
                scroller.scrollRect.viewport.sizeDelta = Vector2.zero;
                scroller.scrollRect.content = scroller.content;
            });
            Placeholders.Contents<BlkHVTableRow>(row => row.rowStyles = new[] { "normal", "header", "total" }
                .Select(key => new BlkHVTableRow.RowStyling { key = key, unlitBgColor = Color.clear, litBgColor = Color.white })
                .ToArray());
            Placeholders.Contents<VTabHUD>(hud =>
            {
                // The tab bar's five buttons: menu, build, technology, information, how to play.
                for (int i = 0; i < 5; i++)
                {
                    Child(hud, "VTabButton" + i).AddComponent<VTabButton>().index = i;
                }
            });
            // The resources' HUD at the screen's top: a row, left to right as in transform order (the pad
            // moves by their places), of the readouts of cash, science and happiness (by their
            // resources' IDs) and of the date, then the turn and undo buttons; the month bar under the
            // turn button, its blocks sharing its host's width.
            Placeholders.Contents<VResourcesHUD>(hud =>
            {
                var row = new Component[]
                {
                    Readout(hud, "$"), Readout(hud, "S"), Readout(hud, "H"),
                    Child(hud, "VTimeDisplay").AddComponent<VTimeDisplay>(), hud.turnButton, hud.undoButton,
                };
                for (int i = 0; i < row.Length; i++)
                {
                    row[i].transform.SetAsLastSibling();
                    ((RectTransform)row[i].transform).anchoredPosition = new Vector2(110f * (i - row.Length), 400f);
                }
                var bar = Child(hud, "VMonthBar").AddComponent<VMonthBar>();
                ((RectTransform)bar.transform).anchoredPosition = ((RectTransform)hud.turnButton.transform).anchoredPosition + new Vector2(0f, -60f);
                bar.blockHost.sizeDelta = new Vector2(100f, 6f);
                bar.blockHeight = 6f;
                bar.spacing = 2f;
                bar.blockPrefab = Resources.Load<GameObject>("DVMonthBlock");
                // Invisible, visible, projected to be used, projected skip.
                bar.blockColors = new[] { Color.clear, Color.white, Color.yellow, Color.red }
                    .Select((color, state) => new VMonthBar.BlockColor { key = (VMonthBar.BlockState)state, color = color })
                    .ToArray();
            });
            // A month's block is its own main transform, placed from the host's right end leftwards.
            Placeholders.Contents<DVMonthBlock>(block =>
            {
                block.mainTransform = Own<RectTransform>(block, block.mainTransform);
                block.mainTransform.anchorMin = block.mainTransform.anchorMax = block.mainTransform.pivot = new Vector2(1f, 0.5f);
            });
            Placeholders.Contents<VLevelRingN>(ring =>
            {
                ring.colorByLevel = Enumerable.Repeat(Color.white, Levels).ToArray();
                ring.scaleByLevel = Enumerable.Repeat(1f, Levels).ToArray();
                ring.highlightByLevel = Enumerable.Repeat(0f, Levels).ToArray();
                ring.particleColorByLevel = Enumerable.Repeat(Color.white, Levels).ToArray();
            });
            Placeholders.Contents<HVGlowingInfo>(info => info.colors = System.Enum.GetValues(typeof(HVGlowingInfo.State))
                .Cast<HVGlowingInfo.State>()
                .Select(state => new HVGlowingInfo.ColorAssignment { state = state, textColor = Color.white, glowColor = Color.white })
                .ToArray());
            Placeholders.Contents<VNodeSelector>(selector => selector.colors = System.Enum.GetValues(typeof(VNodeSelector.State))
                .Cast<VNodeSelector.State>()
                .Select(state => new VNodeSelector.ColorAssignment { state = state, materialColor = Color.white })
                .ToArray());
            Placeholders.Contents<DVStretchingShip>(ship =>
            {
                ship.exhausts = new[] { Child(ship, "Exhaust").AddComponent<ParticleSystem>() };
                ship.exhaustPresets = new[] { "normal", "hyperdrive" }
                    .Select(key => new DVStretchingShip.ExhaustPreset { key = key, exhaustColor = Color.white, lifetime = 0.05f })
                    .ToArray();
            });
            Placeholders.Contents<VStructureDetailInfo>(info => info.transitionReferences = new[]
            {
                Transition(info.leftPanel),
                Transition(info.rightPanel),
            });
            // A container lays out what it holds in its own group, in a row where its prefab is named so.
            Placeholders.Contents<BlkGenericContainer>(container =>
            {
                container.backgroundStyles = new[]
                {
                    new KeyedSprite { key = "error", sprite = Resources.Load<Sprite>("error") },
                };
                Object.Destroy(container.target.gameObject);
                container.target = (RectTransform)container.transform;
                container.layoutGroup = container.name.Contains("Horizontal")
                    ? Own<HGroup>(container, container.layoutGroup)
                    : Own<VGroup>(container, container.layoutGroup);
                container.layoutElement = Own<UnityEngine.UI.LayoutElement>(container, container.layoutElement);
            });
            // The races page: the seated races' panels side by side in the selector's row, each as big as
            // what it holds.
            Placeholders.Contents<VRaceSelector>(selector => selector.hostGroup = Own<HGroup>(selector.host, selector.hostGroup));
            // The footer hangs from where its code anchors it, below the panels.
            Placeholders.Contents<VRaceSelectFooter>(footer =>
            {
                footer.mainTransform = (RectTransform)footer.transform;
                footer.mainTransform.pivot = new Vector2(0.5f, 1f);
            });
            // The preview's parts go where its code moves its main transform, the preview itself; its info
            // text is the template the code fills with the race's name and description (with its focus).
            Placeholders.Contents<HVRacePreview>(preview =>
            {
                Object.Destroy(preview.mainTransform.gameObject);
                preview.mainTransform = (RectTransform)preview.transform;
                preview.infoText.text = "{1}\n{2}";
            });
            Placeholders.Contents<HVRaceDetail>(detail =>
            {
                detail.host = Host(detail, detail.host);
                detail.layoutElement = Own<UnityEngine.UI.LayoutElement>(detail, detail.layoutElement);
            });
            // Learn to play: the video switcher's hosts in its own row, each at its own size (the previous
            // button's first), so its two buttons sit apart.
            Placeholders.Contents<BlkHVVideoSwitcher>(switcher =>
            {
                switcher.leftHost.SetAsFirstSibling();
                switcher.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>().childControlWidth = false;
            });
            // The build fan: its icons on an arc wide enough that each stands clear of the next (15
            // degrees apart), a further tier above the first.
            Placeholders.Contents<Slipways.General.Alignments.FanAligner>(fan =>
            {
                fan.radius = 300f;
                fan.pivotLength = 100f;
                fan.tierOffset = new Vector3(0f, 110f, 0f);
            });
            Placeholders.Contents<DVDroidPortrait>(portrait => portrait.bodyParts = new[] { Child(portrait, "Body").AddComponent<UnityEngine.UI.Image>() });
            Placeholders.Contents<HVCircleMarker>(marker => marker.materials = new[]
            {
                new KeyedMaterial { key = "node_marker", material = new Material((Shader)null) { name = "node_marker" } },
            });
        }

        /// <summary>A child of the component's object, made from a placeholder prefab as the
        /// prefab's children are.</summary>
        private static GameObject Child(Component parent, string name)
        {
            var child = Object.Instantiate(Resources.Load<GameObject>("Placeholder"), parent.transform, false);
            child.name = name;
            return child;
        }

        /// <summary>The HUD's readout of the resource of this ID.</summary>
        private static VResourceDisplay Readout(VResourcesHUD hud, string resource)
        {
            var readout = Child(hud, "VResourceDisplay " + resource).AddComponent<VResourceDisplay>();
            readout.resource = resource;
            return readout;
        }

        private static Material[] Materials(string name, int count) =>
            Enumerable.Range(0, count).Select(i => new Material((Shader)null) { name = name + " " + i }).ToArray();

        /// <summary>A panel's transition, moving the panel.</summary>
        private static DVUITransition Transition(RectTransform panel)
        {
            var transition = panel.gameObject.AddComponent<DVUITransition>();
            transition.targetRect = panel;
            return transition;
        }
    }
}
