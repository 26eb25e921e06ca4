/*
 * Builds the settings for the fullscreen stats window, whose set of tabs depends on the game mode.
 * Each tab pairs a block generator, which lays out its UI blocks, with a finalize function and a
 * react function that receives actions such as RefilterRuns or AchievementFilter. On the run tabs,
 * a RefilterRuns action makes the react function build a new data source from the active filters.
 * That source goes to the runList view, found by ID, which discards the old one.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Meve.Async;
using Meve.Worlds;
using Meve.Worlds.Events;
using Slipways.Main.Achievements;
using Slipways.Main.Achievements.Views;
using Slipways.Main.Empires;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.RunResults.RunViewing.Filtering;
using Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing;
using Slipways.Main.RunResults.RunViewing.Filtering.Impls;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.RunResults
{
	public static class StatsAchievementsWindow
	{
		public static HVFullscreenTabbedWindow.Settings WindowSpec(World world, string gameMode, bool ingame)
		{
			return new HVFullscreenTabbedWindow.Settings
			{
				Header = "ui.stats.window.header".LS(),
				Tabs = GetTabs(world, gameMode, ingame).ToList(),
				InitialTab = ingame ? "achievements" : null,
			};
		}

		private static IEnumerable<HVFullscreenTabbedWindow.Tab> GetTabs(World world, string gameMode, bool ingame)
		{
			// Every mode starts with the recent-runs tab. For example, "standard" yields six tabs:
			// recent, overall, council, perk, odometer and achievements.
			yield return RecentRunsTab(gameMode);

			if (gameMode == "standard")
			{
				yield return BestOverallTab(gameMode);
				yield return BestByCouncilTab(gameMode);
				yield return BestByPerkTab(gameMode);
			}
			else if (gameMode == "campaign")
			{
				yield return BestByMissionTab();
			}
			else if (gameMode == "ranked")
			{
				yield return BestByWeekTab();
			}

			// Modded modes, whose names start with "mods/", get no odometer or achievements tab.
			if (!gameMode.StartsWith("mods/"))
			{
				yield return OdometerTab(world, gameMode);
				yield return AchievementsTab();
			}
		}

		private static HVFullscreenTabbedWindow.Tab BestByCouncilTab(string gameMode)
		{
			return BestTab(gameMode, new BestRunsByCouncil(), "ui.bests.by_council.header".LS());
		}

		private static HVFullscreenTabbedWindow.Tab BestByPerkTab(string gameMode)
		{
			return BestTab(gameMode, new BestRunsByPerk(), "ui.bests.by_perk.header".LS());
		}

		private static HVFullscreenTabbedWindow.Tab BestOverallTab(string gameMode)
		{
			// Overall bests are capped at 20 runs; the council and perk selectors take no count.
			return BestTab(gameMode, new BestRunsOverall(maxCount: 20), "ui.bests.overall.header".LS());
		}

		private static HVFullscreenTabbedWindow.Tab BestByMissionTab()
		{
			// Campaign and ranked tabs replace the default filter keys with a single difficulty
			// option.
			return BestTab(mode: "campaign", selector: new BestRunsByMission(), label: "ui.bests.by_mission.header".LS(), filters: new[] { "difficulty" });
		}

		private static HVFullscreenTabbedWindow.Tab BestByWeekTab()
		{
			return BestTab(mode: "ranked", selector: new BestRunsByWeek(), label: "ui.bests.by_week.header".LS(), filters: new[] { "difficulty_ranked" });
		}

		private static HVFullscreenTabbedWindow.Tab AchievementsTab()
		{
			return new HVFullscreenTabbedWindow.Tab
			{
				ID = "achievements",
				Label = "achievements.header".LS(),
				BlockGenerator = AchievementList,
				FinalizeFn = AchievementFinalizeFn,
				ReactFn = CreateAchievementRefilterFn(),
			};
		}

		private static HVFullscreenTabbedWindow.Tab BestTab(string mode, IRunSelector selector, LocalizedString label, IEnumerable<string> filters = null)
		{
			// With no filter keys given, the selector shows difficulty, include_known and
			// include_quirks.
			var shownFilterKeys = filters != null ? new HashSet<string>(filters) : new HashSet<string> { "difficulty", "include_known", "include_quirks" };

			var filter = new BlkHVFilteringSelections.Settings
			{
				shownOptions = shownFilterKeys,
			};

			// Best-run tabs always keep only wins, on top of whatever filters the user picks.
			var staticFilters = new List<IRunFilter>
			{
				new RunFilterOnlyWins(),
			};

			return new HVFullscreenTabbedWindow.Tab
			{
				Label = label,
				BlockGenerator = () => FilterableRunList(selector, filter),
				FinalizeFn = FilterableFinalizeFn,
				ReactFn = CreateFilterableReactFn(mode, selector, staticFilters),
			};
		}

		private static HVFullscreenTabbedWindow.Tab RecentRunsTab(string gameMode)
		{
			var filter = new BlkHVFilteringSelections.Settings();
			var selector = new RecentRunsSelector();

			return new HVFullscreenTabbedWindow.Tab
			{
				Label = "ui.stats.tab_recent".LS(),
				BlockGenerator = () => FilterableRunList(selector, filter),
				FinalizeFn = FilterableFinalizeFn,
				ReactFn = CreateFilterableRecentRunsFn(gameMode),
			};
		}

		private static IEnumerable<IUIBlock> FilterableRunList(IRunSelector selector, BlkHVFilteringSelections.Settings filterSettings)
		{
			yield return new BFilteringSelections(filterSettings);
			yield return new BScroller(-1f, "reference", "tabScroller");
			// The run list starts with no source and gets one only when a RefilterRuns action
			// reaches the react function.
			yield return new BRunList(null);
			yield return Block.End();
		}

		[UsedImplicitly]
		private static IEnumerable<IUIBlock> AchievementList()
		{
			yield return new BFilteringAchievements(new BlkHVFilteringAchievements.Settings());
			yield return Block.Space(20f);
			yield return new BScroller(-1f, "reference", "tabScroller");
			yield return new BAchievementList();
			yield return Block.End();
		}

		private static void FilterableFinalizeFn(HVFullscreenTabbedWindow tab, HVBlockList list)
		{
			// If no filterSelector block is found, the call is skipped.
			list.FindBlock<BlkHVFilteringSelections>("filterSelector", true)?.UpdateFiltering();
		}

		private static System.Action<HVFullscreenTabbedWindow, HVBlockList, object> CreateFilterableReactFn(string gameMode, IRunSelector selector, List<IRunFilter> alwaysOnFilters = null)
		{
			alwaysOnFilters = alwaysOnFilters ?? new List<IRunFilter>();
			return (window, list, action) =>
			{
				if (action is RefilterRuns refilterRuns)
				{
					// Always-on filters come first, followed by the user's active ones. Each
					// refilter builds a fresh data source, and ReadFrom discards the previous one.
					var filters = alwaysOnFilters.Concat(refilterRuns.activeFilters).ToArray();
					var ds = new SelectedRunsDataSource(gameMode, selector, filters);
					list.FindBlock<BlkHVRunList>("runList", false).ReadFrom(ds);
				}
			};
		}

		private static System.Action<HVFullscreenTabbedWindow, HVBlockList, object> CreateFilterableRecentRunsFn(string gameMode, IList<IRunFilter> alwaysOnFilters = null)
		{
			alwaysOnFilters = alwaysOnFilters ?? new List<IRunFilter>();
			return (window, list, action) =>
			{
				if (action is RefilterRuns refilterRuns)
				{
					var filters = alwaysOnFilters.Concat(refilterRuns.activeFilters).ToArray();
					// Recent runs take no selector, so the lazy source gets only the mode and the
					// filters.
					var ds = new LazyRunsDataSource(gameMode, filters);
					list.FindBlock<BlkHVRunList>("runList", false).ReadFrom(ds);
				}
			};
		}

		private static void AchievementFinalizeFn(HVFullscreenTabbedWindow tab, HVBlockList list)
		{
			list.FindBlock<BlkHVFilteringAchievements>("achievementFilter", false).UpdateFiltering(); 
			// Any is used, so without an AchievementList the reupload is simply skipped.
			list.World.Any<AchievementList>()?.ReuploadAchievements();
		}

		private static System.Action<HVFullscreenTabbedWindow, HVBlockList, object> CreateAchievementRefilterFn()
		{
			return (window, list, action) =>
			{
				if (action is AchievementFilter filter)
				{
					list.FindBlock<BlkHVAchievementList>("achievementList", false).ShowFilteredWith(filter);
				}
			};
		}

		private static HVFullscreenTabbedWindow.Tab OdometerTab(World world, string gameMode)
		{
			// Captured by the react lambda, this remembers the level last shown so the tab is
			// rebuilt only when the chosen difficulty changes.
			DifficultyLevel lastDisplayedLevel = null;

			return new HVFullscreenTabbedWindow.Tab
			{
				Label = "ui.odo.tab_header".LS(),
				BlockGenerator = () => OdometerTabContents(world, gameMode),
				ReactFn = (window, list, action) =>
				{
					if (action is RefilterRuns refilterRuns)
					{
						// Requires a RunFilterByDifficulty among the active filters, which the
						// difficulty-only selector of this tab supplies.
						var difficultyLevel = refilterRuns.activeFilters.OfType<RunFilterByDifficulty>().First().DifficultyLevel;

						// The first action always reloads: lastDisplayedLevel starts null, and a
						// null ordinal compares unequal to any level's ordinal.
						if (lastDisplayedLevel?.Ordinal != difficultyLevel.Ordinal)
						{
							lastDisplayedLevel = difficultyLevel;
							window.ReloadTab(() => OdometerTabContents(world, gameMode, difficultyLevel));
						}
					}
				},
				FinalizeFn = FilterableFinalizeFn
			};
		}

		/// <summary>
		/// Maps each mode to the odometer contexts it shows, with standard split into blind and
		/// known. Modes starting with "mods/" never reach this lookup, since GetTabs adds no
		/// odometer tab for them.
		/// </summary>
		private static readonly Dictionary<string, string[]> OdoContextsByMode = new Dictionary<string, string[]>
		{
			["standard"] = new[] { "standard_blind", "standard_known" },
			["ranked"] = new[] { "ranked" },
			["campaign"] = new[] { "campaign" },
			["sandbox"] = new[] { "sandbox" },
		};

		private static IEnumerable<IUIBlock> OdometerTabContents(World world, string gameMode, DifficultyLevel difficulty = null)
		{
			// Without an explicit level, the difficulty from the current game config is used.
			difficulty = difficulty ?? world.Only<IGameGovernor>().GameConfig.Difficulty;
			// The difficulty ID is appended to each context; for standard with ID d this gives
			// standard_blind+d and standard_known+d.
			var contexts = OdoContextsByMode[gameMode].Select(ctx => ctx + "+" + difficulty.ID).ToArray();
			var odo = world.Only<Odometer>();

			// Sandbox gets no difficulty selector, so its odometer stays on the config difficulty.
			if (gameMode != "sandbox")
			{
				yield return new BFilteringSelections(new BlkHVFilteringSelections.Settings
				{
					shownOptions = new HashSet<string>
					{
						"difficulty",
					},
				});
			}

			yield return Block.Space(20f);
			yield return new BScroller(-1f, "centered", true, "reference", "tabScroller");
			yield return new BGenericContainer("width", 600f, "lockWidth", true, "spacing", 0, "padding", Vector4.zero);

			foreach (var info in OdoDisplay.OdoInformation(odo, contexts))
			{
				yield return info;
			}

			yield return Block.End();
			yield return Block.End();
		}
	}
}
