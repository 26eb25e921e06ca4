using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.Modding;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views.Segments;
using UnityEngine;
using UnityEngine.UI;


namespace Slipways.Toplevel.Preps.Views.Races {

    /// <summary>
    /// Detail panel for one chosen race: a block list of an optional remove button, a shaded window
    /// and the configured segments, with a portrait preview placed on portraitAnchor.
    /// </summary>
    [UsesPrefab("Preparation/VRaceDetailSelection")]
    public class HVRaceDetail : HeadlessView, ISupportsPadNavigation {
        public RectTransform mainTransform;
        public RectTransform host;
        public RectTransform portraitAnchor;
        public LayoutElement layoutElement;

        public Race Race { get; private set; }

        public class Settings {
            public Transform ParentTransform { get; set; }
            public float PortraitScale { get; set; } = 1;
            public bool AllowRemoval { get; set; } = true;
            public List<SegmentSpec> Segments { get; set; }
            public float? BlockWidth { get; set; }
            public System.Action<object> ActionHandler { get; set; }
        }
        private Settings _settings;
        private HVBlockList _blockList;
        private ViewSegments<HVRaceDetail> _segments;
        private IManagesPadNavigation _padManager;

        /// <summary>
        /// Setup must run right after spawning, since the settings, the race and the block list are
        /// all assigned there.
        /// </summary>
        public static HVRaceDetail Spawn(ViewSystem views, Race race, Settings settings) {
            var view = views.SpawnHeadless<HVRaceDetail>(settings.ParentTransform);
            view.Setup(settings, race);
            return view;
        }

        void Setup(Settings settings, Race race) {
            _settings = settings;
            Race = race;
            // Segments must exist before GenerateBlocks runs, because the block enumeration
            // renders them.
            _segments = new(this, RaceDetailSegments.All, _settings.Segments);
            // GenerateBlocks is lazy, so the segment blocks are produced only when the list
            // consumes them here.
            _blockList = HVBlockList.Spawn(this, host, GenerateBlocks());
            _blockList.ListenToActivations(React, owner: this);
            // Refreshing needs the spawned block list, so it can only follow the spawn call.
            _segments.RefreshAllSegments(_blockList);

            float scale = _settings.PortraitScale;
            HVRacePreview.Spawn(ViewSystem, new HVRacePreview.Settings() {
                Parent = portraitAnchor,
                Race = Race,
                Scale = scale,
                ShowRaceInfo = false,
            });

            // Width is only overridden when BlockWidth is set; otherwise the prefab's layout width
            // stays.
            this.ResizeToConfig();

            // Requires the "window" block, which GenerateBlocks always yields, so AnimateIn can
            // find it.
            AnimateIn();
        }

        void ResizeToConfig() {
            if (_settings.BlockWidth is float width) {
                this.layoutElement.preferredWidth = width;
            }

        }

        IEnumerable<IUIBlock> GenerateBlocks() {
            // The remove button comes first so it sits above the window in the list.
            if (_settings.AllowRemoval) {
                yield return new BRaceRemoveButton();
            }
            
            // The "window" reference is looked up by AnimateIn; renaming it breaks the intro
            // animation.
            yield return new BWindow(variant: BWindow.Shaded, reference: "window");
            foreach (var block in _segments.RenderSegments()) {
                yield return block;
            }
        }

        /// <summary>
        /// Returns whatever the segments report for an unknown segment name; callers such as
        /// RefreshSelectionsInSegments null-check the result.
        /// </summary>
        public HVBlockList InnerList(string segmentName) {
            return _segments.SegmentInnerList(_blockList, segmentName);
        }

        /// <summary>
        /// Plain "remove" is rewritten to "remove:&lt;race id&gt;" so the handler knows which race
        /// to drop. "refresh:&lt;segment&gt;" is handled locally and never reaches the handler.
        /// Everything else passes through unchanged.
        /// </summary>
        void React(object action) {
            if (action is string str) {
                if (str == "remove") {
                    action = $"remove:{Race.ID}";
                } else if (str.StartsWith("refresh:")) {
                    // 8 is the length of "refresh:", so "refresh:perk_buttons" yields
                    // "perk_buttons".
                    var segmentName = str.Substring(8);
                    this.RefreshSegment(segmentName);
                    return;
                }
            }
            _settings.ActionHandler?.Invoke(action);
        }
        public void RefreshSegment(string segmentName) {
            this._segments.RefreshSegment(_blockList, segmentName);
            // Segment blocks are rebuilt, so pad navigation is rescanned. Before
            // SetupGamepadControls has run there is no manager, and the call is skipped.
            this._padManager?.RefreshGamepad();
        }

        /// <summary>
        /// Syncs the pressed state of perk and tech buttons with the current selections without
        /// rebuilding the segments. Either segment may be absent.
        /// </summary>
        public void RefreshSelectionsInSegments() {
            var perkButtons = _segments.SegmentInnerList(_blockList, "perk_buttons");
            if (perkButtons != null) {
                foreach (var perk in Race.Perks) {
                    var button = perkButtons.FindBlock<BlkHVBaseButton>(perk);
                    if (button != null) {
                        // Races without a council member keep their buttons' current pressed
                        // state.
                        var cm = World.Only<Council>().Member(Race);
                        if (cm != null) {
                            button.SetDepressed(cm.SelectedPerks.Contains(perk));
                        }
                    }
                }
            }

            var techButtons = _segments.SegmentInnerList(_blockList, "selectable_techs");
            if (techButtons != null) {
                // Missing custom data falls back to an empty list, so no buttons change. The
                // stored entries must be KnownTech, or Cast throws.
                var techs = World.Only<IGameGovernor>().CustomData.GetAsOr<IList>($"selectable_techs_{Race.ID}", new List<object>()).Cast<KnownTech>().ToArray();
                var chosen = World.Only<IGameGovernor>().CustomData.GetAsOr<IList>($"selectable_techs_selection", new List<object>()).Cast<KnownTech>().ToArray();
                foreach (var tech in techs) {
                    var button = techButtons.FindBlock<BlkHVBaseButton>(tech);
                    button?.SetDepressed(chosen.Contains(tech));
                }
            }
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn) {
            _padManager = mpn;
            // The group is keyed per race so several detail panels can coexist. The panel's own
            // object is left out of the navigation items.
            png.ScanItemsFrom(_blockList, $"details:{Race.ID}", includeSelf: false);
        }

        /// <summary>
        /// The window grows vertically from zero height with a slight overshoot, while its panel
        /// tint fades from white back to its original color.
        /// </summary>
        Tween AnimateIn() {
            var bg = _blockList.FindBlock<BlkWindow>("window");
            var root = bg.GetComponent<RectTransform>();
            var origColor = bg.transparencyPanel.color;

            root.localScale = new Vector3(1, 0, 1);
            bg.transparencyPanel.DoColor(origColor, duration: 0.15f, to: Color.white);
            return root.DoScale(1, duration: 0.2f).SetEase(Tweening.OutOvershoot(0.07f));
        }

        public class BTechButton: IUIBlock {
            readonly TechKind _tech;

            public BTechButton(TechKind tech) {
                _tech = tech;
            }

            public void AddTo(HVBlockList list) {
                // Always uses the "unavailable" variant and hides the source image and label. The
                // activation payload is the TechKind itself.
                var component = list.ViewSystem.SpawnHeadless<BlkHVTechButton>(prefabName: "BlkHVTechButtonUnavailable");
                component.SetFlexibleSize(width: 1);
                component.SetText("MainText", _tech.LName);
                component.SetText("Cost", _tech.Cost.Description());
                component.HideImage("Source");
                component.Hide("Source");
                component.SetAction(list, _tech);
                component.SetTooltip(() => Tooltip.With(TechTooltips.Offered(_tech), 400f, Tooltip.Direction.Up));

                list.Add(this, component);
            }
        }
        public class BPerkButton: IUIBlock {
            readonly PerkKind _perk;
            readonly System.Action _secondaryClick;
            readonly List<string> _tooltipAdditions;
            bool _pressed;

            /// <summary>
            /// pressed only sets the initial depressed state. secondaryClick and tooltipAdditions
            /// are optional.
            /// </summary>
            public BPerkButton(PerkKind perk, bool pressed, System.Action secondaryClick = null, List<string> tooltipAdditions = null) {
                _perk = perk;
                _pressed = pressed;
                _secondaryClick = secondaryClick;
                _tooltipAdditions = tooltipAdditions;
            }

            public void AddTo(HVBlockList list) {
                var component = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(prefabName: "BlkHVPerkButton");
                // Prefers a "perk_<id>" icon; without one, the short text is shown and the image
                // hidden.
                var iconSprite = G.IconResolver.Resolve($"perk_{_perk.ID}");
                if (iconSprite != null) {
                    component.SetImage("MainImage", iconSprite);
                    component.SetText("MainText", null);
                } else {
                    component.SetText("MainText", _perk.ShortText);
                    component.HideImage("MainImage");
                }
                component.SetAction(list, _perk);
                component.SetTooltip(() => {
                    string firstLine = TooltipResolving.PerkTooltip(_perk);
                    if (_tooltipAdditions != null) {
                        // Additions follow the perk's own tooltip line, which is always first.
                        return Tooltip.With(_tooltipAdditions.Prepend(firstLine).ToList(), 360f, Tooltip.Direction.Up, anchorOffset: Vector2.down * 5);
                    } else {
                        return Tooltip.With(firstLine, 360f, Tooltip.Direction.Up, anchorOffset: Vector2.down * 5);
                    }
                });
                if (_secondaryClick != null) {
                    component.OnSecondaryClick(_secondaryClick);
                }
                component.SetCursor(MouseCursor.PointyHand);

                component.SetDepressed(_pressed);
                // The depressed image takes the race's glow color with zero alpha.
                component.imgDepressed.color = _perk.Race.Assets.glowColor.MultiplyAlpha(0);

                list.Add(this, component);
            }
        }

        public class BRaceRemoveButton: IUIBlock {
            public void AddTo(HVBlockList list) {
                var component = list.ViewSystem.SpawnHeadless<BlkHVBaseButton>(prefabName: "BlkHVRaceRemoveButton");
                // Emits the bare "remove" action, which React expands with the race ID.
                component.SetAction(list, "remove");
                component.SetCursor(MouseCursor.PointyHand);

                list.Add(this, component);
            }
        }

    }

}
