using System;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Gamepads;
using Slipways.General.UI.Paged;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using Slipways.Menus.InteractivePages;
using Slipways.Menus.TechnicalPages;
using Slipways.Toplevel.Preps;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Start
{
    // With the -controller argument and no mod, the pad alone reaches the items a page or a popup offers.
    [Collection("Engine")]
    public class PadReachTests : IDisposable
    {
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "pad-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Keyboard _keyboard = new Keyboard();
        private int _exceptions;

        private void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception) _exceptions++;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            _keyboard.Keys.Add(-1);
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            EngineHost.RunFrame();
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", null);
            Environment.SetEnvironmentVariable("RANKED_API_HOST", null);
            FeatureFlags.ControllerSupport = false;
        }

        private static string CurrentPage() =>
            (SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>()?.CurrentPage as PageScriptedInteraction)?.ScriptName;

        private void Press(string keys)
        {
            foreach (var key in keys) _keyboard.Keys.Add(key);
            EngineHost.RunFrames(60);
        }

        [Fact]
        public void TheDPadReachesTheRankedCard()
        {
            FeatureFlags.ControllerSupport = true;
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            // Nothing listens there: the ranked page opens all the same.
            Environment.SetEnvironmentVariable("RANKED_API_HOST", "http://127.0.0.1:9");
            Application.logMessageReceived += Logged;
            EngineHost.Setup(_keyboard);
            GameSetupService.InvalidateSnapshots();
            EngineHost.LoadScene("InitializerScene");
            for (int frame = 0; frame < 600 && SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>()?.CurrentPage is not PageMainMenu; frame++)
                EngineHost.RunFrame();

            // New game; "I have played before"; the mode cards: right to the ranked card, A.
            Press("{JoystickButton0}");
            Press("{Axis7:-1}{JoystickButton0}");
            Assert.Equal("PageSelectGameMode", CurrentPage());
            Press("{Axis6:1}");
            Press("{JoystickButton0}");

            Assert.Equal("PageRanked", CurrentPage());
            Assert.Equal(0, _exceptions);
        }
    }

    [Collection("Engine")]
    public class PadPopupTests : StartedGame, IDisposable
    {
        public PadPopupTests() : base(WithPad(2024))
        {
        }

        // The pad is read as the game starts, as the -controller argument turns it on.
        private static long WithPad(long seed)
        {
            FeatureFlags.ControllerSupport = true;
            return seed;
        }

        void IDisposable.Dispose()
        {
            FeatureFlags.ControllerSupport = false;
            Dispose();
        }

        [Fact]
        public void TheDPadReachesAPopupsSecondOption()
        {
            // A planet's popup, as A on it opens it, with two industries to settle.
            var planet = G.World.All<Planet>().First(p => p.AvailableIndustries().Count() >= 2);
            var second = planet.AvailableIndustries().ElementAt(1);
            G.World.Only<UIMNodePopups>().TogglePopup(planet);
            EngineHost.RunFrames(30);
            Assert.IsType<VNodeColonizationPopup>(G.World.Only<PadStack>().Top.Owner);

            foreach (var key in "{Axis7:-1}") _keyboard.Keys.Add(key);
            EngineHost.RunFrames(30);
            foreach (var key in "{JoystickButton0}") _keyboard.Keys.Add(key);
            EngineHost.RunFrames(60);

            Assert.Equal(second, planet.Industry?.Kind);
            Assert.Empty(_exceptions);
        }
    }
}
