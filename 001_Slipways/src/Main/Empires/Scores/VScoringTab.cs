/*
 * Shows the current-score tab. On mount it spawns a block list built from the difficulty label and
 * the shared score blocks, forces a layout pass, then plays the pop-up animation.
 */
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Huds;
using UnityEngine;
using UnityEngine.UI;
using static Slipways.General.Localizations.Localization;


namespace Slipways.Main.Empires.Scores
{
    [UsesPrefab("Tabs/VScoringTab")]
    public class VScoringTab : VHUDTab<UIMScoringTab> 
    {
        public RectTransform container;
        public CanvasGroup canvasGroup;

        #region Tab

        protected override void OnMount()
        {
            base.OnMount();
            HVBlockList.Spawn(this, container, GenerateBlocks());
            // Rebuilds the layout at once so the container has its final size before the animation
            // starts.
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
            TabAnimations.PopUpWindowIn(container, canvasGroup, this);
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            var title = L("menus.scoring.current.title", "Current score");
            var level = World.Only<Empire>();
            var difficulty = level.GameConfig.Difficulty.LName;
            yield return Block.Window(title, BWindow.Big);
            yield return new BSplitLabel((string)LS("menus.scoring.difficulty", "Difficulty level: {1}", difficulty));
            // final is false, so the total reads as the current total and not as the final score.
            foreach (var block in ScoringViews.GenerateScoreBlocks(World.Only<Scoring>(), false))
            {
                yield return block;
            }

            yield return Block.Space(6f);
        }
        
        #endregion
    }
}
