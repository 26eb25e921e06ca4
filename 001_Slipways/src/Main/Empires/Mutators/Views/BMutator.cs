/*
 * Builds the UI button for one mutator. The button shows the mutator's label, and its score text
 * is filled but hidden. A hover tooltip shows the description, plus a localized score increase or
 * decrease line when the modifier is non-zero.
 */
using System;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using UnityEngine;

namespace Slipways.Main.Empires.Mutators.Views
{
	public class BMutator : IUIBlock
	{
		private MutatorSpec _mutator;
		
		public BMutator(MutatorSpec mutator)
		{
			_mutator = mutator;
		}

		public void AddTo(HVBlockList list)
		{
			var btn = list.ViewSystem.SpawnHeadless<BlkHVModular>(null, "BlkHVMutator");
			btn.SetText("MainText", _mutator.Label);
			btn.Hide("ScoreText");
			
			var tooltipText = $"{_mutator.Description}";
			btn.SetText("ScoreText", _mutator.GetModifierString(false));
			if (_mutator.ScoreModifier > 0)
			{
				tooltipText += RichText.ParagraphSpacer(0.2f);
				tooltipText += Localization.LS("mutator.score_increase", null, _mutator.ScoreModifier);
			}
			else if (_mutator.ScoreModifier < 0)
			{
				tooltipText += RichText.ParagraphSpacer(0.2f);
				// The decrease text is given the magnitude, so a modifier of -2 is passed as 2.
				tooltipText += Localization.LS("mutator.score_decrease", null, Math.Abs(_mutator.ScoreModifier));
			}
			
			// The tooltip text is fully built before this point, so the lambda only wraps it.
			btn.SetTooltip(()=>
				Tooltip.With(tooltipText, 300, Tooltip.Direction.Up, Vector2.up * 3, TextStyle.TooltipLight));
			
			list.Add(this, btn);
		}
	}
}
