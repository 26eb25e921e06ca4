/*
 * Opens the pre-game screens and dialogs for the preparation model (ParentModel), mostly from
 * dictionaries built by scripts. Each Show method turns its dictionary into settings or a UI model
 * and spawns the view through the ViewSystem service. It then hands the result to ParentModel.UI
 * so it is tracked with the rest of the preparation UI. UI models (the UIM types) are added to the
 * World before they are registered, while HV views are spawned directly. Most methods return what
 * they created so the calling script can keep driving it, and yes/no answers go back to script
 * callbacks inside G.Scripting.RunGuarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Slipways.General;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.DumbElements;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.Scripts;
using Slipways.Menus;
using Slipways.Toplevel.Background;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Preps.Views;
using Slipways.Toplevel.Preps.Views.Briefings;
using Slipways.Toplevel.Preps.Views.Cards;
using Slipways.Toplevel.Preps.Views.Galaxies;
using Slipways.Toplevel.Preps.Views.Races;
using Slipways.Toplevel.Ranked;
using Slipways.Toplevel.Ranked.Views;
using Meve.Worlds.Elements;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Toplevel.Preps
{
	public class PrepViews : Element<Preparations>
	{
		/// <summary>
		/// Shows a message box whose callback gets true only when the first button is pressed;
		/// every other button, including the dismiss button, reports false.
		/// </summary>
		public HVMessageBox ShowYesNoMessage(string header, string message, Action<bool> callback, IList overrideButtons = null)
		{
			var buttons = new List<string> { "yes", "no" };
			// An override list replaces the defaults entirely, so its first entry becomes the
			// "true" answer; entries must be strings or the cast throws.
			if (overrideButtons != null) buttons = overrideButtons.Cast<string>().ToList();

			// Picks the first DismissalButtons entry that the box actually has, e.g. buttons
			// ["ok", "cancel"] give "cancel", and ["ok", "later"] give null.
			var dismissButton = DismissalButtons.FirstOrDefault(b => buttons.Contains(b));

			// The script callback runs inside RunGuarded, so a script error raised from the answer
			// is handled there rather than inside the message box's button handler.
			return HVMessageBox.Spawn(Services.Get<ViewSystem>(), new HVMessageBox.Settings
			{
				Buttons = buttons,
				Header = header,
				Message = message,
				Callback = btn => G.Scripting.RunGuarded(() => callback(btn == buttons[0])),
				DismissButton = dismissButton
			});
		}

		/// <summary>
		/// Field names match the keys of the script dictionary that FillFieldsFromPythonDict copies
		/// into them; each entry in options becomes one ButtonOption.
		/// </summary>
		class MenuDefinition
		{
			public string header;
			public string comment;
			public bool frameless;
			public List<IDictionary<object, object>> options;
		}
		
		/// <summary>
		/// Builds a modal option window from a script menu description and pairs it with a gamepad
		/// group that scans the window's main container.
		/// </summary>
		public void ShowMenu(IDictionary<object, object> dict)
		{
			var menu = ScriptHelpers.FillFieldsFromPythonDict(new MenuDefinition(), dict);

			// Select is lazy, so each option dictionary is converted only when Spawn enumerates
			// the buttons.
			var buttonOptions = menu.options.Select(opDict => ScriptHelpers.FillFieldsFromPythonDict(new ButtonOption(), opDict));

			// The blocker lets Escape pass through but dismisses on no event, so clicking outside
			// does not close the menu; picking an option discards it.
			var window = HVOptionWindow.Spawn(Services.Get<ViewSystem>(), new HVOptionWindow.Settings
			{
				header = menu.header,
				comment = menu.comment,
				discardOnSelection = true,
				screenPosition = ParentModel.UI.Prop<Vector2>("menu_position"),
				windowStyle = menu.frameless ? BWindow.NoChrome : BWindow.Big,
				modal = new HVModalBlocker.Settings
				{
					passthroughEvents = HVModalBlocker.EventTypes.Escape,
					dismissalEvents = HVModalBlocker.EventTypes.None
				}
			}, buttonOptions);
			// The window is spawned before the pad group, so its block list exists when
			// AdditionalSetup scans it.
			ParentModel.UI.RegisterView(window);
			// The pad works the menu's options and the page bar's buttons (B goes back).
			var pad = HVMultiPadGroup.Spawn(Services.Get<ViewSystem>(), new HVMultiPadGroup.Settings
			{
				AdditionalSetup = (png, _) => png.ScanItemsFrom(window.BlockList.initialContainer, "main"),
				BindPageNavigation = true
			});
			ParentModel.UI.RegisterView(pad);
		}

		public HVCreditsWindow ShowCredits()
		{
			var credits = HVCreditsWindow.Spawn(Services.Get<ViewSystem>(), new HVCreditsWindow.Settings());
			ParentModel.UI.RegisterView(credits);
			return credits;
		}

		public UIMModeSelection ShowModeSelect(IDictionary<object, object> modes)
		{
			// From converts the script dictionary into the model; the same From, World.Add,
			// Register order is repeated by the mod-option, difficulty and ranked selectors below.
			var wrapper = UIMModeSelection.From(modes);

			World.Add(wrapper);
			ParentModel.UI.Register(wrapper);
			return wrapper;
		}

		public UIMModOptions ShowModOptions(IDictionary<object, object> config)
		{
			var model = UIMModOptions.From(config);
			World.Add(model);
			ParentModel.UI.Register(model);
			return model;
		}

		public UIMDifficultySelect ShowDifficultySelect(IDictionary<object, object> dict)
		{
			var model = UIMDifficultySelect.From(dict);
			World.Add(model);
			ParentModel.UI.Register(model);
			return model;
		}
		
		/// <summary>
		/// Adds the race model to the World, attaches both the footer view and the selector view to
		/// that same model, and only then registers it with the UI.
		/// </summary>
		public UIMRaceSelection ShowRaceSelect(IDictionary<object, object> dict)
		{
			var viewsystem = Services.Get<ViewSystem>();
			var raceModel = UIMRaceSelection.From(dict);
			
			World.Add(raceModel);
			viewsystem.SpawnView<VRaceSelectFooter>(raceModel);
			viewsystem.SpawnView<VRaceSelector>(raceModel);
			ParentModel.UI.Register(raceModel);
			return raceModel;
		}
        public UIMAdditionalRaceChoices ShowAdditionalRaceOptions(IDictionary<object, object> dict)
		{
			var viewsystem = Services.Get<ViewSystem>();
			var raceModel = UIMAdditionalRaceChoices.From(dict);
			
			World.Add(raceModel);
			viewsystem.SpawnView<VAdditionalRaceChoices>(raceModel);
			ParentModel.UI.Register(raceModel);
			return raceModel;
		}

		public UIMSeedSelection ShowSeedSelection(IDictionary<object, object> settingsDict, 
			object optionsDict)
		{
			var settings = UIMSeedSelection.Settings.From(settingsDict);
			// The options argument must really be a Dictionary<string, object>; any other type
			// throws InvalidCastException at this cast.
			var options = (Dictionary<string, object>) optionsDict;
			var seedSelection = World.Add(new UIMSeedSelection(settings, options));
			ParentModel.UI.Register(seedSelection);
			return seedSelection;
		}

		public UIMSeedMap ShowSeedMap(IDictionary<object, object> dict)
		{
			var settings = UIMSeedMap.From(dict);
			var uiMap = World.Add(settings);
			ParentModel.UI.Register(uiMap);
			return uiMap;
		}
		public HVButtonFooter ShowButtonFooter(IDictionary<object, object> dict)
		{
			var viewSystem = Services.Get<ViewSystem>();
			var settings = HVButtonFooter.Settings.From(dict);
			var footer = HVButtonFooter.Spawn(viewSystem, settings);
			ParentModel.UI.Register(footer);
			return footer;
		}

		public UIMScenarioSelector ShowScenarioSelector(IDictionary<object, object> dict)
		{
			var settings = UIMScenarioSelector.From(dict);
			var selector = World.Add(settings);
			ParentModel.UI.Register(selector);
			return selector;
		}

		public HVPrepMessage ShowMessage(IDictionary<object, object> dict)
		{
			var settings = HVPrepMessage.Settings.From(dict);
			var messageView = HVPrepMessage.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.Register(messageView);
			return messageView;
		}
		
		public Views.HVShadowHeaderFooter ShowHeader(IDictionary<object, object> dict)
		{
			// Header and footer share one settings type; Prefab is set after the dictionary is
			// copied, so a script cannot pick the prefab.
			var settings = ScriptHelpers.FillFieldsFromPythonDict(new Views.HVShadowHeaderFooter.Settings(), dict);
			settings.Prefab = "UI/HVShadowHeader";

			var view = Views.HVShadowHeaderFooter.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}
		public void ShowFooter(IDictionary<object, object> dict)
		{
			var settings = ScriptHelpers.FillFieldsFromPythonDict(new Views.HVShadowHeaderFooter.Settings(), dict);
			settings.Prefab = "UI/HVShadowFooter";

			var view = Views.HVShadowHeaderFooter.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
		}
		public void ShowEngagementButtons(Slipways.General.Betatesting.HVEngagementButtons.Settings settings)
		{
			var view = Slipways.General.Betatesting.HVEngagementButtons.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
		}
		
		public void ShowHighscore(IDictionary<object, object> dict)
		{
			var settings = HVHighscoreInfo.Settings.From(dict);
			var view = HVHighscoreInfo.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
		}

		public HVComputerHologram ShowBriefingComputer()
		{
			// Centered anchor and pivot with a -347 offset put the hologram's middle 347 units
			// left of screen center, and it animates in from a further 80 to the left.
			var settings = new HVComputerHologram.Settings
			{
				Positioning = new UIPositioning
				{
					Anchor = Vector2.one * 0.5f,
					Pivot = Vector2.one * 0.5f,
					Offset = new Vector2(-347.0f, 0)
				},
				AnimationOffset = new Vector2(-80.0f, 0)
			};
			var view = HVComputerHologram.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}

		public HVBriefingScreen ShowBriefingContents(IList contents)
		{
			// Anchored at bottom-center with a bottom-left pivot, so the 610-wide screen spans
			// from 37 left of center to 573 right of it, starting 120 up from the bottom.
			var settings = new HVBriefingScreen.Settings
			{
				Positioning = new UIPositioning {Anchor = new Vector2(0.5f, 0f), Pivot = new Vector2(0f, 0f), Offset = new Vector2(-37f, 120f) },
				Contents = contents,
				Width = 610f,
			};
			var view = HVBriefingScreen.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}

		public UIMRankedSelector ShowRankedSelector(IDictionary<object, object> settings)
		{
			var model = UIMRankedSelector.From(settings);
			World.Add(model);
			ParentModel.UI.Register(model);
			return model;
		}

		public HVPlayerResultInfo ShowPlayerResult(IDictionary<object, object> settingsDict)
		{
			// Player result, highscore table and week switcher all read the same HVBlockBasedInfo
			// settings shape from their dictionaries.
			var settings = HVBlockBasedInfo.Settings.From(settingsDict);
			var view = HVPlayerResultInfo.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}

		public HVHighscoreTable ShowHighscoreTable(IDictionary<object, object> settingsDict)
		{
			var settings = HVBlockBasedInfo.Settings.From(settingsDict);
			var view = HVHighscoreTable.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}
		public HVWeekSwitcher ShowWeekSwitcher(IDictionary<object, object> settingsDict)
		{
			var settings = HVBlockBasedInfo.Settings.From(settingsDict);
			var view = HVWeekSwitcher.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}

		public HVRankedLeftRightButton ShowRankedSwitcher(IDictionary<object, object> settingsDict)
		{
			var settings = HVRankedLeftRightButton.Settings.From(settingsDict);
			var view = HVRankedLeftRightButton.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(view);
			return view;
		}

		public HVFullscreenTabbedWindow ShowStatsAchievementsWindow(string ignoredButLeftForCompatibility = null)
		{
			// Uses the custom game mode when one is set and falls back to the regular game mode
			// otherwise; the window is spawned but not registered with ParentModel.UI.
			var config	= World.Only<IGameGovernor>().GameConfig;
			var	scenario= config.CustomGameMode ?? config.GameMode;
			return HVFullscreenTabbedWindow.Spawn(Services.Get<ViewSystem>(),
				StatsAchievementsWindow.WindowSpec(World, scenario, ingame: false));
		}

		public HVMultiPadGroup SetupGamepadSupport(IDictionary<object, object> settingsDict)
		{
			var settings = HVMultiPadGroup.Settings.From(settingsDict);
			var group = HVMultiPadGroup.Spawn(Services.Get<ViewSystem>(), settings);
			ParentModel.UI.RegisterView(group);
			return group;
		}
		public void RecheckAchievements(string gameMode)
		{
			// The feeder is created for the given mode and starts feeding before it is registered
			// with the UI.
			var model = World.Add(new AchievementRunFeeder(gameMode));
			model.StartFeeding();
			ParentModel.UI.Register(model);
		}
		
		/// <summary>
		/// Order sets priority: when a box has both "no" and "cancel", "no" becomes the dismiss
		/// button.
		/// </summary>
		private static readonly string[] DismissalButtons = new[] {"no", "cancel", "no_thanks"};
        public void ChangeBackground(string presetName)
        {
            // World.Only expects exactly one menu background model in the World.
            var bg		= World.Only<UIMMenuBackground>();
            bg.ChangePreset(presetName);
        }
	}
}
