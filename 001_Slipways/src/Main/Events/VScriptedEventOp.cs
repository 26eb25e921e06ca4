/*
 * Shows a ScriptedEventOp as a popup on the dialogs canvas layer and routes the popup's actions
 * back to it. When mounted, and whenever the op raises ContentsChanged, RegenerateContent
 * dismisses the old popup and builds a new one from the event's title, text and available choices.
 * The popup sits above the event's node view, or is centered when there is none. Gamepad
 * navigation is rebuilt after every new popup. Clicks and the gamepad cancel button both go
 * through ApplyAction, where a null action means leave.
 */
using System;
using System.Collections.Generic;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.InputMethods;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;

namespace Slipways.Main.Events
{
	[NoPrefab]
	public class VScriptedEventOp : View<ScriptedEventOp>
	{
		private UIMPopup _popup;

		public override Transform DetermineHost()
		{
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		protected override void OnMount()
		{
			RegenerateContent();
			Target.ListenTo(ScriptedEventOp.Events.ContentsChanged, RegenerateContent, this);
		}

		protected override Pollable OnDiscard()
		{
			_popup?.Discard();
			return null;
		}
		
		/// <summary>
		/// True only while the popup is being rebuilt; ApplyAction ignores any action that arrives
		/// then.
		/// </summary>
		private bool _regenerating;
		private PadNavGroup _png;

		private void RegenerateContent()
		{
			_regenerating = true;
			var nodeView = Target.Node?.NodeView;
			_popup?.Dismiss();
			// The popup is dismissible only when the event has a leave choice, which matches
			// ApplyAction throwing on a null action when there is none.
			_popup = World.Add(new UIMPopup(GenerateBlocks(),
				new UIMPopup.Settings
				{
					width = 640,
					dismissible = Target.Event.HasLeaveChoice,
					center = nodeView == null,
					// we also don't want the player to be able to point at tooltips in the small window,
					// in general, because they're too likely to be misplaced.
					suppressTooltips = true,
					// interact with the events BEFORE the game shows the next events.
					gameState = GameStateOverrides.Make(10).Disable(
						InteractionLayer.Hotkeys, InteractionLayer.MapObjects, InteractionLayer.HUD
					),
					slideIntoView = nodeView != null && GameState.Current.InputMethod == InputMethod.Gamepad,
				}));
			if (nodeView != null)
				_popup.StickTo(nodeView, Vector3.up * (nodeView.ObjectRadius * 1.5f));
			_popup.OnAction(ApplyAction);
			_regenerating = false;
			// This must follow the popup's creation because the gamepad group scans the new
			// popup's block list.
			RefreshGamepad();
		}

		private List<IUIBlock> GenerateBlocks()
		{
			var list = new List<IUIBlock>();

			list.Add(new BPopupExternalHeader((string)Target.Event.LTitle));
			list.Add(new BSpace(-7));
			
			list.Add(new BWindow(null,
				"variant", BWindow.Small,
				"padding", new Vector4(12, 12, 6, 12)));
			
			list.Add(Block.Space(2));

			list.Add(new BEventDescription("bg", Color.white, "padding", new Vector4(6, 10, 8, 10)));
			{
				string t = Target.Event.LText;
				// Only text with several paragraphs gets extra paragraph spacing, set to 0.4.
				if (t.Contains("\n"))
					t = RichText.SpaceParagraphs(t, 0.4f);
				string t2 = TextStyle.NodeInfo.Apply(t);
				list.Add(Block.Text(t2));
			}
			list.Add(Block.End());
			
			list.Add(Block.Space(1));

			list.Add(new BVertical("padding", new Vector4(0, 3, 0, 3), "spacing", 0f));
			foreach (var choice in Target.Event.Choices)
			{
				// Choices that are not available are left out entirely, while shown ones may still
				// be disabled by BEventChoice.
				if (choice.IsAvailable)
					list.Add(new BEventChoice(choice));
			}
			list.Add(Block.End());

			list.Add(Block.Space(4));

			return list;
		}

		private void ApplyAction(object action)
		{
			// Actions that arrive after the operation is discarded or while it is discarding are
			// dropped, so Select never runs on a closed event.
			if (Target.WasDiscarded || Target.ModelState == ModelState.Discarding)
				return;
			if (_regenerating)
				return;
			if (action is ScriptedChoice choice)
				Target.Select(choice);
			else if (action == null)
			{
				// 'Leave' was clicked.
				if (Target.Event.LeaveChoice == null)
					throw new InvalidOperationException("Event does not have a 'leave' option.");

				Target.Select(Target.Event.LeaveChoice);
			}
		}

		private void RefreshGamepad()
		{
			// The old navigation group is discarded before a new one scans the replacement popup.
			_png?.Discard();

			_png = PadNavGroup.Setup(this, png =>
			{
				png.ScanItemsFrom(_popup.BlockList, "main", false);
				if (Target.Event.HasLeaveChoice)
				{
					png.Button(PadBtn.Cancel).Hint("close", HintPriority.Cancel).Do(() => ApplyAction(null));
				}
			});
		}
	}
}
