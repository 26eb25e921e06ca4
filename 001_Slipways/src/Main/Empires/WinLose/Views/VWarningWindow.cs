/*
 * Draws the warning dialog for UIMWarningWindow on the dialogs canvas layer: a 560-wide modal
 * dialog with the title, the centred message and an Okay button. Any action from the dialog
 * discards the target model.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using System.Collections.Generic;
using UnityEngine;
using Slipways.General.Canvases;
using Slipways.General.UI.DumbElements;
using Slipways.General.Localizations;
using Meve.Utilities;

namespace Slipways.Main.Empires.WinLose.Views;

[NoPrefab]
public class VWarningWindow : View<UIMWarningWindow>
{
	public override Transform DetermineHost()
	{
		return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
	}

	protected override void OnMount()
	{
		HVDialogWindow
			.Spawn(
				this,
				GenerateBlocks(),
				560,
				new HVDialogWindow.Settings
				{
					modal = new HVModalBlocker.Settings()
				})
			.ListenToActions(_ => Target.Discard(), this);
	}

	/// <summary>
	/// Same layout as the end window, but without the scoring blocks.
	/// </summary>
	private IEnumerable<IUIBlock> GenerateBlocks()
	{
		ScenarioResult result = Target.Warning;
		yield return Block.Window(result.LTitle);
		yield return Block.Space(7);
		yield return Block.Text(
			text: result.LMessage.Center(),
			marginsXY: new Vector2(30, 0)
		);

		yield return Block.Space(10);
		var buttons = BButtonPanel.Make()
			.Button("ok", 200, Localization.L("button.okay", "Okay"))
			.WrapForWindowBottom();
		foreach (var block in buttons)
		{
			yield return block;
		}
	}
}
