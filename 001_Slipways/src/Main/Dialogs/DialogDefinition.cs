/*
 * Builds a dialog description from a Python dictionary and lets scripts change it later. From
 * fills the plain properties and turns each Options entry into a DialogChoice. An entry can be a
 * dictionary or an object whose button_contents() returns one. From then rebuilds Buttons from the
 * 'buttons' list. Change runs the same filler on an existing instance and replaces Buttons only
 * when the new values contain them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Slipways.General;
using Slipways.Main.Scripts;


namespace Slipways.Main.Dialogs
{
	public class DialogDefinition
	{
		public int Width { get; set; } = 480;

		public Type ViewType { get; set; }
		public General.UI.UIPositioning Positioning { get; set; }
		public int? ButtonWidth { get; set; }
		public string Header { get; set; }
		public string Subheader { get; set; }
		public string Text { get; set; }
		public List<object> Options { get; set; }
		public string DismissAction { get; set; }

		public List<DialogButton> Buttons { get; set; } = new();
		public bool MutuallyExclusive { get; set; }
		public bool ShowConversation { get; set; }

		public List<DialogChoice> Choices { get; set; }

		public Action<string, object> WhenDone { get; set; }
		public Func<DialogDefinition, SpokenLine> WhenOpened { get; set; }

		public Action<object, DialogDefinition> WhenSelectionChanges { get; set; }

		public static DialogDefinition From(IDictionary<object, object> dict)
		{
			// Buttons is skipped here and rebuilt from the raw 'buttons' list below; 'positioning'
			// is converted from a nested dictionary, with null staying null.
			var def = ScriptHelpers.FillFieldsFromPythonDict(
				new DialogDefinition(), dict,
				skippedFields: new string[] { "Buttons" },
				conversions: new() {
					["positioning"] = o => o is null
							? null : General.UI.UIPositioning.From(
								(IDictionary<object, object>)o
							)
				}
			);

			// Options must have been filled by now, since Select on a null list throws; the
			// resulting list replaces any Choices value from the dictionary.
			def.Choices = def.Options.Select(pyOption =>
			{
				IDictionary<object, object> optionDict;

				if (pyOption is IDictionary<object, object> d)
					optionDict = d;
				else {
					var buttonContents = G.Scripting
						.GetMethodOf<Func<IDictionary<object, object>>>(
							pyOption, "button_contents");

					// Objects that are neither dictionaries nor expose button_contents() abort the
					// whole conversion with an ArgumentException.
					if (buttonContents is null) {
						throw new ArgumentException($"Cannot turn a {pyOption}"
							+ " into a choice button definition, no"
							+ " 'button_contents()' method.");
					}

					optionDict = buttonContents();
				}

				var definition = DialogChoice.From(optionDict);
				// The source option travels with its choice, whether it was a plain dictionary or
				// a script object.
				definition.PythonObject = pyOption;
				return definition;
			}).ToList();

			// Entries that are not dictionaries are dropped by OfType, and the resulting list
			// replaces the buttons rather than adding to them.
			def.Buttons = ((System.Collections.IList)dict["buttons"])
				.OfType<IDictionary<object, object>>()
				.Select(buttonDict => DialogButton.From(buttonDict))
				.ToList();
			return def;
		}

		public void Change(IDictionary<object, object> newValues) {
			ScriptHelpers.FillFieldsFromPythonDict(this, newValues, skippedFields: new string[] { "Buttons" });

			// Unlike From, a missing 'buttons' key here leaves the current buttons untouched.
			if (newValues.ContainsKey("buttons")) {
				Buttons = ((System.Collections.IList)newValues["buttons"])
					.OfType<IDictionary<object, object>>()
					.Select(DialogButton.From)
					.ToList();
			}
		}
	}
}
