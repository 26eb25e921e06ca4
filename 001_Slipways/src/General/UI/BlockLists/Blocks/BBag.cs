/*
 * Adds a plain container block. AddTo spawns a BlkBag, applies the size options to its
 * LayoutElement, adds it to the list and drills into its container, so the blocks that follow nest
 * inside it until the list escapes up.
 */
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.LayoutExtensions;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkBag : MonoBehaviour
    {
        public RectTransform container;
        public LayoutElement layout;
    }

    public class BBag : IUIBlock
    {
        private BlockOptions _options;

        public BBag(params object[] options)
        {
            this._options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkBag>();
            this._options.ApplySizes(blk.layout);
            list.Add(this, blk);
            list.DrillDown(blk.container);
        }
    }
}
