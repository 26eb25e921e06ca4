/*
 * Accordion button that shows its label in the lit font material while pressed and in the normal
 * material otherwise.
 */
using Slipways.General.UI.BlockLists.Blocks;
using TMPro;
using UnityEngine;

namespace Slipways.General.UI.Accordions
{
	public class BlkHVAccordionSectionButton : BlkHVAnimButton
	{
		public TMP_Text mainText;
		public Material normalTextMaterial;
		public Material litTextMaterial;

		protected override void WhenButtonStateChanges(ButtonState state)
		{
			// Skips destroyed components.
			if (this == null) return;
			mainText.fontMaterial = state == ButtonState.Pressed ? litTextMaterial : normalTextMaterial;
		}
	}
}
