using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.GameData;
using Slipways.Loading;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.WinLose.Views;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.States;
using Slipways.Toplevel.Preps;
using Slipways.Toplevel.Preps.Views;

namespace Slipways.Main.Empires.WinLose;

public class WinningLosing : Element<Empire>
{
	private CommandIssuer _commands;

	/// <summary>
	/// Whether the game end is known (so no new game end messages should be started).
	/// 
	/// Once true, becomes false if the game end message was unexpectedly reverted.
	/// </summary>
	public bool IsScenarioComplete => FinalResult != null || _commands.HasQueued<EndScenario>();

	/// <summary>
	/// Whether the ending has been tripped.
	/// </summary>
	[Saved]
	public bool IsEndingTripped { get; private set; }

	/// <summary>
	/// Non-null only when the game is over due to winning / losing.
	/// </summary>
	[Saved]
	public ScenarioEnd FinalResult { get; private set; }

	protected override void OnInitialize()
	{
		_commands = World.Only<CommandIssuer>();
	}

	public void SetEndingTripped(bool tripped)
	{
		IsEndingTripped = tripped;
		TriggerChange();
	}

	public void EndScenario(IDictionary<object, object> dict)
	{
		// Also returns when an EndScenario is already queued but not yet run, so repeated calls in
		// the same batch issue at most one.
		if (IsScenarioComplete) return;

		ScenarioEnd end = ScenarioEnd.From(dict);
		// Issued after the current batch so the end is recorded only once the running commands
		// have finished.
		World.Only<CommandIssuer>().IssueAfterCurrentBatch(new EndScenario(World, end));
	}

	/// <summary>
	/// Returns whether the game was properly ended.
	/// </summary>
	internal bool CompleteGame(ScenarioEnd result)
	{
		// Returns false if a result is already recorded; the first result is kept and never
		// overwritten.
		if (FinalResult != null) return false;

		FinalResult = result;
		TriggerChange();
		return true;
	}

	internal void RevertCompletion()
	{
		FinalResult = null;
		TriggerChange();
	}

	public void AbandonRun()
	{
		// The autosave is deleted before leaving so the abandoned run cannot be resumed.
		World.Only<SavingLoading>().DeleteAutosave();
		World.Only<Odometer>().CommitToDisk();
		// Locks further actions while the outro transition plays.
		World.Add(new ActionLock(lockUI: true));

		GameConfig cfg = World.Only<Empire>().GameConfig;
		var breadcrumbs = cfg.Breadcrumbs.ToList();
		// Only standard mode carries the sector seed forward in the breadcrumbs for the setup
		// scene.
		if (cfg.GameMode == "standard")
		{
			breadcrumbs.Add($"seed:{cfg.Sector.Seed}");
		}

		HVSceneOutro.Spawn(Services.Get<ViewSystem>(), new HVSceneOutro.Settings
		{
			TransitionSound = false,
			AfterTransition = () => LoadingScene.Load(
				"PreparationScene",
				new PreparationScene.Config { Breadcrumbs = breadcrumbs })
		});
	}
}
