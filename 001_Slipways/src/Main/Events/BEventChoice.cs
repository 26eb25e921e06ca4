/*
 * Turns one ScriptedChoice into a clickable row in a block list. The row text is the choice text;
 * if the choice has costs or effects, a right-aligned line of styled costs and effects follows it.
 * The row is enabled only when the single Empire can afford the cost and the choice has no lock
 * reasons, and a padlock appears whenever lock reasons exist. Clicking passes the choice itself as
 * the action. The tooltip joins the choice's own tooltip blocks with warning-styled lock reasons.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Views;
using Slipways.Main.Empires;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Events
{
	internal class BEventChoice : IUIBlock
	{
		private ScriptedChoice _choice;

		public BEventChoice(ScriptedChoice choice)
		{
			_choice = choice;
		}

		public void AddTo(HVBlockList list)
		{
			BlkHVEventChoice block = list.ViewSystem.SpawnHeadless<BlkHVEventChoice>();
			string text = (string) _choice.LText;
			// Each part is appended with a leading space and the result is trimmed later, so costs
			// "A" and effects "B" give " A B", shown as "A B".
			string sideText = "";
			string costsText = _choice.GetCostsDescription();
			string effectsText = _choice.GetEffectsDescription();
			if (!string.IsNullOrEmpty(costsText))
			{
				costsText = TextStyle.EventCosts.Apply(costsText);
				sideText += " " + costsText;
			}
			if (!string.IsNullOrEmpty(effectsText))
			{
				effectsText = TextStyle.EventGood.Apply(effectsText);
				sideText += " " + effectsText;
			}
			if (!string.IsNullOrEmpty(sideText))
			{
				text += $"\n<align=right>[s:EventEffect]{sideText.Trim()}[/s]</align>";
			}
			
			block.SetText("MainText", text);
			
			var isAffordable = _choice.GetCost().IsAffordable(_choice.Owner.World.Only<Empire>());

			// Lock reasons are read once into an array, so the enabled state, the padlock and the
			// tooltip all use the same set.
			LocalizedString[] lockReasons = _choice.LockedReasons.ToArray();
			bool lockReasonsExist = lockReasons.Length != 0;
			
			block.SetEnabled(isAffordable && !lockReasonsExist);
			block.SetVisibility("Padlock", lockReasonsExist);

			Sprite sprite = _choice.GetConditionSprite();
			if (sprite == null)
			{
				block.Hide("Mark");
				// With no condition sprite, the mark is hidden and the text gets a fixed 10 of
				// left padding instead.
				block.Element("MainText").GetComponent<LayoutGroup>().padding.left = 10;
			}
			else
			{
				block.SetImage("Mark", sprite);
			}
			
			block.SetAction(list, _choice);

			block.SetTooltip(() =>
			{
				List<IUIBlock> result = _choice.GetTooltip().ToList();
				if (lockReasonsExist)
				{ 
					BText[] lockReasonsBlocks = lockReasons
						.Select(r=> Block.Text((string)r, style: TextStyle.TooltipWarning)).ToArray();
					// A separator is added only after existing tooltip content, so a tooltip that
					// holds only lock reasons starts with them directly.
					if (result.Count > 0)
						result.Add(new BSplitLabel(""));
					result.AddRange(lockReasonsBlocks);
				}

				// If there are neither tooltip blocks nor lock reasons, the tooltip is empty.
				return result.Count == 0
					? Tooltip.Empty
					: Tooltip.With(result, 400, Tooltip.Direction.RightWithTopsAligned,
						Vector2.right * 5);
			});

			block.SetCursor(Slipways.General.Cursors.MouseCursor.PointyHand);
			
			list.Add(this, block);
		}
	}
}
