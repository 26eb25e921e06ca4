/*
 * Combobox variant that styles the selected text with a named TextStyle. It becomes non-editable,
 * hiding its spacer and down icon, unless at least two options are visible and it is enabled. Its
 * popup settings come from inspector fields.
 */
using Meve.Enums;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using System.Linq;
using UnityEngine;
using static Slipways.General.UI.Tooltips.Tooltip;

namespace Slipways.General.UI.Comboboxes
{
    public class BlkHVSectorTypeCombobox : BlkHVCombobox, ITooltipped
    {
        public GameObject spacerGob;
        public GameObject downIconGob;
        public Direction popDirection;
        public string textStyle;
        public Vector2 popOffset = new Vector2(0, 5);
        public float extendBy = 15;
        public int maxItems = 5;
        public float scrollerHeight = 150;
        public string optionPrefab = "BlkHVSectorTypeComboOption";

        /// <summary>
        /// This is counted once in Setup; later visibility changes do not update it.
        /// </summary>
        private int _visibleOptions;
        private bool _enabled = true;

        protected override void UpdateText()
        {
            string text = Data.OptionToString(Data.SelectedOption);
            if (!string.IsNullOrEmpty(textStyle))
            {
                // The style name is resolved to a TextStyle value. Without a style, the plain text
                // is shown, untinted, unlike the base view.
                text = RichEnum.ValueByName<TextStyle>(textStyle).Apply(text);
            }
            selectedTextbox.text = text;
        }

        public override void SetEnabled(bool enabled)
        {
            // The flag is stored so that it and the visible option count together decide
            // editability.
            _enabled = enabled;
            bool editable = Editable();
            unityButton.interactable = editable;
            spacerGob.SetActive(editable);
            downIconGob.SetActive(editable);
        }

        private bool Editable()
        {
            // For example, one visible option with enabled set to true still gives false, which
            // locks the button and hides its icons.
            return (_visibleOptions > 1) && _enabled;
        }

        protected override void Popup()
        {
            SoundCue.ButtonClick.Play();
            HVComboOptions.Spawn(this, new HVComboOptions.Settings()
            {
                PopDirection = popDirection,
                Offset = popOffset,
                ExtendBy = extendBy,
                OptionPrefab = optionPrefab,
                MaxItems = maxItems,
                ScrollerHeight = scrollerHeight
            });
        }

        public override void Setup(HVBlockList list, IComboboxData data)
        {
            base.Setup(list, data);
            // The count is taken before SetEnabled, which reads it. base.Setup has already drawn
            // the text.
            _visibleOptions = data.Options.Where(data.IsOptionVisible).Count();
            // This resets the box to enabled. BCombobox then applies its own "enabled" option
            // after Setup.
            SetEnabled(true);
        }

        public Tooltip GenerateTooltip()
        {
            return Data.OptionToTooltip(Data.SelectedOption);
        }
    }
}
