/*
 * Transient model for the end-of-scenario window; its attribute auto-spawns a VScenarioEndWindow,
 * which reads ScenarioResult. While the model exists it asks for a paused game state with map and
 * HUD interaction disabled and everything tucked.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Slipways.General.UI.BlockLists;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using UnityEngine;
using Slipways.Main.Empires.Scores;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.General.UI;
using Slipways.General.UI.DumbElements;
using Meve.Worlds.Persistence.Attributes;

namespace Slipways.Main.Empires.WinLose.Views;

[Transient]
[SpawnsView(typeof(VScenarioEndWindow), autoSpawn: true)]
public class UIMScenarioEndWindow : Model, IStateSource
{
	public ScenarioResult ScenarioResult { get; }

	public UIMScenarioEndWindow(ScenarioResult scenarioResult)
	{
		ScenarioResult = scenarioResult;
	}

	/// <summary>
	/// TuckAll is the one difference from the warning window's state request.
	/// </summary>
	public GameStateOverrides DesiredGameState()
	{
		return GameStateOverrides.Make(GameStatePriority.Paused)
			.Disable(InteractionLayer.MapObjects)
			.Disable(InteractionLayer.HUD)
			.TuckAll();
	}
}
