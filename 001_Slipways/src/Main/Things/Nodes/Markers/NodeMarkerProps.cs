/*
 * Holds marker options read from a script dictionary; for now this is just a color name resolved
 * through a fixed table.
 */
using Slipways.Main.Scripts;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Markers
{
	public class NodeMarkerProps
	{
		/// <summary>
		/// Holds only the "default" entry, so every Color name resolves to that one color.
		/// </summary>
		private static readonly Dictionary<string, Color> ColorSettings = new Dictionary<string, Color>()
		{
			["default"] = new Color(0.529f, 0.677f, 0.980f)
		};

		public string Color { get; set; } = "default";

		public Color MarkerColor
		{
			get
			{
				// An unknown name falls back to "default" instead of throwing.
				if (!ColorSettings.ContainsKey(Color))
				{
					return ColorSettings["default"];
				}
				return ColorSettings[Color];
			}
		}

		public static NodeMarkerProps From(IDictionary<object, object> dict)
		{
			return ScriptHelpers.FillFieldsFromPythonDict<NodeMarkerProps>(new NodeMarkerProps(), dict);
		}
	}
}
