/*
 * A timeline point turns one game log entry into a scriptable UI element. On initialize, a script
 * class named by the entry type is instantiated with the entry's data, and its methods are bound
 * into a Script of delegates. Label, visibility, icons, colour, prefab and tooltip are all read
 * through those delegates. _script stays null until OnInitialize runs, so these members depend on
 * initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Main.Gamelogs.Views {
	[Transient]
	public class TimelinePoint : Element<UIMGameLogTimeline> {
		GameLogEntry _entry;

		Script _script;

		public bool IsHidden => _script.hidden.Invoke();
		public string LLabel => _script.label.Invoke();

		public Icon MainIcon  => Icon.From(_script.pointIcon());
		public Icon MiniIcon  => Icon.From(_script.miniIcon());
		
		/// <summary>
		/// This default colour applies when the script supplies no highlightColor.
		/// </summary>
		public Color HighlightColor  => _script.highlightColor?.Invoke() ?? new Color(0.51f, 0.48f, 0.66f);

		/// <summary>
		/// For example, an icon with pointStyle returning "big" gives "UI/VTimelinePointIconBig",
		/// an icon with no pointStyle gives "UI/VTimelinePointIconMedium", and no icon gives
		/// "UI/VTimelinePointSmall".
		/// </summary>
		public string Prefab => _script.pointIcon() != null ? "UI/VTimelinePointIcon" + (_script.pointStyle?.Invoke().CapitalizeFirst() ?? "Medium") : "UI/VTimelinePointSmall";

		/// <summary>
		/// A prefab name missing from PrefabWidths, such as one built from an unlisted style,
		/// throws KeyNotFoundException.
		/// </summary>
		public float ItemWidth => PrefabWidths[Prefab];

		static readonly Dictionary<string, float> PrefabWidths =
			new Dictionary<string, float> {
				["UI/VTimelinePointIconBig"] = 49f,
				["UI/VTimelinePointIconMedium"] = 42f,
				["UI/VTimelinePointIconSmall"] = 34f,
				["UI/VTimelinePointSmall"] = 22f,
			};

		public TimelinePoint(GameLogEntry entry) {
			_entry = entry;
		}


		protected override void OnInitialize() {
			var evaluator = G.Scripting.InstantiateClass(_entry.EntryType, _entry.DataDictionary);
			_script = G.Scripting.SetupMethodAccess(new Script(), evaluator);
		}

		public Tooltip GenerateTooltip() {
			var header = TextStyle.TooltipHeader.Apply(_script.label());
			header = header.WithColor(Color.white);
			// Each tooltip item is expanded by ResolveContents and styled as light text. The
			// header goes first, and all lines are joined with newlines.
			var blocks = _script.tooltipInfo().Cast<object>()
			                    .SelectMany(TooltipResolving.ResolveContents)
			                    .Select((string s) => TextStyle.TooltipLight.Apply(s)).ToList();
			blocks.Insert(0, header);
			return Tooltip.With(blocks.JoinToString("\n"), _script.tooltipWidth());
		}

		/// <summary>
		/// Delegates are filled from the script class. Those marked OptionalRule either keep the
		/// defaults given here or, for pointStyle and highlightColor, stay null, which callers
		/// handle with null-conditional checks.
		/// </summary>
		public class Script {
			public System.Func<string> label;


			[OptionalRule]
			public System.Func<bool> hidden = () => false;
			
			[OptionalRule]
			public System.Func<object> pointIcon = () => null;

			[OptionalRule]
			public System.Func<object> miniIcon = () => null;

			public System.Func<System.Collections.IList> tooltipInfo;
			public System.Func<float> tooltipWidth;
			
			[OptionalRule]
			public System.Func<string> pointStyle;

			[OptionalRule]
			public System.Func<Color> highlightColor;
		}

		public class Icon {
			/// Sprite to use, will be resolved via the IconResolver.
			public string icon;

			/// Size of the point, use null to scale with the overall setting by default.
			public float? size;

			/// The offset to use.
			public Vector2? offset;

			/// <summary>
			/// Accepts null, a string taken as the sprite name, or a dictionary whose entries fill
			/// the fields. Anything else throws.
			/// </summary>
			public static Icon From(object pyObject) {
				if (pyObject == null) {
					return null;
				}

				if (pyObject is string) {
					return new Icon { icon = (string) pyObject };
				}

				if (pyObject is System.Collections.Generic.IDictionary<object, object> dict) {
					return new Icon().FillFieldsFromPythonDict(dict);
				}

				throw new ArgumentException($"Don't know how to parse {pyObject} as an icon.");
			}
		}
	}
}
