/*
 * Vertical container block that spawns a vertical layout group and applies sizes, padding, spacing
 * and child alignment from the options. It then adds the group and drills the list into its
 * container, so following blocks land inside it.
 */
using UnityEngine;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkVertical : MonoBehaviour
	{
		public RectTransform container;
		public VGroup vGroup;
		public LayoutElement layout;
	}
	
	public class BVertical : IUIBlock
	{
		public BVertical(params object[] options)
		{
			_options = new BlockOptions(options);
		}

		public void AddTo(HVBlockList list)
		{
			var blk = Block.SpawnUI<BlkVertical>();

			_options.ApplySizes(blk.layout);
			_options.ApplyPadding(blk.vGroup);
			_options.ApplySpacing(blk.vGroup);
			_options.IfSet<TextAnchor?>("alignment", anchor => blk.vGroup.childAlignment = anchor.Value);

			list.Add(this, blk);

			// Blocks added after this go into the new container until the list escapes up.
			list.DrillDown(blk.container);
		}

		private BlockOptions _options;
	}
}
