/*
 * Adds a horizontal row to a block list. It spawns the prefab named by the "prefab" option
 * (default "BlkHorizontal") and applies the width, height, padding, spacing, alignment and
 * reference options. It then drills into the row's container so that later blocks become its
 * children.
 */
using Slipways.General.Gamepads;
using Slipways.General.UI.LayoutExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHorizontal : MonoBehaviour, IFindableComponent
    {
        public RectTransform container;
        public HGroup hGroup;
        public LayoutElement layout;

        public object ReferenceId { get; set; }
    }

    public class BHorizontal : IUIBlock
    {
        private BlockOptions _options;

        public BHorizontal(params object[] options)
        {
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = Block.SpawnUI<BlkHorizontal>(_options.GetOr("prefab", "BlkHorizontal"));
            _options.ApplyWidth(blk.layout);
            _options.ApplyHeight(blk.layout);
            _options.ApplyPadding(blk.hGroup);
            _options.ApplySpacing(blk.hGroup);
            // Alignment changes only when the option is set; otherwise the prefab's own child
            // alignment stays.
            _options.IfSet<TextAnchor?>("alignment", anchor => blk.hGroup.childAlignment = anchor.Value);
            _options.IfSet<string>("reference", r => blk.ReferenceId = r);
            
            list.Add(this, blk);
            list.DrillDown(blk.container);
        }
    }
}
