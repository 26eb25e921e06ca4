using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Meve.Worlds.Scenes;
using Meve.Worlds.Views;
using Slipways.Debugging.Autocompletes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.GameData.Seeds;
using Slipways.General.Persistence;
using Slipways.General.Platforms;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires;
using Slipways.Main.Persistence;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Main.Things.Wormholes;
using Slipways.Toplevel.Governing;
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

        private readonly Keyboard _keyboard = new Keyboard();

        public MainSceneTests()
        {
            // Data/ is packed beside the test assembly (build/GameData.targets).
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            EngineHost.Setup(_keyboard);
            // As the first scene does, which these tests pass over.
            PlatformDependent.PreparePaths();
        }

        public void Dispose()
        {
            _keyboard.Keys.Add(-1);
            Environment.CurrentDirectory = _savedDirectory;
            if (Directory.Exists(_persistent)) Directory.Delete(_persistent, true);
        }

        internal static GameConfig ConfigWithSeed(long seed)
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

        /// <summary>Runs frames until the scene that is loading has finished its setup (generation
        /// runs on a worker thread, which the frame loop does not wait for).</summary>
        internal static void RunUntilSetUp()
        {
            EngineHost.RunFrame();
            Assert.True(Frames.RunUntil(() => G.SceneRoot?.SetupFinishedWithNoErrors ?? false, 20000));
            EngineHost.RunFrames(10);
        }

        /// <summary>Starts MainScene and runs frames until its setup is finished; returns the sector's
        /// signals as (position, size, contents, seed) and its planets as (name, kind, position), in order.</summary>
        private static string[] GenerateSector(long seed)
        {
            SceneRoot.Launch("MainScene", ConfigWithSeed(seed));
            RunUntilSetUp();
            var map = G.World.Only<Map>();
            Assert.Equal(seed, G.World.Only<Empire>().GameConfig.Sector.GameSeed);
            // The sector: the signals still hidden, those already shown as potentials, and the planets.
            var signals = map.Signals.Concat(G.World.All<Potential>().Select(p => p.Signal));
            return signals.Select(s => $"{s.Position} {s.Size} {s.Contents} {s.Seed}")
                .Concat(G.World.All<Planet>().Select(p => $"{p.Name} {p.Kind.ID} {p.Position}"))
                .OrderBy(s => s, StringComparer.Ordinal).ToArray();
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
        public void TheAutosaveRestoresTheSameModels()
        {
            GenerateSector(4242);
            var autosave = G.World.Only<SavingLoading>().AutosavePath;
            Assert.False(File.Exists(autosave));

            // The player skips a year (Return); the change is saved at the frame's end.
            var startDate = G.World.Only<Empire>().Time.Date;
            _keyboard.Press("\n", () => File.Exists(autosave + ".info"), 2000);
            Assert.True(File.Exists(autosave));
            Assert.NotEqual(startDate, G.World.Only<Empire>().Time.Date);
            var saved = GameModels();

            // As -load does.
            var before = G.SceneRoot;
            G.World.Only<SavingLoading>().LoadFrom(autosave);
            Frames.RunUntil(() => G.SceneRoot != before, 100);
            RunUntilSetUp();

            Assert.NotSame(before, G.SceneRoot);
            Assert.Equal(saved, GameModels());

            // The loaded game is stored as the last played, and its bag's file is let go once
            // read and written, so the next write can open it.
            var selections = SavedBag.LoadOrCreate(G.World, "selections");
            Assert.Equal(autosave, SavingLoading.PathForSaveName(selections.Get<string>("last_save", null)));
            selections.SaveToDisk();
            using (File.Open(SavedBag.FilePath("selections"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        /// <summary>Types the keys, then runs frames until the condition holds (or a limit).</summary>
        private void Type(string keys, Func<bool> until) => _keyboard.Press(keys, until, 3000);

        [Fact]
        public void InDeveloperModePOpensTheCommandPalette()
        {
            // The developer mode mod, installed and active as the mod list keeps it.
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "devmode"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "devmode", "mod.pkg.py"), "name = \"Developer mode\"\ncontents = []\n");
            File.WriteAllText(Path.Combine(_persistent, "mods.json"), "{\"modOrder\": [\"mods/devmode/mod\"], \"activeIds\": [\"mods/devmode/mod\"]}");
            GenerateSector(99);
            var views = G.Services.Get<ViewSystem>();

            Type("p", () => views.HeadlessViews<HVAutocomplete>().Any());

            Assert.Single(views.HeadlessViews<HVAutocomplete>());
            Assert.Equal(true, G.World.Only<IGameGovernor>().CustomData.Get("tweaks"));
        }

        [Fact]
        public void F8WritesABugReport()
        {
            var home = Path.Combine(_persistent, "home");
            Directory.CreateDirectory(home);
            var savedHome = Environment.GetEnvironmentVariable("HOME");
            Environment.SetEnvironmentVariable("HOME", home);
            try
            {
                GenerateSector(98);

                Type("{F8}", () => Directory.GetFiles(home, "*.zip", SearchOption.AllDirectories).Any());
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", savedHome);
            }

            using var report = ZipFile.OpenRead(Directory.GetFiles(home, "*.zip", SearchOption.AllDirectories).Single());
            using var stack = new StreamReader(report.GetEntry("stack.txt").Open());
            Assert.Contains("Manual bug report", stack.ReadToEnd());
            Assert.NotNull(report.GetEntry("screenshot.jpg"));
        }

        [Fact]
        public void ACutShortAutosaveIsRestoredFromItsBackup()
        {
            GenerateSector(4343);
            var autosave = G.World.Only<SavingLoading>().AutosavePath;
            // Two years skipped: the second autosave keeps the first as its backup.
            Type("\n", () => File.Exists(autosave + ".info"));
            var firstSave = GameModels();
            Type("\n", () => File.Exists(autosave + ".info.bak"));
            Assert.True(File.Exists(autosave + ".bak"));
            Assert.NotEqual(firstSave, GameModels());

            // The save is cut short, as by a crash while writing it; Continue loads the autosave.
            var text = File.ReadAllText(autosave);
            File.WriteAllText(autosave, text.Substring(0, text.Length / 2));
            var before = G.SceneRoot;
            G.World.Only<SavingLoading>().LoadFromAutosave();
            Frames.RunUntil(() => G.SceneRoot != before, 100);
            RunUntilSetUp();

            Assert.Equal(firstSave, GameModels());

            // A save that cannot be read and has no backup fails to load, and says so.
            Assert.Throws<FileNotFoundException>(() => G.World.Only<SavingLoading>().LoadFrom(autosave + ".gone"));
        }

        /// <summary>The game's state: the date, the planets, the potentials and the signals, by id.</summary>
        private static string[] GameModels() => G.World.All<Planet>().Select(p => $"{p} {p.Position}")
            .Concat(G.World.All<Potential>().Select(p => $"{p} {p.Signal.Position} {p.Signal.Contents}"))
            .Concat(G.World.Only<Map>().Signals.Select(s => $"{s.Position} {s.Contents}"))
            .Append(G.World.Only<Empire>().Time.Date.ToString())
            .OrderBy(s => s, StringComparer.Ordinal).ToArray();

        [Fact]
        public void ALaunchedProbeFliesToItsTargetAndDiscoversANode()
        {
            GenerateSector(4242);
            // The start's wormhole hosts probes; the target is the nearest planet signal in its range,
            // launched at as a planned probe issues it.
            var wormhole = G.World.Only<Wormhole>();
            var potential = G.World.All<Potential>().Where(p => p.Signal.Contents.StartsWith("planet."))
                .OrderBy(p => (p.Position - wormhole.Position).sqrMagnitude).First();
            Assert.True(G.World.Only<CommandIssuer>().Issue(new LaunchProbe(G.World, wormhole, potential.Position, 1f, new[] { potential })));

            Frames.RunUntil(() => potential.WasDiscarded, 600);
            Assert.True(potential.WasDiscarded);
            Assert.Contains(G.World.All<Planet>(), p => p.Position == potential.Position);
        }

        [Fact]
        public void TheSectorComesFromTheSheets()
        {
            var signals = GenerateSector(777).Where(s => s.StartsWith("(")).ToArray();

            // modes/standard-scenario's weights: each signal is a planet kind or nothing.
            Assert.All(signals, s => Assert.True(s.Contains(" planet.") || s.Contains(" nothing "), s));
            Assert.Contains(signals, s => s.Contains(" planet."));
            // The planets shown at the start: a root from "Planet Names", with a numeral unless the
            // root has a space.
            var planets = G.World.All<Planet>().ToList();
            Assert.NotEmpty(planets);
            Assert.All(planets, p => Assert.Contains(p.NameRoot, PlanetName.AllList));
            Assert.All(planets, p => Assert.StartsWith(p.NameRoot.LName, p.Name));
        }
    }
}
