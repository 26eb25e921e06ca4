using System;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Seeds;
using Slipways.General.Platforms;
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
    public class GameJobsTests : IDisposable
    {
        private readonly string _savedDirectory = Environment.CurrentDirectory;
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));

        private readonly Keyboard _keyboard = new Keyboard();

        public GameJobsTests()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            EngineHost.Setup(_keyboard);
            PlatformDependent.PreparePaths();
            // A random sector, as the menu's standard game gives.
            var config = new GameConfig
            {
                Difficulty = new("challenging"),
                NecessaryPackages = { "modes/standard-scenario" },
                SaveVersion = 3,
                Sector = new SectorSpec(777),
            };
            config.ScriptsVersion = ScriptVersions.ProperForSeedVersion(config.Sector.SeedVersion);
            SceneRoot.Launch("MainScene", config);
            EngineHost.RunFrame();
            for (int frame = 0; frame < 20000 && !(G.SceneRoot?.SetupFinishedWithNoErrors ?? false); frame++)
            {
                EngineHost.RunFrame();
                if (frame > 100) System.Threading.Thread.Sleep(1);
            }
            Assert.True(G.SceneRoot.SetupFinishedWithNoErrors);
            EngineHost.RunFrames(10);
        }

        public void Dispose()
        {
            _keyboard.Keys.Add(-1);
            Environment.CurrentDirectory = _savedDirectory;
            if (Directory.Exists(_persistent)) Directory.Delete(_persistent, true);
        }

        private static Empire Empire => G.World.Only<Empire>();
        private static CommandIssuer Commands => G.World.Only<CommandIssuer>();

        private static void Issue(ICommand command)
        {
            Assert.True(Commands.Issue(command), command.ToString());
            EngineHost.RunFrames(5);
        }

        private static Planet Colonize(string industry, params string[] planetKinds)
        {
            var planet = G.World.All<Planet>()
                .Where(p => p.Industry == null && planetKinds.Contains(p.Kind.ID))
                .OrderBy(p => p.Position.magnitude).First();
            Issue(new ExecuteAction(new NodeAction(planet, new ColonizeActionSpec(IndustryKind.All[industry]))));
            Assert.NotNull(planet.Industry);
            return planet;
        }

        private static void SkipYear()
        {
            var year = Empire.Time.Date.Year;
            Issue(new SkipToNextTurn(G.World));
            for (int frame = 0; frame < 600 && Empire.Time.Date.Year == year; frame++) EngineHost.RunFrame();
            Assert.Equal(year + 1, Empire.Time.Date.Year);
        }

        [Fact]
        public void AProbeLaunchedFromTheWormholeDiscoversAPlanetBeyondTheFog()
        {
            // The fog the wormhole leaves: signals stay hidden, and a planet's signal outside the
            // surveyed start shows as a potential.
            Assert.NotEmpty(G.World.Only<Slipways.Main.Things.Maps.Map>().Signals);
            var wormhole = G.World.Only<Wormhole>();
            var constants = G.World.Only<ConstantRegistry>();
            var target = G.World.All<Potential>()
                .Where(p => p.Signal.Contents.StartsWith("planet.")
                            && (p.Position - wormhole.Position).magnitude <= constants.Distance("probe.range"))
                .OrderBy(p => p.Position.magnitude).First();
            var planets = G.World.All<Planet>().Count();
            var cash = Empire.Stock.Cash;

            Issue(new LaunchProbe(G.World, wormhole, target.Position, constants.Distance("probe.radius"), new[] { target }));
            for (int frame = 0; frame < 1200 && G.World.All<Planet>().Count() == planets; frame++) EngineHost.RunFrame();

            Assert.Equal(planets + 1, G.World.All<Planet>().Count());
            Assert.True(target.WasDiscarded);
            Assert.Equal(cash - constants.Int("probe.cost.$"), Empire.Stock.Cash);
        }

        [Fact]
        public void ScienceEarnedOverTheYearsInventsATechAndItsEffectApplies()
        {
            var tech = Empire.Technology.AllUnlocked.First(t => t.Kind.ID == "long_slipways" || t.Kind.ID == "cheap_relays");
            var constant = tech.Kind.ID == "long_slipways" ? "slipway.range" : "structure.relay.cost.$";
            var constants = G.World.Only<ConstantRegistry>();
            var before = constants.Float(constant, 10f);
            Assert.False(tech.CanBeInvented());

            // The empire's own scientists earn science each year until the tech is affordable.
            for (int year = 0; year < 30 && !tech.CanBeInvented(); year++) SkipYear();
            Assert.True(tech.CanBeInvented());
            var science = Empire.Stock.Science;
            Issue(new InventTech(G.World, tech));

            Assert.True(tech.IsInvented);
            Assert.Equal(science - tech.CurrentCost.Amount, Empire.Stock.Science);
            Assert.NotEqual(before, constants.Float(constant, 10f));
        }

        [Fact]
        public void SurveysAskedByACouncilMembersQuestRaiseItsLevelAndPayItsReward()
        {
            var quest = Empire.Quests.ActiveQuests.First();
            var member = quest.Member;
            var goal = Slipways.Main.Empires.Quests.QuestKind.All["survey"].Progression[0];
            var planets = G.World.All<Planet>().Where(p => p.Industry == null).Take(goal).ToList();
            Assert.Equal(goal, planets.Count);
            var cash = Empire.Stock.Cash;

            foreach (var planet in planets) Issue(new ExecuteAction(planet, "survey"));

            Assert.Equal(1, member.SatisfactionLevel);
            // Each survey costs 2; the level-1 reward pays 10.
            Assert.Equal(cash - 2 * goal + 10, Empire.Stock.Cash);
        }

        /// <summary>Skips years until the scenario ends, then proceeds from the end screen as its
        /// button does; returns the run records written.</summary>
        private (bool defeat, int stars, string[] runs) PlayToTheEndAndProceed(int years)
        {
            for (int year = 0; year < years && G.World.Any<GameEnd>() == null; year++)
            {
                SkipYear();
                for (int frame = 0; frame < 300 && G.World.Any<GameEnd>() == null; frame++) EngineHost.RunFrame();
            }
            var end = G.World.Any<GameEnd>();
            Assert.NotNull(end);
            var stars = Empire.Scoring.GetRank();
            end.View<VGameEnd>().PerformAction("proceed");
            EngineHost.RunFrames(10);
            var runs = Path.Combine(_persistent, "saves", "runs", "standard");
            return (end.Result.Defeat, stars, Directory.Exists(runs) ? Directory.GetFiles(runs) : new string[0]);
        }

        [Fact]
        public void TheYearsRunningOutLoseTheGameWhichIsRecorded()
        {
            var (defeat, _, runs) = PlayToTheEndAndProceed(20);

            Assert.True(defeat);
            var record = Slipways.Main.RunResults.RunRecord.LoadFrom(Assert.Single(runs));
            Assert.Equal("loss", record.outcome);
            Assert.Contains(record.log, e => e.EntryType == "LogDefeat");
            Assert.Contains(record.log, e => e.EntryType == "LogRacePicked");
            // The odometer counted the finished game.
            Assert.Contains("GamesFinished", File.ReadAllText(Path.Combine(_persistent, "saves", "odo.json")));
        }

        [Fact(Skip = "Blocked by issue 18 item 1: the first colony's event window (BEventChoice.cs:68) and the slipway's view (VSlipway.cs:81) throw on blank prefabs")]
        public void TwoColoniesJoinedByASlipwayEarnIncomeAndScienceAfterAYear()
        {
            var farm = Colonize("farming", "verdant", "arid");
            var lab = Colonize("research", "frozen", "verdant");
            Issue(new BuildConnection(G.World, farm, lab, G.World.Only<ConnectionKinds>().Slipway));
            var cash = Empire.Stock.Cash;
            var science = Empire.Stock.Science;

            SkipYear();

            // Food exported to the lab pays more than the two colonies' upkeep; the lab and the
            // empire's own scientists earn science.
            Assert.True(Empire.Stock.Cash > cash, $"{cash} -> {Empire.Stock.Cash}");
            Assert.True(Empire.Stock.Science >= science + 2, $"{science} -> {Empire.Stock.Science}");
        }
        [Fact(Skip = "Blocked by issue 18 item 1: the event window's choice block (BEventChoice.cs:68) throws on its blank prefab")]
        public void TheFirstColonysEventOffersChoicesAndAChoiceTakesEffect()
        {
            Colonize("farming", "verdant", "arid");
            var op = G.World.Only<ScriptedEventOp>();
            var cash = Empire.Stock.Cash;
            var science = Empire.Stock.Science;
            var salvage = op.Event.Choices.First(c => c.Effects.Count > 0);
            Assert.True(salvage.IsAvailable && !salvage.IsLocked);

            op.Select(salvage);
            EngineHost.RunFrames(5);

            Assert.True(op.WasDiscarded);
            Assert.Equal(cash - 5, Empire.Stock.Cash);
            Assert.Equal(science + 3, Empire.Stock.Science);
        }

        [Fact(Skip = "Blocked by issue 18 item 1: the event window (BEventChoice.cs:68) and the slipway's view (VSlipway.cs:81) throw on blank prefabs")]
        public void SettlingTheSectorAndInventingATechWinsAScoredGameWithItsRecordAndAchievement()
        {
            var farm = Colonize("farming", "verdant", "arid");
            var op = G.World.Only<ScriptedEventOp>();
            op.Select(op.Event.Choices.First(c => c.Effects.Count > 0));
            var lab = Colonize("research", "frozen", "verdant");
            Issue(new BuildConnection(G.World, farm, lab, G.World.Only<ConnectionKinds>().Slipway));
            Colonize("mining", "arid", "frozen", "volcanic");
            var tech = Empire.Technology.AllUnlocked.First();
            for (int year = 0; year < 10 && !tech.CanBeInvented(); year++) SkipYear();
            Issue(new InventTech(G.World, tech));

            var (defeat, stars, runs) = PlayToTheEndAndProceed(2);

            Assert.False(defeat);
            Assert.True(stars >= 1, $"{stars} stars");
            var record = Slipways.Main.RunResults.RunRecord.LoadFrom(Assert.Single(runs));
            Assert.Equal("win", record.outcome);
            Assert.True(record.score >= 2400, $"score {record.score}");
            Assert.Contains("first_win", File.ReadAllText(Path.Combine(_persistent, "saves", "achievements.json")));
        }
    }
}
