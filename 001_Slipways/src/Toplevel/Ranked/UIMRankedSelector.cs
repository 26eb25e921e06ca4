/*
 * Model behind the ranked week selector. It tracks which week is shown, fetches pages in the
 * background and caches them by week and numeric difficulty. RefreshPage clears the current page
 * and either reuses a cached page or starts a fetch. Fetches are delayed briefly and tagged with
 * an operation number, so only the latest one can update the page. A finished page moves the seed
 * selection to its seed, and CommitWeek copies the shown week's data into the game config before a
 * ranked run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Timing;
using Slipways.General.Timing.Async;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using Slipways.Main.Scripts;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views;
using Slipways.Toplevel.Preps.Views.Galaxies;
using Slipways.Toplevel.Ranked.API;
using Slipways.Toplevel.Ranked.Views;
using UnityEngine;

namespace Slipways.Toplevel.Ranked {
	[Transient]
	public class UIMRankedSelector : Model {
		private Dictionary<(int? WeekSelected, int Difficulty), RankedPage> _cache = new();
		private HVNetworkOpCover _networkOpView;

		public RankedPage Page { get; private set; }
		public int? SelectedWeek { get; private set; }
		public int? CurrentlyPlayedWeek { get; private set; }

		public static UIMRankedSelector From(IDictionary<object, object> dict) {
			return ScriptHelpers.FillFieldsFromPythonDict(new UIMRankedSelector(), dict, false);
		}

		protected override void OnCreate() {
			_networkOpView = HVNetworkOpCover.Spawn(Services.Get<ViewSystem>(), new HVNetworkOpCover.Settings());

			// A difficulty change alters the cache key, so the page is reloaded.
			World.Only<UIMDifficultySelect>().ListenTo<string>(UIMDifficultySelect.Events.DifficultyChanged,
				RefreshPage, this);
			RefreshPage();
		}

		protected override void OnDiscard() {
			_networkOpView?.Discard(false);
		}

		public bool CanGoToPrevious() {
			// Both weeks stay unknown until a page has loaded, so navigation is disabled until
			// then; going back stops at FeatureFlags.RankedMinWeek.
			if (SelectedWeek != null && CurrentlyPlayedWeek != null) {
				return SelectedWeek.Value > FeatureFlags.RankedMinWeek;
			}

			return false;
		}

		public bool CanGoToNext() {
			if (SelectedWeek != null && CurrentlyPlayedWeek != null) {
				// The currently played week is the newest week that can be browsed.
				return SelectedWeek.Value < CurrentlyPlayedWeek.Value;
			}

			return false;
		}

		public void GoToNext(bool force = false) {
			if (!CanGoToNext()) {
				return;
			}

			SelectedWeek = SelectedWeek + 1;
			RefreshPage();
		}

		public void GoToPrevious(bool force = false) {
			if (!CanGoToPrevious()) {
				return;
			}

			SelectedWeek = SelectedWeek - 1;
			RefreshPage();
		}

		public void ForceRefresh() {
			int difficulty = Services.Get<APIService>().DifficultyToNumber(World.Only<IGameGovernor>().GameConfig
				.Difficulty.ID);
			var key = (SelectedWeek, difficulty);
			// Dropping the entry makes RefreshPage fetch fresh data, for instance after the player
			// name has changed.
			_cache.Remove(key);
			RefreshPage();
		}

		public void RefreshPage() {
			// Clearing the page and notifying listeners first lets views show an empty state while
			// a fetch runs.
			Page = null;
			World.Only<UIMSeedSelection>().ResetSector();
			TriggerChange();
			int difficulty = Services.Get<APIService>().DifficultyToNumber(World.Only<IGameGovernor>().GameConfig
				.Difficulty.ID);
			var key = (SelectedWeek, difficulty);
			if (_cache.ContainsKey(key)) {
				SetPage(_cache[key]);
			} else {
				LoadAllInfo();
			}
		}

		private void LoadAllInfo() {
			_networkOpView.StartOperation((string) Localization.LS("menus.ranked.fetching"));

			int? selectedWeek = SelectedWeek;
			string difficulty = World.Only<IGameGovernor>().GameConfig.Difficulty.ID;

			// Each fetch takes a new number, and older fetches compare against _lastOperation and
			// give up.
			_lastOperation++;
			int operation = _lastOperation;
			CoroutineHost.Run(() => CoFetchAfterDelay(selectedWeek, difficulty, operation));
		}

		int _lastOperation = 0;

		private IEnumerable CoFetchAfterDelay(int? selectedWeek, string difficulty, int operation) {
			// The short wait lets rapid consecutive refreshes collapse into one request, because
			// only the latest operation number passes the check below.
			yield return new WaitForSeconds(0.05f);
			if (operation != _lastOperation) {
				yield break;
			}

			APIService api = Services.Get<APIService>();
			RankedPage page = null;
			NetworkException errorEncountered = null;

			// Any non-network exception is logged and reported as the default network error, so
			// the view always gets a message to show.
			World.Add<AsynchronousTasks>(new AsynchronousTasks()).AsyncTask(async () => {
					try {
						page = await RankedPage.FetchAllInformation(api, selectedWeek, difficulty);
					} catch (NetworkException ex) {
						errorEncountered = ex;
					} catch (Exception ex) {
						errorEncountered = NetworkException.Default();
						Debug.LogWarning(ex);
					}
				})
				.InMainThread(() => {
					// The result is dropped if the model has been discarded, if a page transition
					// is in progress, or if a newer fetch has started.
					if (WasDiscarded) {
						return;
					}

					if (World.Only<PagedUI>().IsTransitioning) {
						return;
					}

					if (operation != _lastOperation) {
						return;
					}

					if (errorEncountered == null) {
						_networkOpView.CompleteOperation();
						SetPage(page);
					} else {
						_networkOpView.ShowError(errorEncountered.GetLocalizedMessage());
					}
				})
				.Execute();
		}

		private void SetPage(RankedPage page) {
			if (page == null) {
				return;
			}

			// Pages are cached even when they no longer match the selected week, so navigating to
			// that week later needs no fetch.
			_cache[(page.SeedInfo.week, page.SeedInfo.difficulty)] = page;
			// With no week selected, the first page to arrive, the active week, sets SelectedWeek.
			if (SelectedWeek is { } selected && selected != page.SeedInfo.week) {
				return;
			}

			Page = page;
			SelectedWeek = page.SeedInfo.week;
			CurrentlyPlayedWeek = page.SeedInfo.current;
			World.Only<UIMSeedSelection>().MoveToSeed(page.SeedInfo.seed);
			TriggerChange();
		}

		public void CommitWeek() {
			if (Page == null) {
				throw new InvalidOperationException("Ranked run can only start for a known week.");
			}

			World.Only<IGameGovernor>().GameConfig.RankedInfo = new RankedInfo {
				Week = Page.SeedInfo.week,
				PerkSpec = Page.SeedInfo.perks,
				SpecialInstructions = ParseSpecial(Page.SeedInfo.special)
			};
		}

		private static Dictionary<string, string> ParseSpecial(string special) {
			var dict = new Dictionary<string, string>();
			// A line holding a colon is split at its first colon only, so "limit: 3:4" stores key
			// "limit" with value "3:4". Later duplicate keys overwrite earlier ones, and lines
			// without a colon are ignored.
			foreach (string line in special.Split('\n').Select(l => l.Trim()).ToArray()) {
				if (line.Contains(":")) {
					string[] keyValue = line.Split(new char[] { ':' }, 2);
					dict[keyValue[0].Trim()] = keyValue[1].Trim();
				}
			}

			return dict;
		}
	}
}
