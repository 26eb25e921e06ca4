using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Paged;
using Slipways.Main;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Endgame;
using Slipways.Main.Events;
using Slipways.Main.Gamelogs.Views;
using Slipways.Main.GameActions;
using Slipways.Main.RunResults;
using Slipways.Main.RunResults.RunViewing;
using Slipways.Main.Things.Planets;
using Slipways.Toplevel.Preps;
using Slipways.Toplevel.Preps.Views.Cards;
using Slipways.Toplevel.Preps.Views.Galaxies;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // The campaign: its mode card, a mission picked on the galaxy map and played to its end.
    public partial class StartTests
    {
        /// <summary>From the main menu to the mode cards on the pad: "New game", then "I have played
        /// before" (the first-game page's second option).</summary>
        private static void ToTheModeCardsOnThePad(Keyboard keyboard, PagedUI menu)
        {
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageAskAboutFirstGame"));
            for (int press = 0; press < 3 && CurrentPage(menu) != "PageSelectGameMode"; press++)
            {
                Press(keyboard, "{Axis7:-1}");
                keyboard.Press("{JoystickButton0}", () => CurrentPage(menu) == "PageSelectGameMode", 120);
            }
            Assert.Equal("PageSelectGameMode", CurrentPage(menu));
        }

        [Fact]
        public void ACampaignMissionPickedOnTheMapAndWonIsRecordedAndOpensTheNextMission()
        {
            var keyboard = ToTheSecondMissionsBestRuns();
            keyboard.Keys.Add(-1);

            var run = Assert.Single(Object.FindObjectsOfType<HVRunView>());
            Assert.Contains(run.GetComponentsInChildren<TMPro.TMP_Text>(), text => text.text.Contains("Landfall"));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));
        }

        [Fact]
        public void OnThePadARunListedInTheStatisticsOpensItsView()
        {
            var keyboard = ToTheSecondMissionsBestRuns();

            // Down from the tab's first item to the run, A ("Open"): its timeline joins the window's pad group.
            foreach (var key in new[] { "{Axis7:-1}", "{JoystickButton0}" })
                keyboard.Press(key, null, 60);
            keyboard.Keys.Add(-1);

            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions));
            Assert.Contains(((PadNavGroup)G.World.Only<PadStack>().Top).Items, item => item.Owner is VTimelinePoint);
        }

        /// <summary>The first mission picked on the map with the pad, won and recorded; the second mission's
        /// game, whose menu (Start) opens the statistics (its third option), whose tab chooser the D-pad
        /// reaches (up from the achievements tab) and turns to its second tab, the best runs by mission.</summary>
        private Keyboard ToTheSecondMissionsBestRuns()
        {
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);

            // The campaign card, third from the left; the map's first mission, picked and confirmed
            // (A twice); the races and the sector (Start).
            Press(keyboard, "{Axis6:1}");
            Press(keyboard, "{Axis6:1}");
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseMission"));
            var map = G.World.Only<UIMScenarioSelector>();
            Assert.False(map.Scenarios[1].Available);
            Assert.True(keyboard.Press("{JoystickButton0}", () => map.Selected != null, 300));
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseMissionSector"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000), string.Join("\n", _exceptions));

            // The first mission: two colonies (the second's event answered) by the end of a year.
            var empire = G.World.Only<Empire>();
            Assert.Equal("campaign", empire.GameConfig.GameMode);
            Assert.All(((string)empire.GameConfig.CustomData.Get("mission_techs")).Split(','), tech => Assert.True(empire.Technology.IsUnlocked(tech)));
            var commands = G.World.Only<CommandIssuer>();
            foreach (var planet in G.World.All<Planet>().Where(p => p.AvailableIndustries().Any()).Take(2).ToList())
            {
                Assert.True(commands.Issue(new ExecuteAction(new NodeAction(planet, new ColonizeActionSpec(planet.AvailableIndustries().First())))));
                EngineHost.RunFrames(5);
            }
            var op = G.World.Only<ScriptedEventOp>();
            op.Select(op.Event.Choices.Last());
            Assert.True(commands.Issue(new SkipToNextTurn(G.World)));
            Assert.True(RunUntil(() => G.World.Any<GameEnd>() != null, 600));
            var end = G.World.Only<GameEnd>();
            Assert.Equal("win", end.Result.Outcome);
            Assert.Equal("campaign", empire.Scoring.ScoringGameMode);
            Assert.True(empire.Scoring.GetRank() >= 1);

            // The end screen's Done (A): the record, and back to the map, where the second mission is open.
            Type(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<UIMScenarioSelector>() != null, 3000));
            var record = Path.GetFileName(Assert.Single(Directory.GetFiles(Path.Combine(_persistent, "saves", "runs", "campaign"))));
            Assert.EndsWith("-c_landfall.json", record);
            Assert.True(RunFilename.FromPath(Path.Combine(_persistent, "saves", "runs", "campaign", record)).IsWin);
            Assert.True(G.World.Only<UIMScenarioSelector>().Scenarios[1].Available);

            // The second mission (D-pad right, A twice, Start twice); in its game the menu (Start) opens
            // the statistics (its third option): up to the tab chooser, A, down to the best runs by mission, A.
            menu = G.World.Only<PagedUI>();
            foreach (var key in new[] { "{Axis6:1}", "{JoystickButton0}", "{JoystickButton0}" })
                Press(keyboard, key);
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseRaces"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseMissionSector"));
            Type(keyboard, "{JoystickButton7}");
            Assert.True(RunUntil(() => SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false, 20000));
            Assert.Equal("frontier", G.World.Only<Empire>().GameConfig.CustomData.Get("mission"));
            foreach (var key in new[] { "{JoystickButton0}", "{JoystickButton7}", "{Axis7:-1}", "{Axis7:-1}", "{JoystickButton0}",
                "{Axis7:1}", "{JoystickButton0}", "{Axis7:-1}", "{JoystickButton0}" })
                keyboard.Press(key, null, 60);
            var tabs = Object.FindObjectsOfType<BlkHVCombobox>().Single(c => "topCombo".Equals(c.ReferenceId)).Data;
            Assert.Equal(tabs.OptionToString(tabs.Options[1]), tabs.OptionToString(tabs.SelectedOption));
            // The runs load on a task; once loaded, the pad reaches them.
            Assert.True(RunUntil(() => ((PadNavGroup)G.World.Only<PadStack>().Top).Items.Any(item => ((Component)item.Owner).GetComponentInParent<HVRunView>() != null)));
            return keyboard;
        }

        [Fact]
        public void OnThePadTheLockedSecondMissionDoesNotStart()
        {
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);
            var menuFraming = Camera.main.transform.position;
            Press(keyboard, "{Axis6:1}");
            Press(keyboard, "{Axis6:1}");
            Press(keyboard, "{JoystickButton0}");
            Assert.True(RunUntil(() => CurrentPage(menu) == "PageChooseMission"));
            EngineHost.RunFrames(60);
            // The menu camera glides from the menus' framing toward the galaxy map's.
            Assert.NotEqual(menuFraming, Camera.main.transform.position);

            // The second mission, not yet open: D-pad right, A twice, Start twice, as for an open one.
            var map = G.World.Only<UIMScenarioSelector>();
            foreach (var press in new[] { "{Axis6:1}", "{JoystickButton0}", "{JoystickButton0}", "{JoystickButton7}", "{JoystickButton7}" })
                Press(keyboard, press);
            EngineHost.RunFrames(120);
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.Equal("frontier", map.Selected?.ID);
            Assert.Equal("PageChooseMission", CurrentPage(menu));
        }

        [Fact]
        public void WithAModActiveTheCampaignCardIsLocked()
        {
            InstallDeveloperMode();
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCards(keyboard, menu);

            var selection = G.World.Only<UIMModeSelection>();
            Assert.Equal("campaign", selection.Modes[2].Id);
            Assert.False(selection.Cards[2].Enabled);
            // The card's press (the pad's A on it) leaves the mode cards where they are.
            selection.FindCard(selection.Modes[2]).SimulateClick();
            EngineHost.RunFrames(60);
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.Equal("PageSelectGameMode", CurrentPage(menu));
        }
    }
}
