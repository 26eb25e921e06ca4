/*
 * Combobox whose options are MutatorSpec objects. The closed box shows the selected mutator's
 * label and score modifier in two separate text fields. Clicking opens an options popup configured
 * from this component's public fields, and hovering shows the selected option's tooltip.
 */
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.Audio;
using static Slipways.General.G;
using Slipways.General;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI;
using UnityEngine;
using Slipways.General.UI.Comboboxes;
using TMPro;

namespace Slipways.Main.Empires.Mutators.Views
{
    public class BlkHVMutatorCombobox : BlkHVCombobox, IHoverableView, ITooltipped
    {

        public Vector2 popOffset = new Vector2(0, 5);
        public float extendBy = 15;
        public int maxItems = 5;
        public float scrollerHeight = 150;
        public string optionPrefab = "BlkHVSectorTypeComboOption";

        public TMP_Text scoreText;
        public GameObject downArrow;

        public Tooltip.Direction popDirection;

        public override void SetEnabled(bool enabled)
        {
            base.SetEnabled(enabled);
            downArrow?.SetActive(enabled);
        }

        protected override void UpdateText()
        {
            // The selected option must be a MutatorSpec, or this cast throws.
            MutatorSpec selectedMutator = (MutatorSpec)Data.SelectedOption;
            string desc = selectedMutator.Label;
            string scoreString = selectedMutator.GetModifierString();

            // Both strings go through templating; the score string carries style tags such as
            // [s:Good] from GetModifierString.
            scoreText.text = G.Templating.ProcessString(scoreString);
            selectedTextbox.text = G.Templating.ProcessString(desc);
        }

        protected override void Popup()
        {
            SoundCue.ButtonClick.Play();
            // The click sound plays before the popup spawns, and the popup takes its direction,
            // offset, sizes and option prefab from the public fields.
            HVComboOptions.Spawn(this, new HVComboOptions.Settings()
            {
                PopDirection = popDirection,
                Offset = popOffset,
                ExtendBy = extendBy,
                OptionPrefab = optionPrefab,
                MaxItems = maxItems,
                ScrollerHeight = scrollerHeight,
            });
        }

        public Tooltip GenerateTooltip()
        {
            return Data.OptionToTooltip(Data.SelectedOption);
        }
    }
}
