/*
 * Edge container block that spawns a strip with the given preferred height (25 by default), moves
 * its contents up by the offset and sets their horizontal spacing. It then adds the strip and
 * drills into the contents, so following blocks go inside.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkWindowEdgeContainer : MonoBehaviour
	{
		public RectTransform contents;
	}
	
	public class BWindowEdgeContainer : IUIBlock
	{
		public BWindowEdgeContainer(float height = 25f, float contentsOffset = 0f, float spacing = 5f)
		{
			_height = height;
			_contentsOffset = contentsOffset;
			_spacing = spacing;
		}
		
		public void AddTo(HVBlockList list)
		{
			var blk = Block.SpawnUI<BlkWindowEdgeContainer>();
			blk.contents.anchoredPosition = Vector2.up * _contentsOffset;
			blk.contents.GetComponent<LayoutExtensions.HGroup>().spacing = _spacing;
			blk.GetComponent<LayoutElement>().preferredHeight = _height;
			
			list.Add(this, blk);

			list.DrillDown(blk.contents);
		}

		private float _height;
		private float _contentsOffset;
		private float _spacing;
	}
}
