/*
 * Describes one dialog button; a fresh instance has Enabled set to true before
 * ScriptHelpers.FillFieldsFromPythonDict copies the Python dictionary's values onto it.
 */
using System.Collections.Generic;
using Slipways.Main.Scripts;

namespace Slipways.Main.Dialogs
{
	public class DialogButton
	{
		public string Id { get; set; }
		public string Text { get; set; }
		public string Tooltip { get; set; }
		public int Width { get; set; } = -10;

		public bool Enabled { get; set; } = true;

		public static DialogButton From(IDictionary<object, object> dict)
			=> ScriptHelpers.FillFieldsFromPythonDict(new DialogButton(), dict);
	}
}
