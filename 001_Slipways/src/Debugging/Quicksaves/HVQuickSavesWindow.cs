/*
 * Shows a modal window at the mouse that lists eight quick-save slots for saving or loading,
 * depending on the supplied settings. Spawn first discards any open instance so only one window
 * exists. Setup then stores the settings, puts a modal blocker beneath the window that closes it
 * when dismissed, and builds the block list. Each slot button carries its slot number as its
 * action, and ReactToAction passes that number to the SavingLoading service and closes the window.
 * The settings object is the shared state read by both block generation and action handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Meve.Worlds.Views.Systems;
using Slipways.General.Canvases;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main.Persistence;
using UnityEngine;

namespace Slipways.Debugging.Quicksaves
{
	[UsesPrefab("UI/HVQuickSavesWindow")]
	public class HVQuickSavesWindow : HeadlessView, ITypeIndexedView
	{
		public class Settings
		{
			public SavingLoading service;
			public bool saving;
			public bool loading;
		}

		/// <summary>
		/// Slot numbers run from 1 to Slots inclusive, and each is passed unchanged to the
		/// service's quick-save path, save and load calls.
		/// </summary>
		public const int Slots = 8;

		public RectTransform blockHost;
		private Settings _settings;

		public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Messages);


		public static HVQuickSavesWindow Spawn(ViewSystem views, Settings settings)
		{
			// ToList snapshots the matching views so the loop does not enumerate the view
			// collection while discarding from it.
			foreach (HVQuickSavesWindow view in views.HeadlessViews<HVQuickSavesWindow>().ToList())
			{
				view.Discard();
			}

			HVQuickSavesWindow gameOptions = views.SpawnHeadless<HVQuickSavesWindow>();
			gameOptions.Setup(settings);
			return gameOptions;
		}


		private void Setup(Settings settings)
		{
			this._settings = settings;




			HVModalBlocker.Spawn(this.ViewSystem, this.transform.parent as RectTransform, new HVModalBlocker.Settings()
			{
				blockHover = true,
				moveUnder = this.GetComponent<RectTransform>(),
				owner = this,
				whenDismissed = events =>
				{
					this.Discard();
					return true;
				},
			});

			// The mouse position is converted to canvas space and used as the window's anchored
			// position, so the window opens under the cursor.
			var local = Services.Get<CanvasService>().ScreenPointToCanvasSpace(Input.mousePosition);

			GetComponent<RectTransform>().anchoredPosition = local;


			HVBlockList.Spawn(this, blockHost, GenerateBlocks())
				.ListenToActivations(ReactToAction, this);

		}



		private IEnumerable<IUIBlock> GenerateBlocks()
		{
			string which = _settings.saving ? "Quick save" : "Quick load";
			string title = $"<size=80%>*{which}*";

			yield return Block.Text(title, 3f, style: TextStyle.Light);
			yield return Block.Space(5f);

			for (int slot = 1; slot <= Slots; slot++)
			{
				string line = $"Slot {slot}: empty";
				line = TextStyle.Subdued.Apply(line);

				SaveInfo info = SaveInfo.ForSaveFile(_settings.service.QuickSavePath(slot));
				if (info != null)
				{
					line = $"[s:Subdued]Slot {slot}: [/s]{info.LDescription}";
					line += " " + TextStyle.Comment.Apply((string) Localization.LS("menus.loadsave.game.year", null, new object[] { info.Year }));
				}

				// In load mode a slot with no save info is disabled, while in save mode every slot
				// stays clickable so it can be written whether empty or occupied.
				yield return new BGenericButton()
				{
					Action = slot,
					Prefab = "BlkHVDevButton",
					Text = line,
					Enabled = _settings.saving || info != null,
					Size = new Vector2(300, 32),
					FlexibleWidth = 1
				};

			}

		}

		private void ReactToAction(object action)
		{
			if (action is int slot)
			{
				// Saving wins if both flags are set; with neither set the slot is ignored, but the
				// window still closes.
				if (_settings.saving)
				{
					_settings.service.MakeQuickSave(slot);
				}
				else if (_settings.loading)
				{
					_settings.service.QuickLoad(slot);
				}

				Discard();
			}
		}
	}
}
