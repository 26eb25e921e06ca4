/*
 * Builds the main button for one accordion section: it spawns the accordion button prefab, labels
 * it with the section's label, sets the hand cursor and sounds, and adds it to the list.
 */
using Slipways.General.Audio;
using UnityEngine;
using UnityEngine.UI;
using Meve.Worlds;
using UnityEngine.EventSystems;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.Cursors;
using Slipways.General.UI.BlockLists;

namespace Slipways.General.UI.Accordions
{
	public class BAccordionButton : IUIBlock
	{
		public BAccordionButton(AccordionSection section)
		{
			_section = section;
		}

		public void AddTo(UI.BlockLists.HVBlockList list)
		{
			var button = list.ViewSystem.SpawnHeadless<BlkHVAnimButton>(prefabName: "BlkHVAccordionMainButton");
			button.SetText("MainText", _section.Label);
			// The section itself is the button's action, which the accordion window turns into a
			// selection change.
			button.SetAction(list, _section);
			button.SetCursor(MouseCursor.PointyHand);
			button.SetSounds(SoundCue.ButtonEnergyHover, SoundCue.ButtonEnergyClick);
			list.Add(this, button);
		}

		private AccordionSection _section;
	}
}
