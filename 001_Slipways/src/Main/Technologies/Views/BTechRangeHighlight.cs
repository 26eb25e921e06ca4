/*
 * Adds the range highlight view to the list, then calls Setup on it.
 */
using Slipways.General.UI.BlockLists;

namespace Slipways.Main.Technologies.Views
{
    public class BTechRangeHighlight : IUIBlock
    {
        /// <summary>
        /// Payload the highlight triggers through the list to request a scroll to yPosition.
        /// </summary>
        public class ScrollTo
        {
            public float yPosition;
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkHVTechRangeHighlight>();
            list.Add(this, blk);
            blk.Setup(list);
        }
    }
}
