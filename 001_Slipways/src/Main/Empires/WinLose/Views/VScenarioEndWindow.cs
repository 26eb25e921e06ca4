/*
 * Draws the end-of-scenario dialog for UIMScenarioEndWindow on the dialogs canvas layer. On mount
 * it spawns a 560-wide modal dialog from a lazily generated block list: the title, the centred
 * message, score blocks from ScoringViews, and a single Okay button. Choosing that button deletes
 * the autosave and launches the preparation scene.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using System.Collections.Generic;
using UnityEngine;
using Slipways.General.Canvases;
using Slipways.General.UI.DumbElements;
using Slipways.General.Localizations;
using Meve.Utilities;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Persistence;

namespace Slipways.Main.Empires.WinLose.Views;

[NoPrefab]
public class VScenarioEndWindow : View<UIMScenarioEndWindow>
{
	public override Transform DetermineHost()
	{
		return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
	}

	protected override void OnMount()
	{
		// The modal is set to react to all dismissal event types; only the "ok" action leads out
		// of the game.
		HVDialogWindow.Spawn(
			this,
			GenerateBlocks(),
			560,
			new HVDialogWindow.Settings
			{
				modal = new HVModalBlocker.Settings
				{
					dismissalEvents = HVModalBlocker.EventTypes.All
				}
			})
			.ListenToActions(WhenActionTaken, this);
	}

	/// <summary>
	/// Generated lazily, so Target and Scoring are read when the dialog walks the blocks, not when
	/// this method is called.
	/// </summary>
	private IEnumerable<IUIBlock> GenerateBlocks()
	{
		ScenarioResult result = Target.ScenarioResult;
		yield return Block.Window(result.LTitle);
		yield return Block.Space(7);
		yield return Block.Text(
			text: result.LMessage.Center(),
			marginsXY: new Vector2(30, 0)
		);

		Scoring scoring = World.Only<Scoring>();

		yield return Block.Space(10);
		foreach (var block in Slipways.Main.Empires.Scores.ScoringViews.GenerateScoreBlocks(scoring, true))
		{
			yield return block;
		}

		yield return Block.Space(10);
		var buttons = BButtonPanel.Make()
			.Button("ok", 200, Localization.L("button.okay", "Okay"))
			.WrapForWindowBottom();
		foreach (var block in buttons)
		{
			yield return block;
		}
	}
	private void WhenActionTaken(object action)
	{
		// Any action other than the "ok" string is ignored.
		if (action is string str && str == "ok")
		{
			// The autosave is deleted before the scene changes.
			World.Only<SavingLoading>().DeleteAutosave();
			SceneRoot.Launch("PreparationScene");
		}
	}
}
