/*
 * Writes game-data reports as text or CSV files to the desktop, each looked up by its name in
 * ReportFunctions. Every report builds its whole content in a StringBuilder from the
 * StackedDataDriven lists or the world's achievement list. It then writes that content in one
 * call, replacing any existing file of the same name. Descriptions pass through
 * TextualDescription, which turns templated rich text into plain text. CSV rows go through
 * CsvLine, which quotes every column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Platforms;
using Slipways.Main.Achievements;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Technologies;
using Path = System.IO.Path;

namespace Slipways.Debugging.Reports
{
	public class DataReports
	{
		/// <summary>
		/// Only the achievements report uses the world argument; the others read global data lists.
		/// </summary>
		public static Dictionary<string, Action<World>> ReportFunctions = new Dictionary<string, Action<World>>() {
			["report: tech_races"] = _ => TechRaceReport("tech-race-report.txt"),
			["report: tech_general"] = _ => TechGeneral("tech-general.csv"),
			["report: achievements for stores"] = world => AchievementsForStores(world, "achievements-stores.csv"),
			["report: perks"] = _ => PerkGeneral("perk-general.csv")
		};

		public static void TechGeneral(string filename)
		{
			StringBuilder all = new StringBuilder();

			// The sort key is 10000 for upgrades, plus BaseTier times 100, plus the cost amount: a
			// tier-2 base tech costing 30 scores 230, and a tier-0 upgrade costing 5 scores 10005.
			var techs = StackedDataDriven<TechKind>.AllList.OrderBy(t => (t.IsUpgrade ? 10000 : 0) + t.BaseTier * 100 + t.Cost.Amount).ToList();

			Latch<char> last = 'A';

			foreach (TechKind tech in techs)
			{
				string name;
				if (tech.IsUpgrade)
				{
					name = $"{tech.LName}\n(upgrade)";
				}
				else
				{
					name = $"{tech.LName}";
				}

				// A trailing "+" marks techs that have at least one possible upgrade.
				if (tech.PossibleUpgrades.Count > 0)
				{
					name += "+";
				}

				string desc = tech.LEffectsDescription.Replace("\n", " ");
				desc = TextualDescription(desc);

				string raceList = tech.Races.Select(r => r.LName).OrderBy(r => r).JoinToString(", ");

				// Tiers become letters counted from 'A', so BaseTier 0 gives 'A' and BaseTier 2
				// gives 'C'.
				char tierCode = (char) ('A' + tech.BaseTier);

				string cost = $"{tech.Cost}";
				// When last.WasNot(tierCode) returns true, a single-comma row is written before
				// this tech's row.
				if (last.WasNot(tierCode))
				{
					all.AppendLine(",");
				}

				all.AppendLine(CsvLine(name, raceList, tierCode, cost, desc));
			}

			all.AppendLine();
			all.AppendLine();

			File.WriteAllText(PathOnDesktop(filename), all.ToString());
		}


		public static void AchievementsForStores(World world, string filename)
		{
			StringBuilder all = new StringBuilder();

			var achievements = world.Only<AchievementList>().Achievements;

			all.AppendLine(CsvLine("ID", "Name", "Description"));
			foreach (Achievement achievement in achievements)
			{
				string id = StoreIntegrations.StoreAchievementId(achievement, false);
				string name = (string) achievement.Label;
				string desc = TextualDescription((string) achievement.Description);

				all.AppendLine(CsvLine(id, name, desc));

				// Achievements split on stores get a second row with the tough-variant ID, a "
				// (Tough)" name suffix and a reworded ending.
				if (achievement.HasSplitToughAchievementOnStores)
				{
					id = StoreIntegrations.StoreAchievementId(achievement, true);
					name += " (Tough)";
					// RFinalDot matches whatever single character ends the text, so "Win a game."
					// becomes "Win a game (tough difficulty).".
					desc = RFinalDot.Replace(desc, " (tough difficulty).");

					all.AppendLine(CsvLine(id, name, desc));
				}
			}

			File.WriteAllText(PathOnDesktop(filename), all.ToString());
		}


		public static void PerkGeneral(string filename)
		{
			StringBuilder all = new StringBuilder();

			// Sorting on race ID concatenated with the name groups perks by race, then orders them
			// alphabetically within each race.
			var perks = StackedDataDriven<PerkKind>.AllList.OrderBy(p => p.Race.ID + p.LName).ToList();

			foreach (PerkKind perk in perks)
			{
				string name = perk.LName;
				string race = perk.Race.LName;

				string desc = perk.LEffectsDescription.Replace("\n", " ");
				desc = TextualDescription(desc);

				all.AppendLine(CsvLine(name, race, desc));
			}

			all.AppendLine();
			all.AppendLine();

			File.WriteAllText(PathOnDesktop(filename), all.ToString());
		}



		public static readonly Regex RSprite = new Regex(@"<sprite name=""([^""]+?)""\s*>");

		private static readonly Regex RFinalDot = new Regex(".$");

		private static string TextualDescription(string desc)
		{
			desc = G.Templating.ProcessString(desc);

			// Sprite tags become bracketed names: "res_energy" turns into "[ENERGY]", while other
			// names keep their case inside brackets.
			desc = RSprite.Replace(desc,
				match =>
				{
					string s = match.Groups[1].Value;
					if (s.StartsWith("res_"))
					{
						s = s.Replace("res_", "").ToUpperInvariant();
					}

					return $"[{s}]";
				});


			desc = desc.Replace("[arrow]", "->");

			desc = RichText.StripTags(desc);

			// Replace works on non-overlapping pairs, so the loop repeats until nothing changes:
			// "a\n\n\n\nb" becomes "a\n\nb", then "a\nb".
			bool changedSomething;
			do
			{
				string before = desc.Replace("\n\n", "\n");

				changedSomething = before != desc;
				desc = before;
			} while (changedSomething);

			return desc;
		}

		/// <summary>
		/// Every column is quoted, even numbers and chars, after ToString is called on it.
		/// </summary>
		private static string CsvLine(params object[] columns) => columns.Select(o => EscapeForCsv(o.ToString())).JoinToString(",");

		private static string EscapeForCsv(string s)
		{
			// Embedded quotes are doubled, so He said "hi" becomes "He said ""hi""".
			s = s.Replace("\"", "\"\"");
			return $"\"{s}\"";
		}

		public static void TechRaceReport(string filename)
		{
			StringBuilder all = new StringBuilder();

			foreach (Race r in StackedDataDriven<Race>.AllList)
			{
				all.AppendLine(r.LName.ToUpper());
				all.AppendLine("=".Repeat(40));

				var techs = StackedDataDriven<TechKind>.AllList.Where(t => t.Races.Contains(r)).ToList();

				int total = techs.Count;
				all.AppendLine($"Total techs: {total}");

				// Counts techs at BaseTier 0, 2, 4 and 6, joined as for example "5/7/3/2"; techs
				// at other tiers are not counted here.
				string tiers = Enumerable.Range(0, 4)
					.Select(i => i * 2)
					.Select(tl => techs.Count(t => t.BaseTier == tl))
					.Select(count => count.ToString()).JoinToString("/");


				all.AppendLine($"Levels: {tiers}");

				all.AppendLine();

				// Tech names are listed five per line.
				for (int i = 0; i < techs.Count; i += 5)
				{
					all.AppendLine(techs.Skip(i).Take(5).Select(t => t.LName).JoinToString(", "));
				}

				all.AppendLine();
				all.AppendLine();

			}


			all.AppendLine("OVERLAPS");
			all.AppendLine("=".Repeat(40));

			// Visits each unordered pair of races once with i < j, so three races give three
			// pairs.
			for (int i = 0; i < StackedDataDriven<Race>.AllList.Count - 1; i++)
			{
				for (int j = i + 1; j < StackedDataDriven<Race>.AllList.Count; j++)
				{
					Race race1 = StackedDataDriven<Race>.AllList[i];
					Race race2 = StackedDataDriven<Race>.AllList[j];

					var techs = StackedDataDriven<TechKind>.AllList.Where(t => t.Races.Contains(race1) && t.Races.Contains(race2)).ToList();

					// Pair headings use each race's ToString rather than LName.
					all.AppendLine($"{race1} + {race2}: {techs.Count}");
					all.AppendLine("\t " + techs.Select(t => t.LName).JoinToString(", "));
				}
			}

			File.WriteAllText(PathOnDesktop(filename), all.ToString());
		}


		private static string PathOnDesktop(string filename) => Path.Combine(PlatformDependent.DesktopPath, filename);


	}
}
