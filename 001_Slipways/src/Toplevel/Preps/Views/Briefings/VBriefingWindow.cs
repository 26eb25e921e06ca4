/*
 * Shows the briefing as a modal dialog: a header window, a computer-hologram slot on the left, a
 * scroller of briefing blocks on the right and an OK button. OnMount spawns the dialog, places an
 * HVComputerHologram in the "computer" container, schedules a scroll to the top and starts typing
 * the main text. Any dialog action, or dismissing the dimmed modal, discards the target model.
 * Item colours and text speed come from the briefingConfig component.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Empires.Races.NewViews;
using UnityEngine;

namespace Slipways.Toplevel.Preps.Views.Briefings;

using SetWindowSettings = HVDialogWindow.Settings;

[UsesPrefab("UI/HVBriefingWindow")]
public class VBriefingWindow: View<UIMBriefingWindow>
{
	public HVBriefingScreen briefingConfig;
	private HVDialogWindow _dialog;
	
	public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
	protected override void OnMount()
	{
		_dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 900f, new SetWindowSettings
		{
			modal = new HVModalBlocker.Settings
			{
				dimming = 0.85f,
				whenDismissed = Dismiss
			}
		});
		_dialog.ListenToActions((_) => Dismiss(), this);

		var computerSlot = _dialog.BlockList.FindBlock<BlkGenericContainer>("computer");

		HVComputerHologram.Spawn(ViewSystem, new HVComputerHologram.Settings()
		{
			Parent = computerSlot.target,
			Positioning = new UIPositioning
			{
				Anchor = Vector2.one * 0.5f,
				Pivot = Vector2.one * 0.5f,
				Offset = new Vector2(8f, 0)
			},
			Size = 0.8f,
			SpriteVariant = "columnless"
		});
		
		var scroller = _dialog.BlockList.FindBlock<BlkScroller>("scroller");
		// Deferred by about one frame and skipped if the view has already been destroyed or
		// discarded.
		Delayed.After(0.016f, () =>
		{
			if (WasDestroyed || WasDiscarded) return;
			scroller.ScrollToTop(animate: true);
		});

		var mainText = _dialog.BlockList.FindBlock<BlkText>("main_text").contents;
		// Passes null in place of the 0.08 value when the world is restoring or the window opened
		// during a game load.
		StartCoroutine(TextAnimation.TypeTextIn(mainText, briefingConfig.textSpeed, 130, 
			World.IsRestoring || Target.DuringGameLoad ? (float?)null : 0.08f));
	}

	private IEnumerable<IUIBlock> GenerateBlocks()
	{
		yield return new BWindow((string)Localization.LS("mission.briefing.header"),
			"variant", BWindow.Big
		);
		yield return new BHorizontal(
			"padding", new Vector4(0f, -16f, 0f, 0f),
			"spacing", 20
		);
			// The indentation mirrors nesting: each Block.End closes the most recent open
			// container, so the scroller sits inside the 656-wide container, which sits inside the
			// horizontal row.
			yield return new BGenericContainer( "width", 240f,
				"reference", "computer");
			yield return Block.End();
			yield return new BGenericContainer("width", 656f);
				yield return new BScroller(470f, "padding", new Vector4(0f, 18f, 0f, 0f));
				foreach (var block in BriefingBlocks.Generate(Target.Contents, briefingConfig.itemTypes, true))
				{
					yield return block;
				}
				yield return Block.End();
			yield return Block.End();
		yield return Block.End();
		foreach (var block in new BButtonPanel()
			.Button("ok", 160, (string)Localization.LS("button.okay"))
			.ButtonHeight(0.8f)
			.WrapForWindowBottom())
		{
			yield return block;
		}
	}
	
	private bool Dismiss(HVModalBlocker.EventTypes _ = HVModalBlocker.EventTypes.None)
	{
		// Discarding the model is how both the OK action and the modal dismissal close the window.
		Target.Discard(); 
		return false;
	}
}
