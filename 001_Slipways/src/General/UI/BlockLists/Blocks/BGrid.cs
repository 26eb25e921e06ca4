/*
 * Brackets a sequence of blocks so they are built inside a grid container. Start spawns the grid
 * and drills into it, the wrapped blocks add themselves there, and End rebuilds the layout, snaps
 * the grid and climbs back out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkGrid : MonoBehaviour
    {
        public GridAligner aligner;
    }

    public class BGrid
    {
        /// <summary>
        /// Start and End have to stay paired. End reads the grid from the list's current container,
        /// so any block in between that drills down must escape back up before End runs.
        /// </summary>
        public static IEnumerable<IUIBlock> Wrap(IEnumerable<IUIBlock> blocks)
        {
            yield return new Start();

            foreach (var b in blocks)
            {
                yield return b;
            }

            yield return new End();
        }

        public class Start : IUIBlock
        {
            public void AddTo(HVBlockList list)
            {
                var grid = Block.SpawnUI<BlkGrid>();
                list.Add(this, grid);
                list.DrillDown(grid);
            }
        }

        public class End : IUIBlock
        {
            public void AddTo(HVBlockList list)
            {
                var grid = list.CurrentContainer.GetComponent<BlkGrid>();
                LayoutRebuilder.ForceRebuildLayoutImmediate(list.CurrentContainer);
                grid.aligner.AlignToGrid();
                list.EscapeUp();
            }
        }
    }
}
