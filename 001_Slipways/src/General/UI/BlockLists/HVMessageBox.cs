using System;
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Localizations;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using LS = Slipways.General.Localizations.Localization;

namespace Slipways.General.UI.BlockLists;

/// <summary>
/// This message box is template showing how to use the HVDialogWindow block list and its blocks.
/// Most dialog boxes will soon be implemented as an instance of a similar pattern.
/// </summary>
[NoPrefab]
public class HVMessageBox : HeadlessView
{
	#region Basics
	
	// Show up under canvas: Dialogs
	public override UnityEngine.Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
	
	private Settings _settings;
	public static HVMessageBox Spawn(ViewSystem views, Settings settings)
	{
		// Parented under the Dialogs canvas layer via DetermineHost.
		var msg = views.SpawnHeadless<HVMessageBox>();
		msg.Setup(settings);
		return msg;
	}

	private void Setup(Settings settings)
	{
		_settings = settings;

		// This is how you use HVDialogWindow and the block list towards the end of
		// the chaining - the first forming of a list and its contents, subscribing to actions,
		// or perhaps shortening into a single statement like this one.
		var bl = HVDialogWindow.Spawn(this, GenerateBlocks(), settings.Width,
			new HVDialogWindow.Settings
			{
				modal = new HVModalBlocker.Settings { blockHover = true },
				additionalPadSetup = AdditionalPadSetup
			}).BlockList;
		bl.ListenToActivations(React, this);
	}

	/// <summary>
	/// Translates the settings to the blocks forming the dialog window.
	/// If you reuse this message box with different settings (i.e. for different shows),
	/// you might need to rethink the general plumbing in this class to not die on the
	/// second iteration.
	/// </summary>
	private IEnumerable<IUIBlock> GenerateBlocks()
	{
		// WindowLook argument for BWindow, which is opened here and closed by the End block below.
		yield return new BWindow(_settings.Header, "variant", BWindow.Big);
		yield return new BEventDescription();
		yield return Block.Text(_settings.Message, _settings.Padding, style: TextStyle.Light);
		yield return Block.End();

		var btns = BButtonPanel.Make();
		foreach (var buttonId in _settings.Buttons)
		{
			btns.Button(
				buttonId, -20, label: (string)LS.LS($"button.{buttonId}"));
		}
		foreach (var b in btns.WrapForWindowBottom())
		{
			yield return b;
		}
	}

	/// <summary>
	/// If DismissButton is set, will add the gamepad B button.
	/// </summary>
	private void AdditionalPadSetup(PadNavGroup png)
	{
		if (_settings.DismissButton != null)
		{
			png.Button(PadBtn.Cancel)
				.Do(() => React(_settings.DismissButton));
		}
	}
	
	private void React(object action)
	{
		// Only string actions, which are button ids, call the callback; other activations are
		// ignored.
		if (action is string str)
		{
			_settings.Callback(str);
			Discard(false);
		}
	}

	/// <summary>
	/// I was unsure which to call the 'negative' button and which one the 'other one'.
	/// This message box should make no assumption besides the semantics for the positive
	/// button not being 'cancel' or light triple negation types of verbs.
	/// </summary>
	public static class Buttons
	{
		public const string Ok = "ok", Yes = "yes", Cancel = "cancel", No = "no", Oops = "oops";
		public const string Quit = "quit", Sure = "sure", NoThanks = "no_thanks";
		/// <summary>
		/// Quit, Sure and NoThanks are not part of All.
		/// </summary>
		public static readonly string[] All = [Ok, Yes, Cancel, No, Oops];
	} 
	
	public class Settings
	{
		public string Header { get; set; }
		public string Message { get; set; }
		public Action<string> Callback { get; set; }
		public string DismissButton { get; set; } // Which button is activate via the B button on gamepad
		public float? Padding { get; set; }
		/// <summary>
		/// An empty list produces a box with no buttons.
		/// </summary>
		public List<string> Buttons { get; set; } = [];
		public float Width { get; set; } = 400;
	}
	#endregion
}
