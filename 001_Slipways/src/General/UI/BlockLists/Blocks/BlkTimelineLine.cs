/*
 * Horizontal block whose line can be stretched past its left or right edge by moving the line's
 * offsets.
 */
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkTimelineLine : BlkHorizontal
	{
		public RectTransform lineTransform;

		public void ExtendLeft(float by)
		{
			lineTransform.offsetMin = new Vector2(-by, lineTransform.offsetMin.y);
		}

		public void ExtendRight(float by)
		{
			lineTransform.offsetMax = new Vector2(by, lineTransform.offsetMax.y);
		}
	}
}
