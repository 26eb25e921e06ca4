/*
 * Drives a started game frame by frame and checks scripted content through the paths a player
 * uses: issued commands, simulated button clicks, key presses and mouse events delivered to views.
 * Helpers from GameJobsTests issue commands, colonize and skip years, while RunFramesUntil and
 * Click advance the engine so the UI has caught up before each assertion. Every test ends by
 * requiring that no exception was collected in _exceptions during play, listing the distinct ones
 * when any were.
 */
using System;
using System.Linq;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Dialogs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Empires.Races.Views;
using Slipways.Main.Empires.Scores.Views;
using Slipways.Main.Empires.Views;
using Slipways.Main.Events;
using Slipways.Main.Persistence;
using Slipways.Main.Stats;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Holes;
using Slipways.Main.Things.Nodes.Progresses;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Rips;
using Tests.Start;
using UnityEngine;
using Xunit;

namespace Tests.Main.Jobs
{
    // What the standard scenario's content starts beyond the basic jobs: the council's levels, a
    // research colony's breakthrough, the survivors' situation, the hole and the rip's joint; played
    // on MainScene started on its own, through the clicks, keys and commands a player's route issues.
    [Collection("Engine")]
    public class ScriptedContentJobsTests : StartedGame
    {
        /// <summary>
        /// Passes 777 to StartedGame; the tests rely on the game it starts, such as a single planet
        /// with a situation and a rip end near (7.5, 2.5).
        /// </summary>
        public ScriptedContentJobsTests() : base(777)
        {
        }

        private static Empire Empire => G.World.Only<Empire>();

        /// <summary>
        /// Fails the test when the condition isn't met within 600 frames, instead of waiting
        /// without end.
        /// </summary>
        private static void RunFramesUntil(Func<bool> until) => Assert.True(Frames.RunUntil(until, 600));

        /// <summary>Clicks the first button picked, as the mouse's click on it does.</summary>
        private static void Click(Func<BlkHVBaseButton, bool> which)
        {
            // First throws when no button matches, so a missing button fails the test at once;
            // five frames then let the click take effect.
            UnityEngine.Object.FindObjectsOfType<BlkHVBaseButton>().First(which).SimulateClick();
            EngineHost.RunFrames(5);
        }

        /// <summary>
        /// False when the button has no MainText element; StartsWith lets the label carry more
        /// after the given text.
        /// </summary>
        private static bool Reads(BlkHVBaseButton button, string text) =>
            button.ElementText("MainText")?.text.StartsWith(text) ?? false;

        [Fact]
        public void SurveysRaiseCouncilMembersWithABannerAndAMissionCardAndTheSecondLevelRaisesTheTechLevel()
        {
            // A first-tier technology starts locked; the council's second level is what should
            // make it available.
            var tierOne = TechKind.All["longer_slipways"];
            Assert.Equal(Inventability.Locked, Empire.Technology.InventabilityStatus(tierOne));
            // Each active quest belongs to a council member, whose race IDs are matched against
            // the banners' portraits below.
            var members = Empire.Quests.ActiveQuests.Select(q => q.Member).ToList();
            var goals = QuestKind.All["survey"].Progression;
            // A local function, so each call re-reads the world: colonies leave the list and
            // probes add to it.
            Planet[] Unsettled() => G.World.All<Planet>().Where(p => p.Industry == null).ToArray();

            // goals[0] surveys complete the survey quest's first level.
            foreach (var planet in Unsettled().Take(goals[0])) GameJobsTests.Issue(new ExecuteAction(planet, "survey"));

            // Each member raised is announced by a banner with its race's portrait.
            Assert.Equal(members.Select(m => m.Race.ID).OrderBy(id => id),
                G.World.All<UIMBanner>().Select(b => b.Banner.Portrait?.ID).Where(id => id != null).OrderBy(id => id));
            // Waits until an alien portrait view exists in the scene, that is until the banner is
            // actually shown.
            RunFramesUntil(() => UnityEngine.Object.FindObjectsOfType<HVAlienPortrait>().Any());

            // A research colony's probes find more planets to survey.
            var lab = GameJobsTests.Colonize("research");
            var radius = G.World.Only<ConstantRegistry>().Distance("probe.radius");
            // Launches probes until enough unsurveyed, unsettled planets exist for the second
            // level's goals[1] − goals[0] surveys, each probe aimed at the planet signal nearest
            // the lab.
            while (Unsettled().Count(p => !p.CustomData.Has("surveyed")) < goals[1] - goals[0])
            {
                var found = Unsettled().Length;
                var target = G.World.All<Potential>().Where(p => p.Signal.Contents.StartsWith("planet."))
                    .OrderBy(p => (p.Position - lab.Position).magnitude).First().Position;
                GameJobsTests.Issue(new LaunchProbe(G.World, lab, target, radius, G.World.Only<NodeIndexer>().PotentialsWithin(target, radius)));
                // Waits until the probe has added at least one planet, so every pass makes
                // progress or the test times out.
                RunFramesUntil(() => Unsettled().Length > found);
            }
            foreach (var planet in Unsettled().Where(p => !p.CustomData.Has("surveyed")).Take(goals[1] - goals[0]))
            {
                GameJobsTests.Issue(new ExecuteAction(planet, "survey"));
            }

            // The second level's reward raises the tech level: the next tier can be invented.
            Assert.Equal(members.Count, Empire.Technology.TechLevel);
            Assert.Equal(Inventability.Available, Empire.Technology.InventabilityStatus(tierOne));

            // The statistics' council page shows each council member's mission card.
            Assert.True(_keyboard.Press("i", () => G.World.Only<UIMTabHUD>().OpenedTab is UIMStatusTab, 600));
            // The council page's button is found by its exact label.
            UnityEngine.Object.FindObjectsOfType<BlkHVAnimButton>().First(b => b.ElementText("MainText")?.text == "COUNCIL").SimulateClick();
            EngineHost.RunFrames(5);
            Assert.Equal(Empire.Council.Members.Count(), UnityEngine.Object.FindObjectsOfType<BlkHVMissionCard>().Length);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void AResearchColonysBreakthroughProgressesEachYearAndPaysScienceWhileTheHoleGrows()
        {
            var lab = GameJobsTests.Colonize("research");
            // This breakthrough advances by 1 a year, so it completes after Goal years.
            var progress = NumericProgress.For(lab);
            Assert.Equal(1, progress.CalculateYearlyProgress());
            var hole = G.World.Only<GrowingHole>();
            // The hole's size is taken as its farthest point from the origin, compared again at
            // the end.
            var size = hole.Points.Max(p => p.magnitude);

            var science = 0;
            // Skips Goal − 1 years, noting the stock before each, so the last of these years gives
            // the ordinary science income.
            for (int year = 1; year < progress.Goal; year++)
            {
                science = Empire.Stock.Science;
                GameJobsTests.SkipYear();
            }
            Assert.Equal(progress.Goal - 1, progress.ProgressValue);
            // One ordinary year's science gain, the baseline for the completing year.
            var yearly = Empire.Stock.Science - science;
            science = Empire.Stock.Science;
            GameJobsTests.SkipYear();

            // The goal reached pays 5 science on top of the year's.
            Assert.True(progress.IsCompleted);
            // With, say, 100 science before the last year and 4 a year, the stock must end at 100
            // + 4 + 5 = 109.
            Assert.Equal(science + yearly + 5, Empire.Stock.Science);
            Assert.True(hole.Points.Max(p => p.magnitude) > size);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void SurvivorsCallingFromAPlanetOpenOnItsClickAndTakeUpTheTradePickedInADialogCountedInStorage()
        {
            // Single fails unless exactly one planet carries a situation.
            var planet = G.World.All<Planet>().Single(p => p.Situation != null);
            var science = Empire.Stock.Science;

            // A click on the planet opens its situation's event.
            var ui = G.World.Only<UISystem>();
            // Delivers a mouse-up straight to the planet's view, as a left click on it would.
            ui.Deliver(new UIEMouseUp { Button = 0, UISystem = ui }, new[] { (IUIAware)planet.NodeView });
            EngineHost.RunFrames(5);
            var op = G.World.Only<ScriptedEventOp>();
            // Picks the first choice that has effects, so choosing it actually resolves the
            // situation.
            op.Select(op.Event.Choices.First(c => c.Effects.Count > 0));
            EngineHost.RunFrames(10);
            Assert.Null(planet.Situation);

            // The survivors' dialog: a trade picked, then settled.
            var dialog = G.World.Only<ModalDialog>();
            // First the trade whose label begins with "Scientists", then the settle button found
            // by its reference ID.
            Click(b => Reads(b, "Scientists"));
            Click(b => Equals(b.ReferenceId, "btn_settle"));

            Assert.True(dialog.WasDiscarded);
            // The trade pays 3 science, and the storage entry "survivors" records science as 1;
            // Convert accepts whatever numeric type the script stored.
            Assert.Equal(science + 3, Empire.Stock.Science);
            Assert.Equal(1, Convert.ToInt32(G.World.Only<ScriptableStorage>().Load("survivors")["science"]));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void ClearingTheFogAtTheRipsEndDiscoversItsJoint()
        {
            // A fog remover of radius 1.5 at (7.5, 2.5) clears the area at the rip's end; 100
            // frames let discovery run.
            G.World.Add(new Slipways.Main.Things.Fogs.CircularFogRemover(new Vector2(7.5f, 2.5f), 1.5f));
            EngineHost.RunFrames(100);

            // At least one rip segment must have gained a joint.
            Assert.Contains(G.World.All<RipSegment>(), segment => segment.Joint != null);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }
    }
}
