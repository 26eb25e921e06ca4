using System;
using System.Linq;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.UI.Comboboxes;
using Slipways.Main.Empires;
using Slipways.Main.Events;
using Slipways.Main.RunResults.RunViewing.Filtering.FilterEditing;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // With the -controller argument and no mod, the pad alone reaches the items a page or a popup offers.
    public partial class StartTests
    {
        [Fact]
        public void TheDPadReachesTheRankedCard()
        {
            FeatureFlags.ControllerSupport = true;
            // Nothing listens there: the ranked page opens all the same.
            Environment.SetEnvironmentVariable("RANKED_API_HOST", "http://127.0.0.1:9");
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);

            // The mode cards: right to the ranked card, A.
            Press(keyboard, "{Axis6:1}");
            Press(keyboard, "{JoystickButton0}");
            keyboard.Keys.Add(-1);

            Assert.True(RunUntil(() => CurrentPage(menu) == "PageRanked", 60));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void OnThePadTheStatisticsTotalsAreReachedFromTheTabChooserAndReListAnotherDifficulty()
        {
            FeatureFlags.ControllerSupport = true;
            var keyboard = new Keyboard();
            var menu = StartToTheMainMenu(keyboard);
            ToTheModeCardsOnThePad(keyboard, menu);

            // Y opens the statistics; up to the tab chooser, A, down to the fifth tab (the totals), A; up
            // to the chooser again and down: the first of the totals' difficulty tabs.
            foreach (var key in new[] { "{JoystickButton3}", "{Axis7:1}", "{JoystickButton0}", "{Axis7:-1}", "{Axis7:-1}", "{Axis7:-1}", "{Axis7:-1}", "{JoystickButton0}", "{Axis7:1}", "{Axis7:-1}" })
                Press(keyboard, key);
            var difficultyTab = (Component)((PadNavGroup)G.World.Only<PadStack>().Top).Selected?.Owner;
            Assert.NotNull(difficultyTab?.GetComponentInParent<BlkHVMutexTabs>());

            // A on it (the easiest, not the difficulty listed first) lists the totals again, with no
            // refresh (RB) of the pad's group.
            var filters = UnityEngine.Object.FindObjectOfType<BlkHVFilteringSelections>();
            var listed = filters.GetCurrentValue<DifficultyLevel>("difficulty");
            var contents = UnityEngine.Object.FindObjectOfType<BlkHVTabContents>();
            var totals = contents.InnerList;
            Press(keyboard, "{JoystickButton0}");
            keyboard.Keys.Add(-1);
            var picked = filters.GetCurrentValue<DifficultyLevel>("difficulty");
            // The filters' choice outlives the window: the next one lists the difficulty listed first.
            filters.SetCurrentValue("difficulty", listed);

            Assert.Empty(_exceptions);
            Assert.NotEqual(listed, picked);
            Assert.NotSame(totals, contents.InnerList);
            Assert.Contains(((PadNavGroup)G.World.Only<PadStack>().Top).Items, item => ((Component)item.Owner).transform.IsChildOf(contents.InnerList.transform));
        }
    }

    [Collection("Engine")]
    public class PadPopupTests : StartedGame
    {
        public PadPopupTests() : base(2024, pad: true)
        {
        }

        [Fact]
        public void TheDPadReachesAPopupsSecondOption()
        {
            // A planet's popup, as A on it opens it, with two industries to settle.
            var planet = G.World.All<Planet>().First(p => p.AvailableIndustries().Count() >= 2);
            var second = planet.AvailableIndustries().ElementAt(1);
            G.World.Only<UIMNodePopups>().TogglePopup(planet);
            Frames.RunUntil(() => G.World.Only<PadStack>().Top?.Owner is VNodeColonizationPopup, 30);
            Assert.IsType<VNodeColonizationPopup>(G.World.Only<PadStack>().Top.Owner);

            _keyboard.Press("{Axis7:-1}");
            _keyboard.Press("{JoystickButton0}", () => planet.Industry != null, 60);

            Assert.Equal(second, planet.Industry?.Kind);
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheDPadReachesAnEventsSecondChoiceAndATakesIt()
        {
            // The second colony's event, a derelict: salvaging it (the first choice) costs cash and gives
            // science, leaving it (the second) does nothing.
            Tests.Main.Jobs.GameJobsTests.Colonize(null);
            Tests.Main.Jobs.GameJobsTests.Colonize(null);
            var op = G.World.Only<ScriptedEventOp>();
            var choices = op.Event.Choices.ToList();
            Frames.RunUntil(() => G.World.Only<PadStack>().Top?.Owner is VScriptedEventOp, 30);
            Assert.IsType<VScriptedEventOp>(G.World.Only<PadStack>().Top.Owner);
            var stock = G.World.Only<Empire>().Stock;
            var (cash, science) = (stock.Cash, stock.Science);

            _keyboard.Press("{Axis7:-1}");
            _keyboard.Press("{JoystickButton0}", () => op.WasDiscarded, 60);

            Assert.Equal(2, choices.Count);
            Assert.NotEmpty(choices[0].Effects);
            Assert.Empty(choices[1].Effects);
            Assert.True(op.WasDiscarded);
            Assert.Equal((cash, science), (stock.Cash, stock.Science));
            Assert.Empty(_exceptions);
        }

        [Fact]
        public void TheDPadReachesTheStatisticsWindowsTabChooserAndItsTabs()
        {
            // The menu (Start), its statistics (the third option), which open on their achievements; up to
            // the tab chooser, A, down and up its tabs, A on the first (the recent runs, which keep no filter).
            foreach (var key in new[] { "{JoystickButton7}", "{Axis7:-1}", "{Axis7:-1}", "{JoystickButton0}", "{Axis7:1}", "{JoystickButton0}", "{Axis7:-1}", "{Axis7:1}", "{JoystickButton0}" })
                _keyboard.Press(key, null, 60);

            var tabs = UnityEngine.Object.FindObjectsOfType<BlkHVCombobox>().Single(c => "topCombo".Equals(c.ReferenceId)).Data;
            Assert.Equal(tabs.OptionToString(tabs.Options[0]), tabs.OptionToString(tabs.SelectedOption));
            Assert.Empty(_exceptions);
        }
    }
}
