/*
 * Chainable setup for pad inputs: each method sets a flag, callback or hint on the input and
 * returns it, so calls can follow Button(...) in one expression. The Do, Handle and Ignore
 * overloads set Callback through IPadInput<TEvent>, then cast back to PadInput, which throws if
 * the implementing type is not a PadInput.
 */
using System;
using System.Linq;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using UnityEngine;

namespace Slipways.General.Gamepads
{
	/// <summary>
	/// Actions intended to be chained on any PadInput class
	/// </summary>
	public static class PadInputExtensions
	{
		public static T Shortcut<T>(this T input) where T : PadInput {
			input.IsShortcut = true;
			return input;
		}

		/// <summary>
		/// Handled even when the owning tree isn't on top of the pad stack.
		/// Limit use to special permanent elements like mute
		/// </summary>
		public static T Global<T>(this T input) where T : PadInput {
			input.IsGlobal = true;
			return input;
		}
		
		/// <summary>
		/// Wraps a plain action so the input always reports Handled after it runs. Use Handle when
		/// the callback must decide the result.
		/// </summary>
		public static PadInput Do<TEvent>(this IPadInput<TEvent> input, Action callback) {
			input.Callback = _ => {
				callback();
				return UIResult.Handled;
			};
			return (PadInput) input;
		}

		public static PadInput Do<TEvent>(this IPadInput<TEvent> input, Action<TEvent> callback) {
			input.Callback = evt => {
				callback(evt);
				return UIResult.Handled;
			};
			return (PadInput) input;
		}

		public static PadInput Handle<TEvent>(this IPadInput<TEvent> input, Func<UIResult> callback) {
			input.Callback = _ => callback();
			return (PadInput) input;
		}

		public static PadInput Handle<TEvent>(this IPadInput<TEvent> input, Func<TEvent, UIResult> callback) {
			input.Callback = callback;
			return (PadInput) input;
		}


		/// <summary>
		/// Sets a callback that always returns Ignored, so the event is reported as not consumed.
		/// </summary>
		public static PadInput Ignore<TEvent>(this IPadInput<TEvent> input) {
			input.Callback = _ => UIResult.Ignored;
			return (PadInput) input;
		}
		
		public static T Hint<T>(this T input, InputHint hint) where T : PadInput {
			input.SetHint(hint);
			return input;
		}
		
		/// <summary>
		/// A null label adds no hint. Otherwise the label "confirm" becomes the localization key
		/// "gamepad.confirm", and the priority's integer value sets the top-level hint location.
		/// </summary>
		public static T Hint<T>(this T input, string label, HintPriority priority = HintPriority.Action, string icon = null) where T : PadInput {
			if (label is null)
				return input;
			var hint = new InputHint(icon, ("gamepad." + label).LS(), new TopLevelHintLocation((int) priority));
			return Hint(input, hint);
		}

		public static T EraseParentHint<T>(this T input, string icon = null) where T : PadInput =>
			input.Hint(new InputHint(icon, null, EraseLocation.Instance));

		public static T SmartHint<T>(this T input, Action<PadInput> hintFn) where T : PadInput {
			input.SetHint(hintFn);
			return input;
		}

		public static T Hint<T>(this T input, UIHintLocation uiLocation, string icon = null)
			where T : PadInput {
			var hint = new InputHint(icon, null, uiLocation);
			return input.Hint(hint);
		}

		/// <summary>
		/// Returns the first handled input whose Matches accepts the event, or null if none does.
		/// Unlike PadAware.Handle, it does not check IsGlobal or the pad stack.
		/// </summary>
		public static PadInput InputFor(this IPadAware pa, UIEvent evt) =>
			pa.HandledInputs.FirstOrDefault(i => i.Matches(evt));
	}
}
