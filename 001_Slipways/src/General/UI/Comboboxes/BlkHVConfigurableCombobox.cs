/*
 * Combobox variant whose popup placement, width overhang, option prefab, item cap and scroller
 * height are inspector fields copied into HVComboOptions.Settings. It can also show the selected
 * option's tooltip on hover.
 */
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using static Slipways.General.UI.Tooltips.Tooltip;

namespace Slipways.General.UI.Comboboxes
{
    public class BlkHVConfigurableCombobox : BlkHVCombobox, ITooltipped
    {
        public Direction popDirection;
        /// <summary>
        /// This is added to the popup position after the ExtendBy shift. The default (0, 5) moves
        /// the popup 5 units up.
        /// </summary>
        public Vector2 popOffset = new Vector2(0, 5);
        public float extendBy = 15;
        public int maxItems = 5;
        public float scrollerHeight = 150;
        public string optionPrefab = "BlkHVSectorTypeComboOption";
        public bool showOptionTooltipOnHover = true;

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

        public virtual Tooltip GenerateTooltip()
        {
            // With the flag off, hovering gives an empty tooltip.
            if (showOptionTooltipOnHover)
            {
                return Data.OptionToTooltip(Data.SelectedOption);
            }
            return Tooltip.Empty;
        }
    }
}
