using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UserConfiguration.Blocks;
using Slipways.General.UserConfiguration;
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
        [Fact]
        public void OnAPadTheSettingsWindowChangesASliderAndOkWritesTheSettings()
        {
            // As the -controller argument turns it on.
            FeatureFlags.ControllerSupport = true;
            try
            {
                var keyboard = new Keyboard();
                var menu = StartToTheMainMenu(keyboard);
                var settingsFile = Path.Combine(_persistent, "settings.json");
                Assert.False(File.Exists(settingsFile));

                // The Settings option, as its button's click runs it; then on the pad: down from the
                // language to the interface scale, one step right, and the OK button's shortcut.
                ((PageMainMenu)menu.CurrentPage).GenerateRawOptions().First(o => o?.Label.ToString() == "Settings").Callback();
                PadNavGroup window = null;
                for (int frame = 0; frame < 300 && window?.Owner is not VSettingsWindow; frame++)
                {
                    EngineHost.RunFrame();
                    window = G.World.Any<PadStack>()?.Top as PadNavGroup;
                }
                // The first press may only pick the default item (the language).
                for (int press = 0; press < 3 && window.Selected?.Owner is not BlkSlider; press++) Press(keyboard, "{Axis7:-1}");
                Press(keyboard, "{Axis6:1}");
                Press(keyboard, "{JoystickButton7}");
                keyboard.Keys.Add(-1);

                Assert.Empty(_exceptions);
                // One step of the scale's 5% steps up from 100%.
                Assert.Equal(1.05f, G.World.Only<UserSettings>().Get(SettingKinds.UIScale), 3);
                Assert.Contains("\"uiScale\":{\"$type\":\"Single\",\"$value\":1.05}", File.ReadAllText(settingsFile));
                // The OK button's click sound was played.
                var sounds = UnityEngine.Object.FindObjectOfType<AudioService>().GetComponents<AudioSource>();
                Assert.Contains(sounds, source => source.clip?.name == SoundCue.ButtonClick.EnumName);
            }
            finally
            {
                FeatureFlags.ControllerSupport = false;
            }
        }

        private static void Press(Keyboard keyboard, string press)
        {
            foreach (var key in press) keyboard.Keys.Add(key);
            EngineHost.RunFrames(30);
        }
    }
}
