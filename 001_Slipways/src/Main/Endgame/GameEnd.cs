/*
 * Handles the transition into the end screen and out of the scenario. GameEndFuse holds the game
 * in a waiting state with saving and actions blocked, and checks every realtime tick until no
 * IBlocksEndgame reports blocking. It then adds a GameEnd carrying WinningLosing's final result
 * and discards itself. GameEnd fires the EndScreenReached trigger and logs the shown scores when
 * it is created. It then installs the overview camera, dismisses UI and tooltips, and spawns its
 * view, waiting for GameLoaded when restoring. Exit saves, fires ScenarioComplete, deletes the
 * autosave and fades out to the preparation scene. HVCanvasMask adds a RectMask2D to one canvas
 * layer for as long as it lives.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Persistence;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.Loading;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Gamelogs;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Things.Maps;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps;
using Slipways.Toplevel.Preps.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Meve.Worlds.Views;
using Slipways.Main.Things.GameCameras;
using Slipways.General.Canvases;
using Slipways.General.Features;
using UnityEngine.UI;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence;
using Slipways.General.Maths;
using Slipways.General.GameData;

namespace Slipways.Main.Endgame {
	[Transient]
	public class GameEndFuse : Model, IStateSource, IRealtimeDependent {

		public GameStateOverrides DesiredGameState() {
			return GameStateOverrides.Make(GameStatePriority.GameEndWait)
				.BlockSaving()
				.DisableAllActions();
		}

		public void RealtimePassed(float dt) {
			// If no IBlocksEndgame instances exist, the check passes and the wait finishes on the
			// first tick.
			bool anyBlocking = World.All<IBlocksEndgame>().Any(ibe => ibe.IsBlockingEndgameNow);

			if (anyBlocking) return;

			FinishWait();
		}

		private void FinishWait() {
			// The result is read only once the wait has finished, so it reflects the state at that
			// moment.
			ScenarioEnd endParameters = World.Only<WinningLosing>().FinalResult;
			World.Add(new GameEnd(endParameters));
			Discard();
		}
	}

	/// <summary>
	/// A game state (GameStateOverrides) with settings for ending the game, which
	/// overrides basically everything and sets up the map and camera for the victory
	/// screen.
	/// </summary>
	public class GameEnd : Model, IStateSource {
		public static class Events {
			public static readonly Event<DisplayedScore> ScoreDisplayChanged = new(nameof(ScoreDisplayChanged));
		}

		[Saved] public ScenarioEnd Result { get; private set; }

		private GameEnd() { }
		public GameEnd(ScenarioEnd result) {
			Result = result;
		}

		public struct DisplayedScore {
			public int score;
			public float stars;
		}

		protected override void OnCreate() {
			World.Only<Triggering>().Activate(
				Empires.Triggers.Trigger.EndScreenReached, BuildEndgameTriggerData()
			);

			LogEndgameEvents();
		}

		/// <summary>
		/// Sets up the end screen camera and dismisses any open UI and tooltips.
		/// </summary>
		protected override void OnInitialize() {
			ShowEndScreen();
			Trigger(GameState.Events.UIDismissed, this);
			Trigger(GameState.Events.TooltipsDismissed, this);
		}

		/// <summary>
		/// Spawns the end screen view; when restoring, waits until the game has loaded.
		/// </summary>
		protected override void OnFullyInitialized() {
			// On restore, view creation is deferred to a GameLoaded response, registered with this
			// model at order value 9999.
			if (World.IsRestoring) {
				World.Only<Triggering>().RespondTo(
					Empires.Triggers.Trigger.GameLoaded,
					_ => CreateView(),
					this, 9999
				);
			} else {
				CreateView();
			}
		}

		private void CreateView() => Services.Get<ViewSystem>().SpawnView<VGameEnd>(this);

		private void ShowEndScreen() {
			AddElement(new EmpireOverviewCameraController());
		}

		/// <summary>
		/// Log precisely what we showed the player in the loss or win screen.
		/// </summary>
		private void LogEndgameEvents() {
			GameLog log = World.Any<GameLog>();
			if (log == null) {
				Debug.Log("No GameLog instance, skipping score logging.");
				return;
			}

			Scoring scoring = World.Only<Scoring>();
			List<Dictionary<string, object>> reasons = new();

			// Each rule is evaluated at factor 1f. Rules that return null are neither logged nor
			// counted in the flattened summary.
			foreach (ScriptedScorer scorer in scoring.ScoringRules) {
				Score score = scorer.GetScore(1f);
				if (score != null) {
					Dictionary<string, object> log1 = new() {
						["label"] = score.Title,
						["info"] = score.ShortString,
						["value"] = score.ValueText,
					};
					log.Log("LogScoring", log1);
					reasons.Add(log1);
				}
			}

			// Flatten the score data into something more amenable to persistence.
			int ix = 0;
			// Suffixes each key with its reason's index; two reasons yield label0, info0, value0,
			// label1, info1, value1.
			Dictionary<string, object> flattened = new();
			foreach (Dictionary<string, object> loggable in reasons) {
				foreach (KeyValuePair<string, object> pair in loggable) {
					flattened[pair.Key + ix.ToString()] = pair.Value;
				}
				ix++;
			}

			// Only wins log the flattened summary and the total score. Defeats log just the icon
			// and comment.
			if (!Result.Defeat) {
				log.Log("LogScoreSummary", flattened);
				log.Log("LogWin", new Dictionary<string, object>() { ["score"] = scoring.GetScore() });
			} else {
				log.Log("LogDefeat", new Dictionary<string, object>() {
					["icon"] = Result.DefeatIcon,
					["reason"] = Result.Comment
				});
			}
		}


		/// <summary>
		/// In preview mode this only runs PreviewExit: no final save, no ScenarioComplete trigger,
		/// no autosave deletion.
		/// </summary>
		internal async void Exit() {
			bool preview = World.Only<IGameGovernor>().GameConfig.PreviewMode;
			if (preview) {
				PreviewExit();
				return;
			}

			var cfg = World.Only<Empire>().GameConfig;
			// Save and close the game; the player sent an explicit ending action
			if (cfg.FinalSaveName is string finalSaveName) {
				string folder = cfg.SaveFolder;
				string name = finalSaveName;
				string combined = folder + "/" + name;
				string resolvedPath = SavingLoading.PathForSaveName(combined);

				World.Only<SavingLoading>().PruneForFinalSave();
				await World.Only<SavingLoading>().SaveToLocation(resolvedPath, true, false);
				Debug.Log("Saved a final save file to '" + resolvedPath + "'.");
			}

			// Fires after the awaited save has completed, using freshly built trigger data.
			World.Only<Triggering>().Activate(
				Empires.Triggers.Trigger.ScenarioComplete,
				BuildEndgameTriggerData()
			);
			World.Only<SavingLoading>().DeleteAutosave();

			Odometer odo = World.Only<Odometer>();
			// Flush any unfinished accumulations
			odo.CommitToDisk();


			// Add the real breadcrumbs, plus the bonus ones if the player won
			List<string> breadcrumbs = cfg.Breadcrumbs.ToList();
			if (!Result.Defeat) {
				breadcrumbs.AddRange(cfg.WinOnlyBreadcrumbs ?? new List<string>());
			}

			// The PreparationScene load is deferred until the outro transition has completed.
			HVSceneOutro.Spawn(Services.Get<ViewSystem>(), new HVSceneOutro.Settings() {
				AfterTransition = () => LoadingScene.Load("PreparationScene", new PreparationScene.Config() {
					Breadcrumbs = breadcrumbs
				})
			});
		}

		/// <summary>
		/// Passes the config's breadcrumbs straight through, with no win-only additions.
		/// </summary>
		internal void PreviewExit() {
			Debug.Log("Exiting save preview.");
			GameConfig config = World.Only<IGameGovernor>().GameConfig;
			HVSceneOutro.Spawn(Services.Get<ViewSystem>(), new HVSceneOutro.Settings() {
				AfterTransition = () => LoadingScene.Load("PreparationScene", new PreparationScene.Config() {
					Breadcrumbs = config.Breadcrumbs
				})
			});
		}

		internal void UndoLastMove() {
			// The end screen is discarded only if the manual undo succeeds; on failure it stays
			// up.
			if (World.Only<CommandIssuer>().AttemptUndo(UndoType.Manual)) {
				Discard();
			}
		}

		/// <summary>
		/// Collects the result, outcome, defeat flag, difficulty, score and star totals, and
		/// council races for trigger templates. A RunRecord is added only when GameLog is not in
		/// mock mode. Unlike LogEndgameEvents, this requires exactly one GameLog to exist.
		/// </summary>
		private Dictionary<string, object> BuildEndgameTriggerData() {
			(int score, int stars) = World.Only<Scoring>().GetTotals(1f);
			DifficultyLevel difficulty = World.Only<Empire>().GameConfig.Difficulty;
			List<Race> races = World.Only<Council>().Members
				.Select(m => m.Race).ToList();

			Dictionary<string, object> templateData = new() {
				["result"] = Result,
				["outcome"] = Result.Outcome,
				["defeat"] = Result.Defeat,
				["difficulty"] = difficulty,
				["score"] = score,
				["stars"] = stars,
				["races"] = races,
			};

			if (!World.Only<GameLog>().MockMode) {
				var record = RunRecord.FromFinishedGame(World, Result);
				templateData["record"] = record;
			}

			return templateData;
		}


		/// <summary>
		/// Blocks saving, disables hotkeys, HUD and map-object interaction, and applies TuckAll.
		/// Emergency reverts are allowed only when the feature flag is on, which lets UndoLastMove
		/// work from this screen.
		/// </summary>
		public GameStateOverrides DesiredGameState() {
			var casting = GameStateOverrides.Make(GameStatePriority.GameEnd)
				.BlockSaving()
				.Disable(InteractionLayer.Hotkeys)
				.Disable(InteractionLayer.HUD)
				.Disable(InteractionLayer.MapObjects)
				.TuckAll();

			if (FeatureFlags.AllowEmergencyUndo) {
				casting.AllowEmergencyReverts();
			}

			return casting;
		}
	}

	// This view just creates a canvas mask and has no other use
	[NoPrefab]
	public class HVCanvasMask : HeadlessView {
		public static HVCanvasMask Spawn(ViewSystem views, Settings settings) {
			var bonus = views.SpawnHeadless<HVCanvasMask>();
			bonus.Setup(settings);
			return bonus;
		}

		public class Settings {
			public CanvasLayer layer;
			public Vector4 padding;
		}

		private Settings _settings;
		private RectMask2D _mask;

		private void Setup(Settings settings) {
			_settings = settings;

			GameObject parent = Services.Get<CanvasService>().Layer(_settings.layer).gameObject;
			_mask = parent.AddComponent<RectMask2D>();
			Vector4 padding = _settings.padding;
			// Settings.padding is stored in reverse component order (w, z, y, x) before being
			// assigned to the mask.
			_mask.padding = new Vector4(padding.w, padding.z, padding.y, padding.x);
		}

		/// <summary>
		/// Destroys only the mask component added to the shared layer object; the layer itself
		/// stays.
		/// </summary>
		protected override Meve.Async.Pollable OnDiscard() {
			Destroy(_mask);
			return null;
		}
	}
}
