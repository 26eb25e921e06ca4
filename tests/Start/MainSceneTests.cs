using System;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Seeds;
using Slipways.Main.Empires;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Potentials;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // MainScene started on its own, as the run starts it: the engine stand-in's frame loop is one
    // per process, so these share the engine collection.
    [Collection("Engine")]
    public class MainSceneTests : IDisposable
    {
        private readonly string _savedDirectory = Environment.CurrentDirectory;
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "mainscene-" + Guid.NewGuid().ToString("N"));

        public MainSceneTests()
        {
            // Data/ is packed beside the test assembly (build/GameData.targets).
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            EngineHost.Setup(new StringReader(""));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _savedDirectory;
            if (Directory.Exists(_persistent)) Directory.Delete(_persistent, true);
        }

        private static GameConfig ConfigWithSeed(long seed)
        {
            // As MainScene's default configuration, with a chosen sector seed.
            var config = new GameConfig
            {
                Difficulty = new("challenging"),
                NecessaryPackages = { "modes/standard-scenario" },
                SaveVersion = 3,
                Sector = new SectorSpec(seed),
            };
            config.ScriptsVersion = ScriptVersions.ProperForSeedVersion(config.Sector.SeedVersion);
            return config;
        }

        /// <summary>Starts MainScene and runs frames until its map is generated; returns the sector's
        /// signals as (position, size, contents, seed), in order.</summary>
        private static string[] GenerateSector(long seed)
        {
            SceneRoot.Launch("MainScene", ConfigWithSeed(seed));
            EngineHost.RunFrame();
            // Generation runs on a worker thread; the frame loop does not wait for it.
            for (int frame = 0; frame < 20000 && G.World?.Any<Map>()?.Signals == null; frame++)
            {
                EngineHost.RunFrame();
                if (frame > 100) System.Threading.Thread.Sleep(1);
            }
            EngineHost.RunFrames(10);
            var map = G.World.Only<Map>();
            Assert.NotNull(map.Signals);
            Assert.Equal(seed, G.World.Only<Empire>().GameConfig.Sector.GameSeed);
            // The sector: the signals still hidden and those already shown as potentials.
            var signals = map.Signals.Concat(G.World.All<Potential>().Select(p => p.Signal));
            return signals.Select(s => $"{s.Position} {s.Size} {s.Contents} {s.Seed}").OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void TheSameSeedGivesTheSameSector()
        {
            var first = GenerateSector(12345);
            var again = GenerateSector(12345);
            var other = GenerateSector(54321);

            Assert.NotEmpty(first);
            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void SignalsHoldTheScenarioContents()
        {
            var signals = GenerateSector(777);

            // modes/standard-scenario's weights: each signal is a planet kind or nothing.
            Assert.All(signals, s => Assert.True(s.Contains(" planet.") || s.Contains(" nothing "), s));
            Assert.Contains(signals, s => s.Contains(" planet."));
        }
    }
}
