/*
 * Adds a selector subpane block to the list, then drills into its container so blocks added after
 * it nest inside.
 */
using Slipways.General.UI.BlockLists;

namespace Slipways.Main.Technologies.Views
{
    public class BSelectorSubpane : IUIBlock
    {
        public void AddTo(HVBlockList list)
        {
            var block = Block.SpawnUI<BlkSelectorSubpane>();
            list.Add(this, block);
            list.DrillDown(block.container);
        }
    }
}
