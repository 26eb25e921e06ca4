/*
 * Dialog for changing the ranked display name. It prefills a text input with the current or
 * default name, filtered by the same character rule used while typing. It submits on the ok button
 * or when the input is submitted. Submission blocks the screen, sends the name to the API, forces
 * the ranked selector to refresh and closes the dialog. Dismissing the modal background also
 * closes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Toplevel.Ranked.API;
using TMPro;
using UnityEngine;

namespace Slipways.Toplevel.Ranked.Views {
	[NoPrefab]
	public class HVChangeNameDialog : HeadlessView {
		private APIService _api;
		private HVDialogWindow _dialog;

		public override Transform DetermineHost() {
			return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
		}

		public static HVChangeNameDialog Spawn(ViewSystem views) {
			var view = views.SpawnHeadless<HVChangeNameDialog>();
			view.Setup();
			return view;
		}

		private void Setup() {
			_api = Services.Get<APIService>();
			_dialog = HVDialogWindow.Spawn(this, GenerateBlocks(), 480, new HVDialogWindow.Settings {
				modal = new HVModalBlocker.Settings {
					dimming = 0.8f,
					whenDismissed = _ => {
						Discard();
						return true;
					}
				}
			});
			_dialog.BlockList.ListenToActivations(ReactToAction, this);
			BTextInput.AutoFocus(_dialog.BlockList, "newName");
		}

		private IEnumerable<IUIBlock> GenerateBlocks() {
			string currentName = _api.GetPlayerName();
			if (currentName == null) {
				// With neither a stored nor a default name, the field starts empty.
				currentName = _api.GetDefaultPlayerName() ?? "";
			}

			currentName = Sanitize(currentName);

			yield return Block.Window(Localization.L("menus.ranked.change_your_display_name"), BWindow.Big);

			yield return Block.Text(Localization.L("ui.ranked.enter_your_display_name"), style: TextStyle.Light);
			yield return new BTextInput("newName", new object[] {
				"characterCount", 24,
				"initialText", currentName,
				"validate", new TMP_InputField.OnValidateInput(ValidateInput)
			});

			foreach (var block in BButtonPanel.Make()
				         .FullWidthSpacer()
				         .Button("ok", -15, label: Localization.L("button.okay"))
				         .WrapForWindowBottom()) {
				yield return block;
			}
		}

		private string Sanitize(string name) {
			var builder = new StringBuilder();
			foreach (char character in name) {
				// Reuses the input validator and drops every character it maps to '\0', so
				// "Ann-Marie 2" becomes "AnnMarie 2".
				char validated = ValidateInput("", 0, character);
				if (validated != 0) {
					builder.Append(validated);
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Accepts letters, digits, space and underscore; returning '\0' tells the input field to
		/// reject the character.
		/// </summary>
		private char ValidateInput(string text, int charIndex, char addedChar) {
			if (Char.IsLetterOrDigit(addedChar)) {
				return addedChar;
			}

			if (" _".IndexOf(addedChar) >= 0) {
				return addedChar;
			}

			return '\0';
		}

		private void ReactToAction(object action) {
			if (action is "ok" or BTextInput.Submitted) {
				SubmitChange();
			}
		}

		private async void SubmitChange() {
			// The blocker refuses dismissal, so the player cannot interact until the request ends;
			// the finally block removes it on every path.
			HVModalBlocker blocker = HVModalBlocker.Spawn(
				ViewSystem,
				Services.Get<CanvasService>().Layer(CanvasLayer.Messages),
				new HVModalBlocker.Settings {
					dimming = 0.9f,
					blockHover = true,
					dismissalEvents = HVModalBlocker.EventTypes.All,
					whenDismissed = _ => false
				});
			try {
				string name = BTextInput.GetText(_dialog.BlockList, "newName");
				// An empty name closes the dialog without contacting the server.
				if (name == "") {
					Discard();
					return;
				}

				await _api.ChangePlayerName(name);
				World.Only<UIMRankedSelector>().ForceRefresh();
				Discard();
			} catch (Exception ex) {
				Debug.LogError(ex);
			} finally {
				blocker.Discard();
			}
		}
	}
}
