using System;
using System.Collections.Generic;
using System.IO;
using Meve.Worlds.Scenes;
using Slipways.General.UI.Paged;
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

        [Fact]
        public void TheStartReachesTheMainMenu()
        {
            // The program's working folder holds Data/, which the build packs beside the tests.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", _persistent);
            Application.logMessageReceived += Logged;
            EngineHost.Setup(new StringReader(""));

            EngineHost.LoadScene("InitializerScene");
            PagedUI menu = null;
            for (int frame = 0; frame < 600 && menu?.CurrentPage is not PageMainMenu; frame++)
            {
                EngineHost.RunFrame();
                menu = SceneRoot.GetCurrentRoot<PreparationScene>()?.World?.Any<PagedUI>();
            }

            Assert.Empty(_exceptions);
            Assert.IsType<PageMainMenu>(menu?.CurrentPage);
        }
    }
}
