/*
 * Shows a full-screen modal window whose body switches between tabs picked from a giant header
 * combobox. Spawn puts it on a canvas layer, and Setup spawns a dimming modal blocker under it,
 * then builds the outer block list. The combobox and the tab-contents block share one TabModel
 * that holds the selected tab. Each time the tab contents are rebuilt, OnTabRefresh wires the
 * tab's callbacks and rebuilds the gamepad navigation group. The window is discarded by the
 * "close" action, by the modal blocker's dismissal, or by the gamepad Select button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.DumbElements;
using Slipways.Main.RunResults;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.Main.RunResults
{
    [UsesPrefab("UI/HVFullscreenTabbedWindow")]
    public class HVFullscreenTabbedWindow : HeadlessView, IInteractionLayerMember
    {
        /// <summary>
        /// Root of the window's visible panel; the modal blocker is moved under it so the dimming
        /// sits behind the panel.
        /// </summary>
        public RectTransform mainTransform;
        /// <summary>
        /// Parent transform for the outer block list created in Setup.
        /// </summary>
        public RectTransform blockHost;

        /// <summary>
        /// Caller-supplied configuration, kept for the window's lifetime and read again by TabModel
        /// and by the InteractionLayer property.
        /// </summary>
        public class Settings
        {
            public string Header { get; set; }
            public List<Tab> Tabs { get; set; }
            public string InitialTab { get; set; }
            /// <summary>
            /// Both layers default to Dialogs, so callers only set them to stack the window
            /// elsewhere.
            /// </summary>
            public CanvasLayer CanvasLayer { get; set; } = CanvasLayer.Dialogs;
            public InteractionLayer InteractionLayer { get; set; } = InteractionLayer.Dialogs;
        }

        private Settings _settings;

        /// <summary>
        /// Reads _settings, so it is only valid after Setup has run.
        /// </summary>
        public InteractionLayer InteractionLayer => _settings.InteractionLayer;

        /// <summary>
        /// Assigned lazily inside GenerateBlocks, so it stays null until the outer list enumerates
        /// those blocks.
        /// </summary>
        private TabModel _tabs;
        private HVBlockList _outerList;

        /// <summary>
        /// Use this instead of spawning the view directly: Setup must run with the settings before
        /// the window can work.
        /// </summary>
        public static HVFullscreenTabbedWindow Spawn(ViewSystem views, Settings settings)
        {
            var parent = views.Services.Get<CanvasService>().Layer(settings.CanvasLayer);
            var view = views.SpawnHeadless<HVFullscreenTabbedWindow>(parent);
            view.Setup(settings);
            return view;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;

            // The blocker is parented to this view's parent, not to the view, and uses the same
            // interaction layer as the window.
            HVModalBlocker.Spawn(ViewSystem, transform.parent.GetComponent<RectTransform>(), new HVModalBlocker.Settings() {
                blockHover = true,
                dimming = 0.85f,
                owner = this,
                moveUnder = mainTransform,
                interactionLayer = _settings.InteractionLayer,
                whenDismissed = WhenModalDismissed,
            });

            // _outerList is assigned only after Spawn returns, and any tab refresh that runs
            // before then sees it as null; RefreshGamepad checks for that.
            _outerList = HVBlockList.Spawn(this, blockHost, GenerateBlocks());
            _outerList.ListenToActivations((action) => ReactToAction(action), this);
            // The first navigation group is built here for the initial tab; later ones come from
            // OnTabRefresh and the GamepadRefreshNeeded listener.
            RefreshGamepad(_outerList.FindBlock<BlkHVTabContents>("tabContents").InnerList);
            World.EventSystem.ListenTo(EventSelector.AllThings(), Events.GamepadRefreshNeeded, this, () => {
                RefreshGamepad(_outerList.FindBlock<BlkHVTabContents>("tabContents").InnerList);
            });
        }

        /// <summary>
        /// Only the string "close" is handled; every other outer-list action is ignored.
        /// </summary>
        private void ReactToAction(object action)
        {
            if (action is string && (string)action == "close")
            {
                Discard();
                return;
            }
        }

        /// <summary>
        /// BlockGenerator is called each time the tab's contents are built. ReactFn receives
        /// activations from the tab's inner list, and FinalizeFn runs after each rebuild.
        /// </summary>
        public class Tab
        {
            public string ID { get; set; }
            public string Label { get; set; }
            public Func<IEnumerable<IUIBlock>> BlockGenerator { get; set; }
            public Action<HVFullscreenTabbedWindow, HVBlockList> FinalizeFn { get; set; }
            public Action<HVFullscreenTabbedWindow, HVBlockList, object> ReactFn { get; set; }
        }

        /// <summary>
        /// Adapter that lets the combobox and tab-contents block work on the Tab list: options are
        /// the Tab objects themselves, labels come from Tab.Label, and every option is enabled and
        /// visible with an empty tooltip.
        /// </summary>
        private class TabModel : ITabData
        {
            private Settings _settings;
            private List<object> _options;
            private Tab _selected;
            private event Action _callbacks;

            /// <summary>
            /// Settings.Tabs must be non-empty, and a non-null InitialTab must match some tab ID;
            /// otherwise First throws InvalidOperationException.
            /// </summary>
            public TabModel(Settings settings)
            {
                _settings = settings;
                _options = _settings.Tabs.Cast<object>().ToList();
                _selected = _settings.Tabs.First();
                if (settings.InitialTab != null) {
                    _selected = _settings.Tabs.First((tab) => tab.ID == settings.InitialTab);
                }
            }

            public IList<object> Options => _options;
            public object SelectedOption => _selected;

            /// <summary>
            /// The option must be a Tab, or the cast throws. Every registered change callback
            /// fires, even if the same tab is selected again.
            /// </summary>
            public void Select(object option)
            {
                _selected = (Tab)option;
                _callbacks?.Invoke();
            }

            public void ListenToChanges(Action callback)
            {
                _callbacks += callback;
            }

            public string OptionToString(object option)
            {
                return ((Tab)option).Label;
            }

            public Slipways.General.UI.Tooltips.Tooltip OptionToTooltip(object option)
            {
                return Slipways.General.UI.Tooltips.Tooltip.Empty;
            }

            public bool IsOptionEnabled(object option)
            {
                return true;
            }

            public bool IsOptionVisible(object option)
            {
                return true;
            }

            public IEnumerable<IUIBlock> TabContentsFor(object selectedOption)
            {
                return ((Tab)selectedOption).BlockGenerator();
            }

            /// <summary>
            /// Fires the change callbacks without changing the selection, so listeners rebuild for
            /// the current tab.
            /// </summary>
            public void TriggerFakeChange()
            {
                _callbacks?.Invoke();
            }
        }

        /// <summary>
        /// ReactFn is attached before FinalizeFn runs, so activations raised during finalization
        /// already reach it.
        /// </summary>
        private void OnTabRefresh(HVBlockList tabList)
        {
            var tab = (Tab)_tabs.SelectedOption;
            if (tab.ReactFn != null) {
                tabList.ListenToActivations((action) => tab.ReactFn(this, tabList, action), this);
            }
            tab.FinalizeFn?.Invoke(this, tabList);
            // A tab that reloads itself from its FinalizeFn (the totals, on the difficulty its filter
            // raises) has discarded this list, and the reload's own refresh set up the new one.
            if (!tabList.WasDiscarded) {
                RefreshGamepad(tabList);
            }
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            // Runs only when the sequence is first enumerated, so TabModel is created from the
            // settings at that point.
            _tabs = new TabModel(_settings);

            yield return new BWindow(null, "variant", BWindow.Big, "spacing", 0f, "padding", Vector4.one * 4f, "height", -1);
            yield return Block.Space(50f);

            yield return new BCombobox(_tabs, "prefab", "BlkHVGiantHeaderCombobox", "reference", "topCombo");
            // Actions inside a tab do not bubble up to the outer list; they reach the tab only
            // through the ReactFn hook in OnTabRefresh.
            yield return new BTabContents(_tabs,
                "height", -1,
                "onRefresh", (Action<HVBlockList>)OnTabRefresh,
                "bubbleUpActions", false);

            // The button's "close" ID is both the action ReactToAction looks for and the block
            // RefreshGamepad finds for the bottom row.
            yield return BButtonPanel.Make().Button("close", -20, Localization.LS("button.close"));

            yield return Block.Space(30f);
        }

        /// <summary>
        /// Passing a generator replaces it on the selected Tab object itself, which is shared with
        /// Settings. The new generator stays for later selections of that tab, and the forced
        /// refresh rebuilds the contents even if nothing else changed.
        /// </summary>
        public void ReloadTab(Func<IEnumerable<IUIBlock>> newGenerator = null)
        {
            var tab = (Tab)_tabs.SelectedOption;
            if (newGenerator != null) {
                tab.BlockGenerator = newGenerator;
            }
            _outerList.FindBlock<BlkHVTabContents>("tabContents").RefreshTabContents(force: true);
        }

        /// <summary>
        /// Also used by the gamepad Select button, which passes Escape as the event type.
        /// </summary>
        private bool WhenModalDismissed(HVModalBlocker.EventTypes eventType)
        {
            Discard();
            return false;
        }

        public static class Events
        {
            /// <summary>
            /// Raising this event makes the listener registered in Setup rebuild the navigation
            /// group for the current tab contents.
            /// </summary>
            public static readonly Event<IEventSource> GamepadRefreshNeeded = new Event<IEventSource>("GamepadRefreshNeeded");
        }

        /// <summary>
        /// Rebuilds the gamepad group from scratch while keeping the old selection by position. For
        /// example, if the third child was selected and the new group has at least three children,
        /// the third child becomes the default. With no previous group, the index is -1 and no
        /// default is set.
        /// </summary>
        private void RefreshGamepad(HVBlockList tabContentList)
        {
            var selectedIndex = _png?.Children.IndexOf(_png.Selected) ?? -1;
            _png?.Discard();
            _png = PadNavGroup.Setup(this, (PadNavGroup png) => {
                png.ScanItemsFrom(tabContentList, "main");
                if (_outerList != null) {
                    // Tab items go in "main", the combobox in "top" and the close button in
                    // "bottom". The null check skips the outer items when this runs before the
                    // outer list is assigned.
                    png.AddItems(new[] { _outerList.FindBlock<BlkHVCombobox>("topCombo") }, null, "top");
                    png.AddItems(new[] { _outerList.FindBlock<BlkHVBaseButton>("close") }, null, "bottom");
                }
                png.MoveInsideScroller(tabContentList?.FindBlock<BlkScroller>("tabScroller"), "main", 50f);

                png.Button(PadBtn.Select).Hint("close", Slipways.General.Gamepads.Hints.HintPriority.Cancel).Do(() => WhenModalDismissed(HVModalBlocker.EventTypes.Escape));
                // Right shoulder only raises GamepadRefreshNeeded, so the rebuild goes through the
                // same listener as other refresh requests.
                png.Button(PadBtn.RightShoulder).Do(() => {
                    Trigger<IEventSource>(Events.GamepadRefreshNeeded, this);
                });
                if (selectedIndex >= 0 && png.Children.Count > selectedIndex) {
                    png.SetDefault(png.Children[selectedIndex]);
                }
            });
        }


        /// <summary>
        /// The current navigation group, discarded and replaced on every refresh.
        /// </summary>
        PadNavGroup _png;
    }
}
