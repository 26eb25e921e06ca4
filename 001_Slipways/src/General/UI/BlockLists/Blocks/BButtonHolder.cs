/*
 * Spawns an empty holder prefab and drills into it, so the blocks that follow nest inside it until
 * the list escapes up.
 */
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI.LayoutExtensions;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkButtonHolder: MonoBehaviour {}

    public class BButtonHolder: IUIBlock
    {
        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkButtonHolder>();
            list.Add(this, blk);
            list.DrillDown(blk);
        }
    }
}
