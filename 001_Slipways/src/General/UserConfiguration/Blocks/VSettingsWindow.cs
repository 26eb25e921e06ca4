/*
 * Builds the modal settings dialog for the world's single UserSettings. It holds a title window,
 * tab switcher, tab contents and an OK button panel. Gamepad navigation is rebuilt as a
 * PadNavGroup each time the tab contents are rebuilt. OK and gamepad close both commit the
 * settings and then discard the view. When a language finishes loading, all blocks are regenerated
 * so labels are rebuilt.
 */
using DG.Tweening;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


namespace Slipways.General.UserConfiguration.Blocks
{
    [NoPrefab]
    public class VSettingsWindow : View<UserSettings>
    {
        private HVDialogWindow.Settings _dialogSettings;
        private HVDialogWindow _dialog;
        private SettingsTabs _tabs;
        private PadNavGroup _padGroup;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        public static VSettingsWindow Spawn(World world, HVDialogWindow.Settings dialogSettings)
        {
            var settings = world.Only<UserSettings>();

            var v = world.Services.Get<ViewSystem>().SpawnView<VSettingsWindow>(settings);
            
            // The dialog's own gamepad handling is switched off; this view sets up its own
            // PadNavGroup in SetupGamepadForTab instead.
            dialogSettings.handleGamepad = false;

            v.Setup(dialogSettings);

            return v;
        }

        private void Setup(HVDialogWindow.Settings dialogSettings)
        {
            // The resolution list is refreshed before the blocks, and with them the resolution
            // options, are generated.
            SettingKinds.RefreshResolutionSet();
            dialogSettings.modal = null;

            _dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 640, dialogSettings);

            _dialog.ListenToActions(React, this);

            // Any thing triggering LanguageLoaded causes a full rebuild, tied to this view's
            // lifetime.
            World.EventSystem.ListenTo(
                EventSelector.AllThings(), GameSetupService.Events.LanguageLoaded, this,
                RefreshEverything);

            SetupGamepadForTab(_dialog.BlockList.FindBlock<BlkHVTabContents>("tabContents").InnerList);
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            // A new SettingsTabs is created on every generation, so a rebuild after a language
            // load returns to the UI tab.
            _tabs = new SettingsTabs(Target, SettingGroup.UI);

            yield return new BWindow("menus.window.settings".LS("Settings"),
                "variant", BWindow.Big, "spacing", 0f, "padding", Vector4.one * 4f);

            yield return new BMutexTabs(_tabs, "reference", "tabSwitcher", "gamepadIcons", true, "buttonPrefab",
                "BlkHVTabSelectionButton", "mainPrefab",
                "BlkHVTabSelectionHeader");
            // onRefresh re-runs gamepad setup whenever the tab contents are rebuilt, for example
            // on a tab switch, so navigation matches the visible controls.
            yield return new BTabContents(_tabs, "reference", "tabContents", "bubbleUpActions", false,
                "onRefresh", (System.Action<HVBlockList>)SetupGamepadForTab);

            yield return Block.Space(5f);

            yield return new BGenericContainer("padding", new Vector4(8, 8, 10, 8));
            foreach (var v in new BButtonPanel().Reference("bottomPanel")
                .Button("ok", 160, "button.accept".LS(), gamepadShortcut: PadInput.Button(7))
                 .ButtonHeight(0.8f)
                 .WrapForWindowBottom())
                yield return v;
            // This closes the padding container opened by BGenericContainer above, around the
            // button panel.
            yield return Block.End(); // end padding container
        }

        private void RefreshEverything()
        {
            _dialog.ReplaceBlocks(GenerateBlocks());
            // onRefresh ran while the new blocks were built, before the dialog held them.
            SetupGamepadForTab(_dialog.BlockList.FindBlock<BlkHVTabContents>("tabContents").InnerList);
        }

        private void React(object action)
        {
            if (action is string actionStr) {
                if (actionStr == "ok") {
                    Dismiss();
                }
            }
        }

        private bool Dismiss(HVModalBlocker.EventTypes blockedEvents = HVModalBlocker.EventTypes.None)
        {
            // Committing saves to disk and applies delayed settings before the view goes away, so
            // every way of closing keeps the changes.
            Target.Commit();
            Discard();
            return true;
        }

        private void SetupGamepadForTab(HVBlockList tabContentList)
        {
            // The previous group is discarded so only one navigation group exists for the current
            // tab contents.
            _padGroup?.Discard();
            _padGroup = PadNavGroup.Setup(this, padGroup =>
            {
                var contents = tabContentList.Contents;
                var scroller = tabContentList.FindBlock<BlkScroller>("tabScroller");
                padGroup.MoveInsideScroller(scroller);

                padGroup.ScanItemsFrom(contents);

                // _dialog can still be null when this runs from onRefresh while the dialog is
                // first being built; then only the tab contents are scanned.
                if (_dialog != null)
                {
                    padGroup.ScanItemsFrom(_dialog.BlockList.FindBlock<BlkButtonPanel>("bottomPanel").contents, "buttons");
                    padGroup.AddItems(_dialog.BlockList.FindBlock<BlkHVMutexTabs>("tabSwitcher").TabButtons, groupName: "tabSwitcher");
                }

                padGroup.Button(1).Hint("close", HintPriority.Cancel)
                    .Do(() => Dismiss());

                // Buttons 4 and 5 step the tab selection backward and forward, with wrap-around
                // from MoveSelection.
                padGroup.Button(4).Do(() => _tabs.MoveSelection(-1));
                padGroup.Button(5).Do(() => _tabs.MoveSelection(+1));
            });

            Trigger(PadStack.Events.RefreshNeeded, this);
        }
    }
}
