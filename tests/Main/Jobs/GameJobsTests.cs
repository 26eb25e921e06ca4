/*
 * Plays a seeded standard game by issuing the commands and view actions a player's input produces,
 * then checks game state, views and written files. The Empire and CommandIssuer properties read
 * the world's single instance on every access. Issue requires each command to be accepted and then
 * lets a few frames run. Colonize, ColonizeFarmAndLab and SkipYear build on Issue, and
 * PlayToTheEndAndProceed builds on SkipYear. Tests that end a game read run records, achievements
 * and the odometer from the persistent data folder, and several finish by requiring that no
 * exceptions were logged.
 */
using System;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Seeds;
using Slipways.General.Localizations;
using Slipways.Main.Achievements;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Races;
using Slipways.Main.Endgame;
using Slipways.Main.Events;
using Slipways.Main.GameActions;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Wormholes;
using Slipways.Main.Scripts;
using Tests.Start;
using UnityEngine;
using Xunit;

namespace Tests.Main.Jobs
{
    // The jobs of a standard game, played on MainScene started on its own (as the run starts it)
    // by issuing the commands a player's clicks issue.
    [Collection("Engine")]
    public class GameJobsTests : StartedGame
    {
        // A sector from a fixed seed, as the menu's standard game gives one.
        public GameJobsTests() : base(777)
        {
        }

        /// <summary>
        /// These are expression-bodied, so each access looks the instance up again in whatever
        /// world G.World is at that moment. They are not cached, so they still work after a test
        /// loads a new scene.
        /// </summary>
        private static Empire Empire => G.World.Only<Empire>();
        private static CommandIssuer Commands => G.World.Only<CommandIssuer>();

        internal static void Issue(ICommand command)
        {
            // Issue returns false when the command is refused, and the command's ToString then
            // becomes the failure message.
            Assert.True(Commands.Issue(command), command.ToString());
            // Five frames give the command's effects time to land before callers assert on them.
            EngineHost.RunFrames(5);
        }

        /// <summary>
        /// A planet fits only while it has no industry and the industry kind lists the planet's
        /// kind among the kinds it is available on.
        /// </summary>
        private static bool Fits(Planet planet, string industry)
            => planet.Industry == null && IndustryKind.All[industry].AvailableOn.Contains(planet.Kind.TypedID);

        /// <summary>Colonizes the planet given, or else the free planet nearest the start that the
        /// industry may settle, or else any free planet with any industry that fits it.</summary>
        internal static Planet Colonize(string industry, Planet planet = null)
        {
            // With a null industry, a planet qualifies if any industry kind fits it. Ordering by
            // Position.magnitude picks the planet nearest the origin; for example, planets at
            // distances 3 and 1.5 give the 1.5 one. First throws when no planet qualifies.
            planet ??= G.World.All<Planet>().Where(p => industry == null ? IndustryKind.All.Keys.Any(i => Fits(p, i)) : Fits(p, industry))
                .OrderBy(p => p.Position.magnitude).First();
            // The first industry key that fits the chosen planet is used. If the caller passed a
            // planet that fits none, First throws here.
            industry ??= IndustryKind.All.Keys.First(i => Fits(planet, i));
            Issue(new ExecuteAction(new NodeAction(planet, new ColonizeActionSpec(IndustryKind.All[industry]))));
            // A set Industry confirms that the colonize action really settled the planet.
            Assert.NotNull(planet.Industry);
            return planet;
        }

        /// <summary>A farm and a research colony on two of the free planets.</summary>
        private static (Planet farm, Planet lab) ColonizeFarmAndLab()
        {
            var planets = G.World.All<Planet>().ToList();
            // Pairs every planet with every planet and takes the first ordered pair of two
            // different planets where the first fits farming and the second fits research. The
            // order of All<Planet> decides which pair wins, and First throws if no such pair
            // exists.
            var (farm, lab) = planets.SelectMany(f => planets.Select(l => (f, l)))
                .First(pair => pair.f != pair.l && Fits(pair.f, "farming") && Fits(pair.l, "research"));
            // Tuple elements are evaluated left to right, so the farm is colonized before the lab.
            return (Colonize("farming", farm), Colonize("research", lab));
        }

        internal static void SkipYear()
        {
            // The year is captured before the skip. RunUntil waits up to 600 frames for it to
            // change, but its result is ignored, so a timeout shows up as the year-plus-one
            // assertion failing.
            var year = Empire.Time.Date.Year;
            Issue(new SkipToNextTurn(G.World));
            Frames.RunUntil(() => Empire.Time.Date.Year != year, 600);
            Assert.Equal(year + 1, Empire.Time.Date.Year);
        }

        [Fact]
        public void AResearchColonyHostsProbesAndClearsTheFogAroundItDiscoveringSignalsAndTheRip()
        {
            // The start leaves the sector's rim in the fog: signals there are still hidden.
            var map = G.World.Only<Slipways.Main.Things.Maps.Map>();
            // At the start, the rip named "outer" has no spawned segments; the discovery at the
            // end of the test is what spawns them.
            var rips = G.World.Only<Slipways.Main.Things.Rips.N.RipManager>();
            Assert.NotEmpty(map.Signals);
            Assert.Empty(rips.SpawnedSegmentsFor(rips.RipByName("outer")));

            // The research colony nearest the rip at the sector's eastern rim.
            var lab = Colonize("research", G.World.All<Planet>().Where(p => Fits(p, "research"))
                .OrderBy(p => (p.Position - RipMiddle).magnitude).First());
            // Two hundred frames let the colony's fog clearing and signal discovery run.
            EngineHost.RunFrames(200);

            // The lab hosts probes and reveals every signal within its discovery radius.
            Assert.True(lab.CanHostProbes);
            Assert.True(lab.DiscoveryRadius > 0);
            // Subtracting 0.1 from the radius leaves out signals lying on the radius's edge, where
            // discovery may go either way.
            Assert.DoesNotContain(map.Signals, s => (s.Position - lab.Position).magnitude < lab.DiscoveryRadius - 0.1f);

            // Fog cleared over the rip discovers it.
            G.World.Add(new Slipways.Main.Things.Fogs.CircularFogRemover(RipMiddle, 2f));
            // The remover, of radius 2 and centred on RipMiddle, clears fog over the rip; the
            // frames let the rip manager spawn the rip's segments.
            EngineHost.RunFrames(200);
            Assert.NotEmpty(rips.SpawnedSegmentsFor(rips.RipByName("outer")));
        }

        [Fact]
        public void UndoingTheColonyWhoseFogClearingRevealedTheRipHidesItAllAndItIsRevealedWholeAgain()
        {
            // The joint at the rip's end, where it turns into its branch.
            var ripEnd = new Vector2(7.5f, 2.5f);
            // The research colony closest to the rip's end joint, so that clearing fog there
            // reveals segments including the joint.
            Colonize("research", G.World.All<Planet>().Where(p => Fits(p, "research"))
                .OrderBy(p => (p.Position - ripEnd).magnitude).First());
            // Read right after colonizing, so it is the colonize command. Passing it to
            // DiscoverSignals ties the discovery to that command, which is why undoing the command
            // also hides the segments.
            var colonize = Commands.LastExplicitCommand;
            G.World.Only<Slipways.Main.Things.Maps.Map>().DiscoverSignals(
                new Slipways.Main.Things.Fogs.CircularFogRemover(ripEnd, 2f), ripEnd, 2f, colonize);
            // The revealed count is kept so the later re-reveal can be compared with it.
            var revealed = G.World.All<Slipways.Main.Things.Rips.RipSegment>().Count();
            Assert.Contains(G.World.All<Slipways.Main.Things.Rips.RipSegment>(), s => s.SegmentKind == Slipways.Main.Things.Rips.RipMeshKind.Joint);

            // The undo key takes the colony back, and every segment and joint it revealed with it.
            Assert.True(Commands.AttemptUndo());
            // The undo plays out over frames; the last explicit command changing marks it as done.
            Assert.True(Frames.RunUntil(() => Commands.LastExplicitCommand != colonize, 300));
            Assert.Empty(G.World.All<Slipways.Main.Things.Rips.RipSegment>());

            // This remover is tied to no command, so what it reveals stays; the wait then requires
            // the same segment count as the first reveal.
            G.World.Add(new Slipways.Main.Things.Fogs.CircularFogRemover(ripEnd, 2f));
            Assert.True(Frames.RunUntil(() => G.World.All<Slipways.Main.Things.Rips.RipSegment>().Count() == revealed, 600));
        }

        /// <summary>The middle of the scenario's rip, at the sector's eastern rim.</summary>
        private static readonly Vector2 RipMiddle = new Vector2(7.25f, -1f);

        [Fact]
        public void AFreePlanetsBeaconActionStartsAPickAndMarksThePlanetPicked()
        {
            // Any planet still free of industry.
            var planet = G.World.All<Planet>().First(p => p.Industry == null);
            ActionJobsTests.Take(planet, "beacon");

            var pick = G.World.Only<Slipways.Main.Things.ModalOps.Specific.SelectNodeModalOp>();
            var target = pick.EligibleNodes.First();
            // The planet that started the beacon pick is not among the nodes it may pick.
            Assert.DoesNotContain(planet, pick.EligibleNodes);
            // Picking the target finishes the op; the frames let it be discarded and the marker be
            // added.
            pick.Pick(target);
            EngineHost.RunFrames(5);

            Assert.True(pick.WasDiscarded);
            Assert.True(target.CustomData.Has("beacon"));
            Assert.True(((Node)target).HasElement<Slipways.Main.Things.Nodes.Markers.NodeMarker>());
        }

        [Fact]
        public void ScienceEarnedOverTheYearsInventsATechAndItsEffectApplies()
        {
            // Whichever of the two techs comes first among the unlocked ones. The constant read
            // below follows from that choice.
            var tech = Empire.Technology.AllUnlocked.First(t => t.Kind.ID == "long_slipways" || t.Kind.ID == "cheap_relays");
            var constant = tech.Kind.ID == "long_slipways" ? "slipway.range" : "structure.relay.cost.$";
            var constants = G.World.Only<ConstantRegistry>();
            // Read with the same fallback argument before and after, so the two readings compare
            // like with like.
            var before = constants.Float(constant, 10f);
            // The tech is unaffordable at the start, so the skipped years below are what pay for
            // it.
            Assert.False(tech.CanBeInvented());

            // The empire's own scientists earn science each year until the tech is affordable.
            for (int year = 0; year < 30 && !tech.CanBeInvented(); year++) SkipYear();
            // Up to 30 years are skipped, stopping once the tech can be invented.
            Assert.True(tech.CanBeInvented());
            var science = Empire.Stock.Science;
            Issue(new InventTech(G.World, tech));

            Assert.True(tech.IsInvented);
            // Inventing deducts exactly the tech's current cost from science.
            Assert.Equal(science - tech.CurrentCost.Amount, Empire.Stock.Science);
            Assert.NotEqual(before, constants.Float(constant, 10f));
        }

        [Fact]
        public void SurveysAskedByACouncilMembersQuestRaiseItsLevelAndPayItsReward()
        {
            // Each council member whose race asks for surveys has the quest.
            var members = Empire.Quests.ActiveQuests.Select(q => q.Member).ToList();
            Assert.NotEmpty(members);
            // The goal is the first step of the survey quest's progression.
            var goal = Slipways.Main.Empires.Quests.QuestKind.All["survey"].Progression[0];
            var planets = G.World.All<Planet>().Where(p => p.Industry == null).Take(goal).ToList();
            // Take stops short when there are fewer free planets than the goal, and this check
            // catches that.
            Assert.Equal(goal, planets.Count);
            var cash = Empire.Stock.Cash;

            // One survey on each of the goal's planets, each issued as its own command.
            foreach (var planet in planets) Issue(new ExecuteAction(planet, "survey"));

            // Worked example: with a goal of 3 and two members, cash ends at cash − 6 + 20.
            Assert.All(members, m => Assert.Equal(1, m.SatisfactionLevel));
            // Each survey costs 2; each member's level-1 reward pays 10.
            Assert.Equal(cash - 2 * goal + 10 * members.Count, Empire.Stock.Cash);
        }

        /// <summary>Skips years until the scenario ends, then proceeds from the end screen (whose
        /// breakdown lists the score's rows) as its button does; returns the run records written.</summary>
        private (bool defeat, int stars, string[] runs) PlayToTheEndAndProceed(int years)
        {
            // Stops early once a GameEnd exists; each skipped year also waits up to 300 frames for
            // the end to appear.
            for (int year = 0; year < years && G.World.Any<GameEnd>() == null; year++)
            {
                SkipYear();
                Frames.RunUntil(() => G.World.Any<GameEnd>() != null, 300);
            }
            var end = G.World.Any<GameEnd>();
            Assert.NotNull(end);
            // The title and description of every scoring rule that yields a score, flattened into
            // one list of texts.
            var rows = Empire.Scoring.ScoringRules.Select(r => r.GetScore()).Where(s => s != null)
                .SelectMany(s => new[] { (string)s.Title, s.Description }).ToArray();
            Assert.NotEmpty(rows);
            // Waits until every row text appears somewhere in the end view. On failure, the
            // message lists the view's non-empty texts.
            Assert.True(Frames.RunUntil(() => rows.All(Texts(end.View<VGameEnd>()).Contains)), string.Join(" / ", Texts(end.View<VGameEnd>()).Where(t => t != "")));
            // The rank is read before leaving the scene.
            var stars = Empire.Scoring.GetRank();
            // The current root is kept so the scene change can be detected.
            var game = G.SceneRoot;
            end.View<VGameEnd>().PerformAction("proceed");
            // The program returns to the menu's scene.
            Frames.RunUntil(() => G.SceneRoot != game && G.SceneRoot.SetupFinishedWithNoErrors, 2000);
            Assert.IsType<Slipways.Toplevel.Preps.PreparationScene>(G.SceneRoot);
            var runs = Path.Combine(_persistent, "saves", "runs", "standard");
            // A missing folder gives an empty array, so callers' Assert.Single fails instead of
            // throwing on the directory.
            return (end.Result.Defeat, stars, Directory.Exists(runs) ? Directory.GetFiles(runs) : new string[0]);
        }

        /// <summary>
        /// Passing true includes inactive children; a null view yields no texts.
        /// </summary>
        private static string[] Texts(Component view) => view == null ? new string[0]
            : view.GetComponentsInChildren<TMPro.TMP_Text>(true).Select(t => t.text).ToArray();

        [Fact]
        public void TheInformationTabOpensOnTheScoringPageWhoseBigScoreReadsTheTotalAndShowsItsRankTooltip()
        {
            Colonize(null);
            // i opens the information tab at its first page.
            _keyboard.Type("i");
            Slipways.Main.Stats.BlkHVBigScore bigScore = null;
            // SingleOrDefault throws if more than one big score exists, so the loop also requires
            // that exactly one appears.
            Assert.True(Frames.RunUntil(() => (bigScore = UnityEngine.Object.FindObjectsOfType<Slipways.Main.Stats.BlkHVBigScore>().SingleOrDefault()) != null));
            var (score, rank) = Empire.Scoring.GetTotals();
            Assert.StartsWith("TOTAL SCORE\n", bigScore.scoreText.text);
            Assert.Contains(score.ToString(), bigScore.scoreText.text);
            // The rank's name must appear in the tooltip shown when pointing at the big score.
            Assert.Contains(ActionJobsTests.TooltipPointingAt(bigScore), t => t.Contains(Empire.Scoring.RankName(rank)));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void TheYearsRunningOutLoseTheGameWhichIsRecorded()
        {
            // Twenty years at most; the game is expected to run out of years before then.
            var (defeat, _, runs) = PlayToTheEndAndProceed(20);

            Assert.True(defeat);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
            // Assert.Single requires exactly one run record to have been written.
            var record = Slipways.Main.RunResults.RunRecord.LoadFrom(Assert.Single(runs));
            Assert.Equal("loss", record.outcome);
            Assert.Contains(record.log, e => e.EntryType == "LogDefeat");
            Assert.Contains(record.log, e => e.EntryType == "LogRacePicked");
            // The odometer counted the finished game.
            Assert.Contains("GamesFinished", File.ReadAllText(Path.Combine(_persistent, "saves", "odo.json")));
        }

        [Fact]
        public void TwoColoniesJoinedByASlipwayEarnIncomeAndScienceAfterAYear()
        {
            var (farm, lab) = ColonizeFarmAndLab();
            // A slipway joining the farm to the lab, so that food can flow between them.
            Issue(new BuildConnection(G.World, farm, lab, G.World.Only<ConnectionKinds>().Slipway));
            var cash = Empire.Stock.Cash;
            var science = Empire.Stock.Science;

            SkipYear();

            // Food exported to the lab pays more than the two colonies' upkeep; the lab and the
            // empire's own scientists earn science.
            Assert.True(Empire.Stock.Cash > cash, $"{cash} -> {Empire.Stock.Cash}");
            // The science gain must be at least 2 over the year.
            Assert.True(Empire.Stock.Science >= science + 2, $"{science} -> {Empire.Stock.Science}");
        }

        [Fact]
        public void TheHudReadsTheGamesCashAndYearAndTheirChangeAfterAYear()
        {
            // Exactly one resources HUD must exist.
            var hud = UnityEngine.Object.FindObjectsOfType<Slipways.Main.Empires.Views.VResourcesHUD>().Single();
            Colonize(null);
            var cash = Empire.Stock.Cash;
            // The HUD shows cash in the shortened form ShortenedNumber gives.
            Assert.Equal(cash.ShortenedNumber(), hud.cashView.text.text);
            Assert.EndsWith(" " + Empire.Time.Date.Year, hud.dateView.text.text);

            SkipYear();

            // Cash must change over the year, so the later equality shows that the HUD refreshed.
            Assert.NotEqual(cash, Empire.Stock.Cash);
            Assert.Equal(Empire.Stock.Cash.ShortenedNumber(), hud.cashView.text.text);
            Assert.EndsWith(" " + Empire.Time.Date.Year, hud.dateView.text.text);
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
        }

        [Fact]
        public void TheSecondColonysEventOffersChoicesAndAChoiceTakesEffect()
        {
            Colonize(null);
            Colonize(null);
            // The second colony tells the standard game's goal too.
            Assert.True(G.World.Only<Slipways.Main.Empires.Messages.Messaging>().IsMessageShowing("goal_message"));
            // The second colony leaves a scripted event op in the world.
            var op = G.World.Only<ScriptedEventOp>();
            var cash = Empire.Stock.Cash;
            var science = Empire.Stock.Science;
            // The first choice that has any effects.
            var salvage = op.Event.Choices.First(c => c.Effects.Count > 0);
            Assert.True(salvage.IsAvailable && !salvage.IsLocked);

            op.Select(salvage);
            EngineHost.RunFrames(5);

            Assert.True(op.WasDiscarded);
            // This choice costs 5 cash and grants 3 science.
            Assert.Equal(cash - 5, Empire.Stock.Cash);
            Assert.Equal(science + 3, Empire.Stock.Science);
        }

        [Fact]
        public void SettlingTheSectorAndInventingATechWinsAScoredGameWithItsRecordAndAchievement()
        {
            var (farm, lab) = ColonizeFarmAndLab();
            var op = G.World.Only<ScriptedEventOp>();
            // The event op left by the second colony is answered with its first choice that has
            // effects.
            op.Select(op.Event.Choices.First(c => c.Effects.Count > 0));
            Issue(new BuildConnection(G.World, farm, lab, G.World.Only<ConnectionKinds>().Slipway));
            Colonize(null);
            // The first unlocked tech, skipped toward for up to 10 years before it is invented.
            var tech = Empire.Technology.AllUnlocked.First();
            for (int year = 0; year < 10 && !tech.CanBeInvented(); year++) SkipYear();
            Issue(new InventTech(G.World, tech));

            // The finished game is kept, as a ranked game keeps it.
            Empire.GameConfig.FinalSaveName = "final";
            // Two more years at most before the game is expected to end in a win.
            var (defeat, stars, runs) = PlayToTheEndAndProceed(2);

            Assert.False(defeat);
            // The finished game opens in preview at its end screen, with its run's timeline.
            G.World.Only<Slipways.Main.Persistence.SavingLoading>().LoadFrom(Slipways.Main.Persistence.SavingLoading.PathForSaveName("standard/final"),
                new System.Collections.Generic.Dictionary<string, object> { ["previewMode"] = true });
            // Loading the preview rebuilds the scene; up to 3000 frames for its timeline to
            // appear, and 60 more for its points to fill.
            Frames.RunUntil(() => G.World.Any<Slipways.Main.Gamelogs.Views.UIMGameLogTimeline>() != null, 3000);
            EngineHost.RunFrames(60);
            Assert.True(G.World.Only<Slipways.Toplevel.Governing.IGameGovernor>().GameConfig.PreviewMode);
            Assert.Contains(G.World.Only<Slipways.Main.Gamelogs.Views.UIMGameLogTimeline>().Points, p => p.LLabel.StartsWith("Won with"));
            Assert.True(_exceptions.Count == 0, string.Join("\n", _exceptions.Distinct()));
            Assert.True(stars >= 1, $"{stars} stars");
            var record = Slipways.Main.RunResults.RunRecord.LoadFrom(Assert.Single(runs));
            Assert.Equal("win", record.outcome);
            // The recorded score must reach at least 2400.
            Assert.True(record.score >= 2400, $"score {record.score}");
            Assert.Contains("first_win", File.ReadAllText(Path.Combine(_persistent, "saves", "achievements.json")));
        }
    }
}
