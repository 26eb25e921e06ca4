/*
 * Label block whose text is run through templating and upper-cased with the invariant culture
 * before it is shown in the spawned label.
 */
using TMPro;
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BlkSplitLabel : MonoBehaviour
	{
		public TMP_Text text;
	}
	
	public class BSplitLabel : IUIBlock
	{
		public BSplitLabel(string text)
		{
			_text = text;
		}

		public void AddTo(HVBlockList list)
		{
			var blk = Block.SpawnUI<BlkSplitLabel>();
			
			var t = G.Templating.ProcessString(_text);
			t = t.ToUpperInvariant();
			
			blk.text.text = t;
			
			list.Add(this, blk);
		}

		private string _text;
	}
}
