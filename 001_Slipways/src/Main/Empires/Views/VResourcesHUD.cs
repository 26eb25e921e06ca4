/*
 * Runs the top resource bar for an empire: cash, science and happiness reserves with their
 * per-turn changes, the date, and the turn and undo buttons. Each resource view is bound to the
 * empire's stock and given a fetch function and a formatter chosen from a table. The date
 * formatter depends on user settings and the scenario time limit, and it is rebuilt each time a
 * language finishes loading.
 */
using System;
using System.Linq;
using UnityEngine;
using TMPro;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Audio.Highlights;
using Slipways.General.Canvases;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Views;
using Slipways.General.UserConfiguration;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Things;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;
using static Slipways.General.G;

namespace Slipways.Main.Empires.Views {
	public class VResourcesHUD : View<Empire> {
		public VPropValue cashView;
		public VPropValue incomeView;
		public VPropValue scienceView;
		public VPropValue scienceIncomeView;
		public VPropValue happinessView;
		public VPropValue happinessIncomeView;
		public VPropValue dateView;
		public VTurnButton turnButton;
		public VUndoButton undoButton;

		public enum StockProp {
			Reserve,
			Income,
			ModifierChange
		}

		private Empire Empire => Target;

		public override Transform DetermineHost() {
			var canvasService = Services.Get<CanvasService>();
			return canvasService.Layer(CanvasLayer.HUD);
		}

		protected override void OnInitialize() {
			var local = Services.Get<ViewSystem>();

			// Each row gives the view, its resource, which stock quantity it shows and a suffix
			// added after the number.
			var configurations = new (VPropValue, Resource, StockProp, string)[] {
				(cashView, Resource.Cash, StockProp.Reserve, ""),
				(incomeView, Resource.Cash, StockProp.Income, ""),
				(scienceView, Resource.Science, StockProp.Reserve, ""),
				(scienceIncomeView, Resource.Science, StockProp.Income, ""),
				(happinessView, Resource.Happiness, StockProp.Reserve, "%"),
				(happinessIncomeView, Resource.Happiness, StockProp.ModifierChange, "%")
			};
			foreach (var (view, resource, stockProp, suffix) in configurations) {
				local.BindView(Empire.Stock, view, false, false, true);

				Func<object> fetch = null;
				Func<object, string> process = null;
				if (stockProp == StockProp.Reserve) {
					fetch = () => Empire.Stock.Reserve(resource);
					process = obj => {
						var resourceText = ((int)obj).ShortenedNumber() + suffix;
						// Strings of four or more characters are wrapped in a TextMeshPro size tag
						// so longer numbers fit the slot.
						if (resourceText.Length < 4) {
							return resourceText;
						} else {
							return $"<size=85%>{resourceText}</size>";
						}
					};
				} else if (stockProp == StockProp.Income) {
					fetch = () => Empire.Stock.Income(resource);
					process = obj => {
						var income = ((int)obj).ShortenedNumber() + suffix;
						// Zero and positive incomes get a leading "+"; negative values get no
						// extra prefix. Texts of five or more characters are shrunk to 65%.
						var incomeText = (((int)obj) < 0 ? "" : "+") + income;
						if (incomeText.Length < 5) {
							return incomeText;
						} else {
							return $"<size=65%>{incomeText}</size>";
						}
					};
				} else if (stockProp == StockProp.ModifierChange) {
					fetch = () => Empire.Stock.ModifierChanges[resource];
					// This custom format gives 3 as "+3%", -2 as "-2%" and 0 as "+0%".
					process = obj => $"{obj:+#;-#;+0}{suffix}";
				}

				view.Configure(fetch, process);
			}

			local.BindView(Empire.Time, dateView, false, false, true);
			local.BindView(Empire.Time, turnButton, false, false, true);
			local.BindView(World.Only<CommandIssuer>(), undoButton, false, false, true);
			SetupLanguageAndSettingsDependent();
			// Running this again on LanguageLoaded rebuilds the date formatter, so the date is
			// displayed in the new language.
			World.EventSystem.ListenTo(
				EventSelector.AllThings(),
				GameSetupService.Events.LanguageLoaded,
				this,
				SetupLanguageAndSettingsDependent
			);

			LayoutClear.RemoveLayoutComponents(transform);
		}

		public void SetupLanguageAndSettingsDependent() {
			var settings = World.Any<UserSettings>();
			// When no UserSettings exist, both options fall back to false.
			var numberedMonths = settings?.Get<bool>(SettingKinds.NumberedMonths) ?? false;
			var showAsTimeLeft = settings?.Get<bool>(SettingKinds.ShowAsTimeLeft) ?? false;
			// The value stays -1 unless a countdown is actually shown.
			var turnLimit = -1;
			if (showAsTimeLeft) {
				var condition = World.Only<GlobalConditions>().Supporting("scenario_time_limit").FirstOrDefault();
				if (condition != null) {
					var timeLimit = condition.GetMethod<Func<int>>("scenario_time_limit");
					turnLimit = timeLimit();
				} else {
					// When no condition supplies a scenario time limit, the normal date is shown
					// instead of the time left.
					showAsTimeLeft = false;
				}
			}
			
			dateView.Configure(
				() => Empire.Time.Date,
				date => ((GameDate)date).LDisplayString(numberedMonths, showAsTimeLeft, turnLimit)
			);
		}
	}
}
