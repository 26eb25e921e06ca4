/*
 * Adds a grid of square cells. The fluent setters store the cell size (default 90), the spacing
 * (default 5) and the child alignment. AddTo writes these to the prefab's GridLayoutGroup, then
 * drills into its contents, so the blocks that follow become grid cells.
 */
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.UI.BlockLists.Blocks;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkButtonGrid : MonoBehaviour
    {
        public RectTransform contents;
        public GridLayoutGroup gridGroup;
    }

    public class BButtonGrid : IUIBlock
    {
        private float _buttonSize = 90f;
        private float _spacing = 5f;
        /// <summary>
        /// If Alignment is never called, this keeps TextAnchor's default value, UpperLeft.
        /// </summary>
        private TextAnchor _alignment;
        public static BButtonGrid Make()
        {
            return new BButtonGrid();
        }

        public BButtonGrid ButtonSize(float size)
        {
            _buttonSize = size;
            return this;
        }

        public BButtonGrid Spacing(float spacing)
        {
            _spacing = spacing;
            return this;
        }

        public BButtonGrid Alignment(TextAnchor alignment)
        {
            _alignment = alignment;
            return this;
        }

        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkButtonGrid>();
            blk.gridGroup.cellSize = new Vector2(_buttonSize, _buttonSize);
            blk.gridGroup.spacing = new Vector2(_spacing, _spacing);
            blk.gridGroup.childAlignment = _alignment;
            list.Add(this, blk);
            list.DrillDown(blk.contents);
        }
    }
}
