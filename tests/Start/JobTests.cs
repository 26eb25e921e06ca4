using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Scenes;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Platforms;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Stats;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Things.Structures;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
    // A player's jobs in a game MainScene started, as the run starts it, each through the views and
    // keys that issue it; none may log an exception.
    [Collection("Engine")]
    public class JobTests : IDisposable
    {
        private readonly string _savedDirectory = Environment.CurrentDirectory;
        private readonly string _persistent = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        private readonly Keyboard _keyboard = new Keyboard();
        private readonly List<string> _exceptions = new List<string>();

        public JobTests()
        {
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            EngineHost.Setup(_keyboard);
            PlatformDependent.PreparePaths();
            Application.logMessageReceived += Logged;
            SceneRoot.Launch("MainScene", MainSceneTests.ConfigWithSeed(2024));
            MainSceneTests.RunUntilSetUp();
        }

        private void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error) _exceptions.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            _keyboard.Keys.Add(-1);
            Environment.CurrentDirectory = _savedDirectory;
            if (Directory.Exists(_persistent)) Directory.Delete(_persistent, true);
        }

        /// <summary>Types the key and runs frames until the condition holds (or a few seconds pass).</summary>
        private void Press(string keys, Func<bool> until)
        {
            foreach (var key in keys) _keyboard.Keys.Add(key);
            for (int frame = 0; frame < 300 && !until(); frame++)
            {
                EngineHost.RunFrame();
                System.Threading.Thread.Sleep(1);
            }
        }

        [Fact]
        public void TheTabKeysOpenTheirTabs()
        {
            var hud = G.World.Only<UIMTabHUD>();
            // The technology tab lists the techs known: the first tier's, as the console unlocks them.
            var techs = G.World.Only<TechSystem>();
            foreach (var kind in StackedDataDriven<TechKind>.AllList.Where(t => t.BaseTier == 1)) techs.Unlock(kind, UnlockSource.FromScenario());

            Press("b", () => hud.OpenedTab is UIMStructuresTab);
            Assert.IsType<UIMStructuresTab>(hud.OpenedTab);
            Press("{Escape}", () => hud.OpenedTab == null);
            Press("t", () => hud.OpenedTab is UIMTechnologyTab);
            Assert.IsType<UIMTechnologyTab>(hud.OpenedTab);
            Press("{Escape}", () => hud.OpenedTab == null);
            Press("i", () => hud.OpenedTab is UIMStatusTab);
            Assert.IsType<UIMStatusTab>(hud.OpenedTab);
            EngineHost.RunFrames(10);

            Assert.Empty(_exceptions);
        }
    }
}
