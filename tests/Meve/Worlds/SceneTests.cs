/*
 * Drives SceneRoot through the EngineHost frame loop. It checks the order of setup hooks for a new
 * world and for a restore, that setup waits on the models OnMakeNewWorld returns, and that Launch
 * hands a configuration to the next scene. It also checks that SaveTo followed by LoadFrom brings
 * back the same models, and that a failed load reaches the rescue callback. Scenes are launched by
 * a name matching the nested class. Hook calls go to the static s_log, which StartEngine clears,
 * and Dispose destroys the scene's root objects so its hooks stop logging.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Scenes;
using Meve.Worlds.UI;
using Meve.Worlds.Views;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Worlds
{
    // The engine stand-in's frame loop is one per process: tests that drive it share this collection.
    [Collection("Engine")]
    public class SceneTests : IDisposable
    {
        /// <summary>
        /// Static so that scene roots the engine creates can write to it. Every test shares it, so
        /// StartEngine clears it, and the restore test clears it again after MakeSave.
        /// </summary>
        private static readonly List<string> s_log = new List<string>();

        /// <summary>A piece of work a setup step waits for: finished once discarded.</summary>
        private class Job : Model
        {
        }

        private class Cargo : Model
        {
            [Saved] public string Name;
            [Saved] public Cargo Next;
        }

        private class Config
        {
            public string Name;
        }

        private class SceneTestsLoggingScene : SceneRoot<Config>
        {
            /// <summary>
            /// The Job returned from OnMakeNewWorld. Setup stays unfinished until a test discards
            /// it.
            /// </summary>
            public Job Pending;
            /// <summary>
            /// Exposes the protected _extraConfig so a test can read the extra configuration passed
            /// to LoadFrom.
            /// </summary>
            public Dictionary<string, object> ExtraConfig => _extraConfig;

            protected override Config CreateDefaultConfiguration() => new Config { Name = "default" };
            protected override void OnEarlyInit() => s_log.Add("OnEarlyInit");
            protected override void OnConfigure() => s_log.Add("OnConfigure " + Configuration.Name);
            protected override void OnCreateServices() => s_log.Add("OnCreateServices");

            protected override UISystem SetupUI()
            {
                s_log.Add("SetupUI");
                return new UISystem();
            }

            protected override IEnumerable<IModel> OnMakeNewWorld()
            {
                s_log.Add("OnMakeNewWorld");
                Pending = World.Add(new Job());
                yield return Pending;
            }

            /// <summary>
            /// Returns the data unchanged and only records that the hook ran. On restore it comes
            /// right after OnEarlyInit, before OnConfigure.
            /// </summary>
            protected override JObject OnFixupSaveData(JObject saveData)
            {
                s_log.Add("OnFixupSaveData");
                return saveData;
            }

            /// <summary>
            /// Logs the Cargo count before and after restore, 0 and then 2 in the restore test.
            /// This shows the saved models arrive between the two hooks.
            /// </summary>
            protected override void OnBeforeRestore() => s_log.Add("OnBeforeRestore " + World.Count<Cargo>());

            protected override IEnumerable<IModel> OnAfterRestore()
            {
                s_log.Add("OnAfterRestore " + World.Count<Cargo>());
                return Enumerable.Empty<IModel>();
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
            /// <summary>
            /// Set by the test before the launch, because the engine, not the test, creates this
            /// root.
            /// </summary>
            public static Config s_next;

            protected override IEnumerable<IModel> OnFinishUp()
            {
                // Launching from OnFinishUp replaces this scene. The test then finds no launching
                // root, only a logging root holding the very same Config object.
                Launch("SceneTestsLoggingScene", s_next);
                return Enumerable.Empty<IModel>();
            }
        }

        private static void StartEngine()
        {
            s_log.Clear();
            // Typed text comes from this reader, as UITests shows, so an empty reader leaves no
            // keys pending.
            EngineHost.Setup(new StringReader(""));
        }

        /// <summary>The scene goes, so that nothing of it runs in the next test's frames.</summary>
        public void Dispose()
        {
            foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
                UnityEngine.Object.Destroy(root);
            // Unity carries out Object.Destroy at the end of the frame, so one more frame is
            // needed before the next test starts.
            EngineHost.RunFrame();
        }

        /// <summary>A scene set up with the configuration and two linked models, saved.</summary>
        private static string MakeSave(string name)
        {
            // One frame is enough for the root and its Pending job to exist. Discarding the job
            // lets setup go on, and the two Cargo models form a chain, first pointing at last, so
            // the save holds a model reference.
            SceneRoot.Launch("SceneTestsLoggingScene", new Config { Name = name });
            EngineHost.RunFrame();
            var root = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>();
            root.Pending.Discard();
            var last = root.World.Add(new Cargo { Name = "last" });
            root.World.Add(new Cargo { Name = "first", Next = last });
            var save = new StringWriter();
            root.SaveTo(save);
            return save.ToString();
        }

        [Fact]
        public void NewWorldHooksRunInOrderAndSetupWaitsForTheReturnedModels()
        {
            StartEngine();
            SceneRoot.Launch("SceneTestsLoggingScene");
            // After three frames setup has reached OnMakeNewWorld and waits there. The Job it
            // returned is still in the world, so OnFinishUp has not run and
            // SetupFinishedWithNoErrors is false.
            EngineHost.RunFrames(3);

            var root = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>();
            Assert.Equal(new[] { "OnEarlyInit", "OnConfigure default", "OnCreateServices", "SetupUI", "OnMakeNewWorld" }, s_log);
            Assert.False(root.SetupFinishedWithNoErrors);
            Assert.False(root.RestoringFromSavedData);
            Assert.Same(root.Pending, root.World.Only<Job>());
            // The ViewSystem service is bound to the scene's own world.
            Assert.Same(root.World, root.Services.Get<ViewSystem>().World);

            root.Pending.Discard();
            // Once the Job is gone, the next two frames give OnFinishUp and then one OnEndFrame
            // each. Skip(5) drops the five setup entries already checked.
            EngineHost.RunFrames(2);

            Assert.Equal(new[] { "OnFinishUp", "OnEndFrame", "OnEndFrame" }, s_log.Skip(5));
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
            // Same, not equal: the launched scene receives the very object that was passed to
            // Launch.
            Assert.Same(SceneTestsLaunchingScene.s_next, root.Configuration);
            Assert.Contains("OnConfigure launched", s_log);
        }

        [Fact]
        public void RestoreHooksRunInOrderWithTheSavedConfigurationAndTheExtraOne()
        {
            StartEngine();
            var save = MakeSave("saved");
            s_log.Clear();

            // The rescue callback is null. The dictionary is the extra configuration, and the test
            // reads it back through ExtraConfig.
            SceneRoot.LoadFrom("SceneTestsLoggingScene", new StringReader(save), null, new Dictionary<string, object> { ["preview"] = true });
            EngineHost.RunFrames(2);

            var root = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>();
            // A restore never calls OnMakeNewWorld. The configuration name comes from the save
            // rather than from CreateDefaultConfiguration.
            Assert.Equal(new[]
            {
                "OnEarlyInit", "OnFixupSaveData", "OnConfigure saved", "OnCreateServices", "SetupUI",
                "OnBeforeRestore 0", "OnAfterRestore 2", "OnFinishUp", "OnEndFrame", "OnEndFrame",
            }, s_log);
            Assert.True(root.RestoringFromSavedData);
            Assert.True(root.SetupFinishedWithNoErrors);
            Assert.Equal(true, root.ExtraConfig["preview"]);
        }

        [Fact]
        public void SaveToThenLoadFromGivesBackTheSameModels()
        {
            StartEngine();
            var save = MakeSave("saved");
            // The IDs are taken before loading, from the scene that made the save.
            var saved = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>().World.All<Cargo>().Select(c => c.ID).ToList();

            SceneRoot.LoadFrom("SceneTestsLoggingScene", new StringReader(save));
            EngineHost.RunFrame();

            var cargo = SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>().World.All<Cargo>().ToList();
            // The restored world holds the same IDs in the same order, last before first, and
            // first's Next is the restored last. No Job comes back, because it was discarded
            // before the save.
            Assert.Equal(saved, cargo.Select(c => c.ID));
            Assert.Equal(new[] { "last", "first" }, cargo.Select(c => c.Name));
            Assert.Same(cargo[0], cargo[1].Next);
            Assert.Empty(SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>().World.All<Job>());
        }

        [Fact]
        public void AFailedRestoreGoesToTheRescue()
        {
            StartEngine();
            var rescued = new List<Exception>();
            // The callback receives the exception and returns true. The test expects one call,
            // setup stopping after OnEarlyInit, and the root never finishing setup.
            SceneRoot.LoadFrom("SceneTestsLoggingScene", new StringReader("not a save"), e =>
            {
                rescued.Add(e);
                return true;
            });
            EngineHost.RunFrames(2);

            Assert.Single(rescued);
            Assert.Equal(new[] { "OnEarlyInit" }, s_log);
            Assert.False(SceneRoot.GetCurrentRoot<SceneTestsLoggingScene>().SetupFinishedWithNoErrors);
        }
    }
}
