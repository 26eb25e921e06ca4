/*
 * Renders one Score as a modular prefab block. Additions fill the title, sources and value;
 * multipliers fill only centred text. Both get a tooltip from the score's source.
 */
using Meve.Extensions;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using UnityEngine;

namespace Slipways.Main.Empires.Scores.Views
{
    public class BScoringItem : IUIBlock
    {
        private Score _score;
        private string _prefab;
        
        public BScoringItem(Score score, string prefab = null)
        {
            _score = score;
            // Without a prefab name, "BlkHVScoringItem" is used.
            _prefab = prefab ?? "BlkHVScoringItem";
        }
        
        public void AddTo(HVBlockList list)
        {
            // Multipliers load the prefab name with "Multiplier" appended, for example
            // "BlkHVScoringItemMultiplier".
            if (_score.Kind == ScoreKind.Multiplier) _prefab += "Multiplier";
            
            var bItem = list.ViewSystem.SpawnHeadless<BlkHVModular>(null, _prefab);

            if (_score.Kind == ScoreKind.Addition)
            {
                bItem.SetText("MainText", $"{_score.Title}:");
                bItem.SetText("SourcesText", _score.Description);
                // Shows the raw float value, unlike the table rows, which cast it to int.
                bItem.SetText("ValueText", $"{_score.Value}:star:");
            }
            else if (_score.Kind == ScoreKind.Multiplier)
            {
                bItem.Hide("MainText");
                bItem.Hide("SourcesText");
                bItem.Hide("ValueText");
            
                bItem.SetText("CenteredText", _score.Description);
            }
            
            bItem.SetTooltip(() =>
            {
                // Read when the tooltip opens, so it needs Source to have been set by
                // ScriptedScorer.GetScore.
                var str = _score.Source.Description;
                str = General.UI.TextStyle.TooltipText.Apply(str);
                // The tooltip is 400 wide and shown above the item, 5 units up.
                return Tooltip.With(str, 400, Tooltip.Direction.Up, Vector2.up * 5);
            });

            list.Add(this, bItem);
        }
    }
}
