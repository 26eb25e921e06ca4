/*
 * Builds the campaign "Goals" stats tab. Each GlobalConditions element that supports
 * secondary_goal_info runs that script method. The dictionary it returns becomes a GoalInfo, and
 * the goals are ordered by Order. Each goal becomes a row with a star icon, rows are separated by
 * dividers, and an end-cap block closes the tab.
 */
using System.Collections.Generic;
using Microsoft.Scripting.Runtime;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Scripts;
using Slipways.General;
using static Slipways.General.UI.TextStyle;
using static Slipways.General.G;
using static System.Linq.Enumerable;
using System;

namespace Slipways.Main.Stats {
	public class CampaignStatSources {
		public static StatSource MissionGoalsTab(short priority) => new StatSource(priority, "menus.tab.mission_goals".LS("Goals"), GenerateMissionGoalsTab);

		public static IEnumerable<IUIBlock> GenerateMissionGoalsTab(Meve.Worlds.World world) {
			// Because this is an iterator, the ToList call runs every script on the first
			// MoveNext, before the opening divider is yielded.
			var allInfo = world.Only<GlobalConditions>()
				.Supporting("secondary_goal_info")
				.Select(gc => gc.GetMethod<Func<IDictionary<object, object>>>("secondary_goal_info"))
				.Select(m => G.Scripting.RunGuarded(m))
				.Select(GoalInfo.From)
				.OrderBy(gi => gi.Order)
				.ToList();

			yield return new BRowDivider();

			foreach(var goal in allInfo) {
				// Completed goals show a gold star and the rest an empty one.
				var iconId = goal.Completed ? "icon_star_gold" : "icon_star_empty";

				yield return BTableRow.Make()
					.AddLeft(0.02f, icon: iconId)
					.AddLeft(0.02f, text: goal.Description, offset: 36f);
				yield return new BRowDivider();
			}

			yield return new BDumb("BlkStatisticsEndCap");
		}

		public class GoalInfo {
			public int Order { get; set; }
			public LocalizedString Description { get; set; }
			public bool Completed { get; set; }

			public static GoalInfo From(IDictionary<object, object> dict) => new GoalInfo().FillFieldsFromPythonDict(dict);
		}
	}
}
