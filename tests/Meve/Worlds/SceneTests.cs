using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using UnityEngine;
using Xunit;

namespace Tests.Worlds
{
    // The engine stand-in's frame loop is one per process: tests that drive it share this collection.
    [Collection("Engine")]
    public class SceneTests
    {
        private static readonly List<string> s_log = new List<string>();

        /// <summary>A piece of work a setup step waits for: finished once discarded.</summary>
        private class Job : Model
        {
        }

        private class Config
        {
            public string Name;
        }

        private class SceneTestsLoggingScene : SceneRoot<Config>
        {
            public Job Pending;

            protected override Config CreateDefaultConfiguration() => new Config { Name = "default" };
            protected override void OnEarlyInit() => s_log.Add("OnEarlyInit");
            protected override void OnConfigure() => s_log.Add("OnConfigure " + Configuration.Name);
            protected override void OnCreateServices() => s_log.Add("OnCreateServices");

            protected override IEnumerable<IModel> OnMakeNewWorld()
            {
                s_log.Add("OnMakeNewWorld");
                Pending = World.Add(new Job());
                yield return Pending;
            }

            protected override IEnumerable<IModel> OnFinishUp()
            {
                s_log.Add("OnFinishUp");
                return Enumerable.Empty<IModel>();
            }

            protected override void OnEndFrame() => s_log.Add("OnEndFrame");
        }

        private class SceneTestsLaunchingScene : SimpleSceneRoot
        {
            public static Config s_next;

            protected override IEnumerable<IModel> OnFinishUp()
            {
                Launch("SceneTestsLoggingScene", s_next);
                return Enumerable.Empty<IModel>();
            }
        }

        private static void StartEngine()
        {
            s_log.Clear();
            EngineHost.Setup(new StringReader(""));
        }

        [Fact]
        public void NewWorldHooksRunInOrderAndSetupWaitsForTheReturnedModels()
        {
            StartEngine();
            SceneRoot.Launch("SceneTestsLoggingScene");
            EngineHost.RunFrames(3);

            var root = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>();
            Assert.Equal(new[] { "OnEarlyInit", "OnConfigure default", "OnCreateServices", "OnMakeNewWorld" }, s_log);
            Assert.False(root.SetupFinishedWithNoErrors);
            Assert.False(root.RestoringFromSavedData);
            Assert.Same(root.Pending, root.World.Only<Job>());

            root.Pending.Discard();
            EngineHost.RunFrames(2);

            Assert.Equal(new[] { "OnFinishUp", "OnEndFrame", "OnEndFrame" }, s_log.Skip(4));
            Assert.True(root.SetupFinishedWithNoErrors);
        }

        [Fact]
        public void LaunchHandsItsConfigurationToTheNextScenesRoot()
        {
            StartEngine();
            SceneTestsLaunchingScene.s_next = new Config { Name = "launched" };
            SceneRoot.Launch("SceneTestsLaunchingScene");
            EngineHost.RunFrames(2);

            var root = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>();
            Assert.NotNull(root);
            Assert.Null(SceneRoot.GetCurrentRoot<SceneTestsLaunchingScene>());
            Assert.Same(SceneTestsLaunchingScene.s_next, root.Configuration);
            Assert.Contains("OnConfigure launched", s_log);
        }
    }
}
