/*
 * Shows the statistics tab: a large window with tab buttons, one per statistics source, and a
 * scrollable page of stat blocks for the selected source. StatusPages turns the Statistics sources
 * into tab data and stores the selected index in the governor's custom data, so the choice is kept
 * between openings. Whenever the selection changes, the gamepad navigation group is torn down and
 * rebuilt over the current page. Activations whose action is a "jump/" string move the camera to
 * the item named after the prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Huds;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Things.GameCameras;
using Slipways.Toplevel.Governing;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Stats
{
    [UsesPrefab("Tabs/VStatusTab")]
    public class VStatusTab : VHUDTab<UIMStatusTab>, IUIAware
    {
        public RectTransform container;
        public CanvasGroup canvasGroup;
        HVBlockList _blockList;
        StatusPages _tabs;
        PadNavGroup _padGroup;

        protected override void OnMount()
        {
            base.OnMount();
            // Spawn gets the lazy block sequence; _tabs is assigned inside it, only once that
            // sequence is enumerated.
            _blockList = HVBlockList.Spawn(this, container, GenerateBlocks());
            _blockList.ListenToActivations(RespondTo, this);
            // Must follow Spawn, because it looks up the "tabContents" block inside _blockList.
            RefreshGamepad();
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
            TabAnimations.PopUpWindowIn(container, canvasGroup, this);
        }

        IEnumerable<IUIBlock> GenerateBlocks()
        {
            var stats = World.Only<Statistics>();
            _tabs = new StatusPages(Target, stats);
            // Each Select calls TriggerChange on the owner, and this listener then rebuilds
            // gamepad navigation for the new page.
            _tabs.ListenToChanges(RefreshGamepad);
            yield return new BWindow(
                Localization.LS("menus.statistics", "Statistics"),
                "variant", BWindow.Big,
                "spacing", 0f,
                "padding", 4 * Vector4.one
            );
            yield return new BMutexTabs(_tabs, 
                "buttonPrefab", "BlkHVTabSelectionButton",
                "mainPrefab", "BlkHVTabSelectionHeader"
            );
            yield return new BTabContents(_tabs, 
                "reference", "tabContents",
                "onRefresh", (Action<HVBlockList>)SetupGamepadForTab
            );
        }

        void RefreshGamepad()
        {
            SetupGamepadForTab(_blockList.FindBlock<BlkHVTabContents>("tabContents").InnerList);
        }

        /// <summary>
        /// Returns Handled for every UI event delivered to this view.
        /// </summary>
        public UIResult Handle(UIEvent evt) => UIResult.Handled;

        public void RespondTo(object action)
        {
            // Only strings starting with "jump/" are acted on, and the text after the
            // five-character prefix is passed on, so "jump/abc" cycles through "abc".
            if (action is not string s || !s.StartsWith("jump/")) return;

            World.Only<CameraCycler>().CycleThrough(s[5..], GetCameraOffset());
            SoundCue.NavigationJump.Trigger().Exclude().Play();
        }

        Vector2 GetCameraOffset()
        {
            var zoom = World.Only<GameCamera>().EffectiveZoom;
            // The offset scales with zoom; for example, zoom 2 gives (0, -12).
            return Vector2.down * 6 * zoom;
        }

        void SetupGamepadForTab(HVBlockList tabContentList)
        {
            var tabHud = World.Only<UIMTabHUD>();
            // The previous group is discarded first, so only one navigation group exists at a
            // time.
            _padGroup?.Discard();
            _padGroup = PadNavGroup.Setup(this, png =>
            {
                var contents = tabContentList.Contents;
                var scroller = tabContentList.FindBlock<BlkScroller>("tabScroller", allowMissing: true);
                if (scroller)
                {
                    png.MoveInsideScroller(scroller);
                }

                png.ScanItemsFrom(contents);
                png.Button(PadBtn.Cancel).Hint("close", HintPriority.Cancel).Do(() => Target.Discard());
                png.Button(PadBtn.LeftShoulder).Do(() =>
                {
                    // MoveSelection returns non-zero here only when the first page is already
                    // selected, and only then is tab 2 opened. The right shoulder on the last page
                    // does nothing.
                    if (_tabs.MoveSelection(-1) != 0)
                    {
                        tabHud.Open(2);
                    }
                });
                png.Button(PadBtn.RightShoulder).Do(() =>
                {
                    _tabs.MoveSelection(+1);
                });
            });
        }

        /// <summary>
        /// Adapts the Statistics sources to ITabData, using each StatSource object itself as a tab
        /// option.
        /// </summary>
        public class StatusPages : ITabData
        {
            World _world;
            UIMStatusTab _owner;
            List<StatSource> _sources;
            List<object> _sourcesAsObjects;
            StatSource _selected;

            public StatusPages(UIMStatusTab owner, Statistics stats)
            {
                _world = stats.World;
                _owner = owner;
                _sources = stats.Sources.ToList();
                _sourcesAsObjects = _sources.Cast<object>().ToList();

                // The stored index defaults to -1, meaning the first source is used. First()
                // throws if Statistics has no sources.
                var storedIndex = _owner.World.Only<IGameGovernor>().CustomData.GetAsOr<int>("status_tab", -1);
                _selected = storedIndex >= 0 ? _sources[storedIndex] : _sources.First();
            }

            public IList<object> Options => _sourcesAsObjects;

            public object SelectedOption => _selected;

            public void Select(object option)
            {
                _selected = (StatSource)option;
                // IndexOf gives -1 for an option not in the list, which the constructor later
                // treats as "use the first source".
                _owner.World.Only<IGameGovernor>().CustomData.Set("status_tab", _sources.IndexOf(_selected));
                _owner.TriggerChange();
            }

            public void ListenToChanges(Action callback)
            {
                _owner.ListenTo(Model.Events.AfterChanged, callback, _owner);
            }

            /// <summary>
            /// Labels are uppercased with invariant culture rules.
            /// </summary>
            public string OptionToString(object option) => ((StatSource)option).Label.ToString().ToUpperInvariant();
            public Tooltip OptionToTooltip(object option) => Tooltip.Empty;
            public bool IsOptionEnabled(object option) => true;
            public bool IsOptionVisible(object option) => true;

            public IEnumerable<IUIBlock> TabContentsFor(object option)
            {
                var height = 400f;
                // The 400 height is divided by the UI scale setting, so a scale of 1.25 gives 320.
                height /= _world.Only<UserSettings>().Get<float>(SettingKinds.UIScale);
                yield return new BScroller(height,
                    "padding", 8 * Vector4.one,
                    "spacing", 2,
                    "reference", "tabScroller"
                );
                var blocks = ((StatSource)option).GetStatBlocks(_world);
                foreach (var block in blocks)
                {
                    yield return block;
                }
                yield return Block.End();
            }

            public int MoveSelection(int delta)
            {
                // With three sources, index 2 plus a delta of +1 gives 3, which is at least Count,
                // so +1 is returned and the selection stays put. An in-range move selects the new
                // page and returns 0.
                var currentIndex = _sources.IndexOf(_selected);
                currentIndex += delta;
                if (currentIndex < 0) return -1;
                if (currentIndex >= _sources.Count) return +1;
                Select(_sources[currentIndex]);
                return 0;
            }
        }
    }
}
