using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Modding.Mods;
using Slipways.General.UI.Paged;
using Slipways.Main;
using Slipways.Main.Things.Planets;
using Slipways.Menus.InteractivePages;
using Slipways.Toplevel.Preps;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Start
{
    // The engine stand-in's frame loop is one per process: tests that drive it share this collection.
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _exceptions = new List<string>();

        private void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || message.Contains("Exception")) _exceptions.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            EngineHost.RunFrame();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
        }

        private PagedUI StartToTheMainMenu(TextReader keyboard)
        {
            // The program's working folder holds Data/, which the build packs beside the tests.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            Application.logMessageReceived += Logged;
            EngineHost.Setup(keyboard);
            // As in a new process, no game setup is kept from an earlier start.
            GameSetupService.InvalidateSnapshots();

            EngineHost.LoadScene("InitializerScene");
            PagedUI menu = null;
            for (int frame = 0; frame < 600 && menu?.CurrentPage is not PageMainMenu; frame++)
            {
                EngineHost.RunFrame();
                menu = SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>();
            }
            return menu;
        }

        [Fact]
        public void TheStartReachesTheMainMenu()
        {
            var menu = StartToTheMainMenu(new StringReader(""));

            Assert.Empty(_exceptions);
            Assert.IsType<PageMainMenu>(menu?.CurrentPage);
        }

        [Fact]
        public void AModsLoadingErrorIsShownAtTheNextStartInDeveloperMode()
        {
            // Developer mode and a mod whose script fails, both active.
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "devmode"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "devmode", "mod.pkg.py"), "name = \"Developer mode\"\ncontents = []\n");
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "broken"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "broken", "mod.pkg.py"), "name = \"Broken\"\ncontents = [\"broken.py\"]\n");
            File.WriteAllText(Path.Combine(_persistent, "mods", "broken", "broken.py"), "raise Exception(\"broken on purpose\")\n");
            File.WriteAllText(Path.Combine(_persistent, "mods.json"), "{\"modOrder\": [\"mods/devmode/mod\", \"mods/broken/mod\"], \"activeIds\": [\"mods/devmode/mod\", \"mods/broken/mod\"]}");

            // The failing mod is disabled and the menu loaded again, reading its error back from mods.json.
            Assert.IsType<PageMainMenu>(StartToTheMainMenu(new StringReader(""))?.CurrentPage);

            var mods = G.World.Only<ModList>();
            Assert.True(mods.DeveloperMode);
            Assert.Equal(new[] { "mods/devmode/mod" }, mods.ActiveIdsInOrder);
            // The error the mod list window shows for it (ModList.ErrorFor is internal).
            var error = (ModLoadingError)typeof(ModList).GetMethod("ErrorFor", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(mods, new object[] { "mods/broken/mod" });
            Assert.Contains("broken on purpose", error?.ExceptionMessage);
        }

        [Fact]
        public void InDeveloperModeTheConsoleStartsANewGame()
        {
            // The developer mode mod, installed and active as the mod list keeps it.
            Directory.CreateDirectory(Path.Combine(_persistent, "mods", "devmode"));
            File.WriteAllText(Path.Combine(_persistent, "mods", "devmode", "mod.pkg.py"), "name = \"Developer mode\"\ncontents = []\n");
            File.WriteAllText(Path.Combine(_persistent, "mods.json"), "{\"modOrder\": [\"mods/devmode/mod\"], \"activeIds\": [\"mods/devmode/mod\"]}");
            var keyboard = new Keyboard();
            Assert.IsType<PageMainMenu>(StartToTheMainMenu(keyboard)?.CurrentPage);

            // ` opens the console; the line configures a standard game and starts it.
            foreach (var key in "`prep.Configuration.SetDifficulty(\"challenging\"); prep.Configuration.AddScenarioPackage(\"modes/standard-scenario\"); prep.Configuration.RandomizeSector({}); prep.StartScenario()\n")
                keyboard.Keys.Add(key);
            for (int frame = 0; frame < 20000 && !(SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors ?? false); frame++)
            {
                EngineHost.RunFrame();
                if (frame > 400) System.Threading.Thread.Sleep(1);
            }
            keyboard.Keys.Add(-1);

            Assert.Empty(_exceptions);
            Assert.True(SceneRoot.GetCurrentRoot<MainScene>()?.SetupFinishedWithNoErrors);
            Assert.NotEmpty(G.World.All<Planet>());
        }
    }
}
