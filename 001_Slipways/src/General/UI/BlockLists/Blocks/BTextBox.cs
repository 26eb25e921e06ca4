/*
 * Text box block that spawns the textbox prefab and fills its text, padding, sizes and alignment
 * from the option list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meve.Worlds;

namespace Slipways.General.UI.BlockLists.Blocks
{
	public class BTextBox : IUIBlock
	{
		public BTextBox(string text, params object[] options)
		{
			_text = text;
			_options = new BlockOptions(options);
		}

		public void AddTo(HVBlockList list)
		{
			var blk = list.ViewSystem.SpawnHeadless<BlkHVModular>(prefabName:"BlkTextbox");
			
			// The style rewrites _text itself, so each AddTo call styles the already styled text
			// again.
			_options.IfSet<TextStyle>("style", ts => _text = ts.Apply(_text));
			
			blk.SetText("MainText", _text);
			_options.ApplyPadding(blk.optionalLayoutGroup);
			_options.ApplySizes(blk.GetComponent<LayoutElement>());
			_options.IfSet<TextAlignmentOptions>("align", a => blk.ElementText("MainText").alignment = a);
			list.Add(this, blk);
		}

		private BlockOptions _options;
		private string _text;
	}
}
