/*
 * Runs the modal prompt that rebinds one slot of a two-slot key binding. Spawn creates the view
 * and Setup stores the settings, shows the prompt text, marks the target button as changing and
 * places a dimming blocker under the panel. The next key release reaches Handle and is written
 * into the setting, with Escape clearing the slot instead. That key is also removed from every
 * other binding in SettingKinds.AllKeyBindings, the affected buttons are relabelled and the view
 * is discarded. A left click on the blocker restores the button label from the stored binding and
 * closes the prompt without changing anything.
 */
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UserConfiguration
{
	[UsesPrefab("UI/HVKeyBindingChange")]
	public class HVKeyBindingChange : HeadlessView, IGlobalKeyHandler
	{
		public RectTransform mainTransform;
        public TMP_Text infoText;
        /// <summary>
        /// Stays null until Setup runs, and every method except Spawn reads it, so the view must be
        /// created through Spawn.
        /// </summary>
        private Settings _settings = null;
        /// <summary>
        /// blockList holds the buttons that get relabelled, slot is the index (0 or 1) within the
        /// two-slot binding, and referenceId names the button for that slot.
        /// </summary>
        public class Settings
        {
            public HVBlockList blockList;
            public UserSettings settingModel;
            public Setting<TwoSlotKeyBinding> binding;
            public int slot;
            public string referenceId;
        }

        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Messages);

		/// <summary>
		/// AlwaysAvailable lets the prompt receive key events whatever else is open, and the
		/// blocker is given the same layer.
		/// </summary>
		public InteractionLayer InteractionLayer => InteractionLayer.AlwaysAvailable;

        public static HVKeyBindingChange Spawn(ViewSystem views, Settings settings)
        {
            var obj = views.SpawnHeadless<HVKeyBindingChange>();
            obj.Setup(settings);
            return obj;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;
            infoText.text = G.Templating.ProcessString(Localization.LS("ui.key.change.desc"), null);
            // Shows the subdued "changing" placeholder on the target button until a key is chosen
            // or the prompt is cancelled.
            ChangeText(Localization.L("ui.key.changing"), color: UIColors.TextSubdued);
            // The blocker goes into the panel's parent and sits under mainTransform, so clicks
            // outside the panel hit it and dismiss the prompt.
            HVModalBlocker.Spawn(ViewSystem, (mainTransform.parent as RectTransform),
                new()
                {
                    owner = this,
                    interactionLayer = InteractionLayer,
                    moveUnder = mainTransform,
                    blockHover = true,
                    dimming = 0.5f,
                    dismissalEvents = HVModalBlocker.EventTypes.LeftClick,
                    whenDismissed = _ =>
                    {
                        RevertToOldKey();
                        return true;
                    },
                });

        }
        private void RevertToOldKey()
        {
            // Reads the key still stored for this slot; nothing was written, so this is the key in
            // place before the prompt opened.
            var newKey = _settings.settingModel.Get(_settings.binding).GetKey(_settings.slot);
            ChangeText(KeyLabels.GetDisplayName(newKey));
            Discard();
        }
        private void ChangeToNewKey(KeyCode? key)
        {
            // Builds the updated binding value for this slot, where a null key leaves the slot
            // empty.
            var newValue = _settings.settingModel.Get(_settings.binding)
                .WithBindingChanged(_settings.slot, key);
            // Only a real key can collide with another binding; a cleared slot conflicts with
            // nothing.
            if (key is KeyCode keyValue)
            {
                EraseCollidingBindings(keyValue);
            }
            ChangeText(KeyLabels.GetDisplayName(key));

            // Other bindings have already been stripped of the key before this binding is
            // committed.
            _settings.settingModel.Change(_settings.binding, newValue);
            Discard();
        }
        private void EraseCollidingBindings(KeyCode key)
        {
            foreach (var otherSetting in SettingKinds.AllKeyBindings)
            {
                if (_settings.binding == otherSetting)
                {
                    continue;
                }
                var otherExistingBinding = _settings.settingModel.Get(otherSetting);

                var touched = false;
                // Checks both slots of each other binding; if key F sits in slot 1 of binding X,
                // that slot becomes empty and the button with reference "X/1" is relabelled.
                for (int otherE = 0; otherE < 2; otherE++)
                {
                    var otherK = otherExistingBinding.GetKey(otherE);
                    if (otherK == key)
                    {
                        touched = true;
                        otherExistingBinding = otherExistingBinding.WithBindingChanged(otherE, null);
                        var otherContext = $"{otherSetting.ID}/{otherE}";
                        ChangeText(KeyLabels.GetDisplayName(null), referenceID: otherContext);
                    }
                }
                // Change is called only for bindings that actually lost a slot, so untouched
                // bindings are not rewritten.
                if (touched)
                {
                    _settings.settingModel.Change(otherSetting, otherExistingBinding);
                }
            }
        }

        public UIResult Handle(UIEvent evt)
        {
            // Only a key release commits the change; Escape is turned into null, so it clears the
            // slot instead of being bound.
            if (evt is UIEKeyUp up)
            {
                KeyCode? newKey = up.Key;
                if (newKey == KeyCode.Escape)
                {
                    newKey = null;
                }

                ChangeToNewKey(newKey);
                return UIResult.Handled;
            }
            else if (evt is UIKeyEvent)
            {
                // Other key events are swallowed, so they reach no other handler while the prompt
                // is open.
                return UIResult.Handled;
            }
            return UIResult.Ignored;
        }
        private void ChangeText(string text, Color? color = null, string referenceID = null)
        {
            // Defaults to this slot's button; EraseCollidingBindings passes other buttons'
            // references instead.
            referenceID ??= _settings.referenceId;
            var btn = _settings.blockList.FindBlock<BlkHVBaseButton>(referenceID);
            if (color is Color col) {
                text = text.WithColor(col);
            }
            btn.SetText("MainText", text);
        }
	}
}
