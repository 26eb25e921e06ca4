/*
 * Describes a selectable dialog option and its optional extra icon button, both filled from Python
 * dictionaries through ScriptHelpers.FillFieldsFromPythonDict. DialogDefinition.From sets
 * PythonObject after the filling is done.
 */
using System;
using System.Collections.Generic;

using Slipways.Main.Scripts;


namespace Slipways.Main.Dialogs
{
	public class DialogChoice
	{
		public object PythonObject { get; set; }
		public string Text { get; set; }
		public string SubText { get; set; }
		public object Tooltip { get; set; }
		public string Icon { get; set; }
		public string SelectedDialog { get; set; }
		public string DeselectedDialog { get; set; }
		public AdditionalButton Additional { get; set; }

		public bool Enabled { get; set; } = true;

		/// <summary>
		/// The 'additional' entry is a nested dictionary, so it gets its own conversion into an
		/// AdditionalButton; a null entry yields no button, and a value that is not a dictionary
		/// fails the cast.
		/// </summary>
		public static DialogChoice From(
			IDictionary<object, object> dict)
			=> ScriptHelpers.FillFieldsFromPythonDict(new DialogChoice(), dict,
				conversions: new() {
					["additional"] = o => o is null
						? null : AdditionalButton.From(
							(IDictionary<object, object>)o
						)
				}
			);

		public class AdditionalButton
		{
			public string Icon { get; set; }
			public string Tooltip { get; set; }
			public Action Callback { get; set; }

			public bool Enabled { get; set; } = true;

			public static AdditionalButton From(
				IDictionary<object, object> dict)
				=> ScriptHelpers
					.FillFieldsFromPythonDict(new AdditionalButton(), dict);
		}
	}
}
