/*
 * Holds references to a table column's transforms, text and icon image for the code that fills it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkTableColumn : MonoBehaviour
	{
		public RectTransform mainTransform;
		public RectTransform textTransform;
		public RectTransform iconTransform;
		public TMP_Text text;
		public Image icon;
	}
}
