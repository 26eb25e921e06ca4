/*
 * Sets up gamepad input for a UI system. Stick and axis mappings are registered on a
 * GamepadSupport element, which is switched off unless the controller feature flag is set. That
 * element, input-method switching, gamepad navigation and the pad stack are then added to the UI
 * in that order.
 */
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Gamepads;
using Meve.Worlds.Views;
using Slipways.General.Features;
using Slipways.General.InputMethods;
using Slipways.General.Localizations;
using UnityEngine;
using UnityEngine.EventSystems;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Hints;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;

namespace Slipways.General.Gamepads
{
	public static class GamepadInputs
	{
		public static void ConfigureGamepadSupport(UISystem ui) {
			var pad = new GamepadSupport();
			// Typical left analogue
			pad.MapStick($"LeftStickH", $"LeftStickV", 0, 0, true);
			// Typical right analogue
			pad.MapStick($"RightStickH", $"RightStickV", 0, 1, true);
			// Typical DPad
			pad.MapStick($"Axis6", $"Axis7", 0, 4, false);
			pad.MapAxis($"Axis9", 0, 9);
			pad.MapAxis($"Axis10", 0, 10);
			// Even when disabled, the support element is still added below.
			if(!FeatureFlags.ControllerSupport)
				pad.Disable();	

			ui.AddElement(pad);
			ui.AddElement(new UIInputMethodSwitching());
			// The indices 0 and 4 match the fourth arguments given to the left stick and DPad
			// mappings above.
			ui.AddElement(new GamepadNavigation(new [] { 0, 4 }));
			ui.AddElement(new PadStack());
		}
	}
}
