using System;
using System.Collections.Generic;
using System.IO;
using Meve.Worlds.Scenes;
using Slipways.General.Features;
using Slipways.General.Platforms;
using UnityEngine;

namespace Tests.Start
{
    // MainScene started on its own with a sector from a fixed seed, as the run starts it; the
    // exceptions and errors it logs are kept.
    public abstract class StartedGame : IDisposable
    {
        private readonly string _savedDirectory = Environment.CurrentDirectory;
        protected readonly string _persistent = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
        private protected readonly Keyboard _keyboard = new Keyboard();
        protected readonly List<string> _exceptions = new List<string>();

        /// <param name="pad">The pad is read as the game starts, as the -controller argument turns it on.</param>
        protected StartedGame(long seed, bool pad = false)
        {
            FeatureFlags.ControllerSupport = pad;
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            EngineHost.Setup(_keyboard);
            PlatformDependent.PreparePaths();
            Application.logMessageReceived += Logged;
            SceneRoot.Launch("MainScene", MainSceneTests.ConfigWithSeed(seed));
            MainSceneTests.RunUntilSetUp();
        }

        private void Logged(string message, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error) _exceptions.Add(message + "\n" + stackTrace);
        }

        public void Dispose()
        {
            Application.logMessageReceived -= Logged;
            FeatureFlags.ControllerSupport = false;
            _keyboard.Keys.Add(-1);
            // The game goes with the test, as a scene's objects go when another loads.
            foreach (var root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            EngineHost.RunFrame();
            Environment.CurrentDirectory = _savedDirectory;
            if (Directory.Exists(_persistent)) Directory.Delete(_persistent, true);
        }
    }
}
