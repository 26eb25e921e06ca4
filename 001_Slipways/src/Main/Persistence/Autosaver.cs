using System;
using System.IO;
using System.IO.Compression;
using Meve.Files;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Bugs;
using Slipways.General.Features;
using Slipways.Main.Commands;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.States;
using UnityEngine;

namespace Slipways.Main.Persistence
{
    /// <summary>A <see cref="Model"/> that monitors state changes in the world and saves automatically when nothing is going on.</summary>
    [Transient]
    public class AutoSaver : Model, IBugAware
    {
        /// <summary>Prepare the world for automatic saves.</summary>
        public void PrimeChangeCounter() => _lastBackup = CurrentChangeCounter;

        /// <summary>Save immediately.</summary>
        /// <returns>If it was possible to save.</returns>
        public bool SaveNow()
        {
            // Returns true once an autosave has been started; the write itself finishes later, and
            // a failure is only logged.
            if (!CanSaveNow()) return false;
            TrySavingAutosave();
            return true;
        }

        /// <summary>Save everything if the game state changed.</summary>
        public bool SaveIfGameStateChanged()
        {
            if (!CanSaveNow()) return false;

            // Saving only happens when the command change counter moved since the latch was last
            // set, so an idle game is not saved again and again.
            if (_lastBackup.WasNot(CurrentChangeCounter))
            {
                TrySavingAutosave();
                return true;
            }

            return false;
        }

        /// <summary>Set once a <see cref="BugCatcher"/> catches an error; no autosaves are made after that.</summary>
        private bool _bugDetected;

        /// <summary>Time of the last save.</summary>
        public DateTime? LastSavedOn { get; private set; }

        private bool CanSaveNow()
        {
            // Any one of these checks blocks saving: the feature flag is off, a bug was caught,
            // scene setup failed, or the scenario is already over.
            if (!FeatureFlags.MakeBackupSaves) return false;
            if (_bugDetected) return false;
            if (!G.SceneRoot.SetupFinishedWithNoErrors) return false;
            if (World.Only<WinningLosing>().IsScenarioComplete) return false;

            return GameState.Current.SavingAllowed();
        }

        private async void TrySavingAutosave()
        {
            try
            {
                var savePath = World.Only<SavingLoading>().AutosavePath;
                // A null state means nothing is written, and neither the info file nor LastSavedOn
                // is updated.
                var state = await World.Only<SavingLoading>().SaveData();
                if (state == null) return;

                // Uh oh, not an ideal use of async; `TrySavingAutosave` returns void so no caller can wait for saves.
                SafeFiles.WriteToFile(savePath, state);
                // The info file is written only after the save, and is skipped when the world has
                // no empire config.
                SaveInfo
                    .ForGameInProgress(World)
                    ?.AttachToSaveFile(savePath);
                LastSavedOn = DateTime.Now;
            }
            catch (Exception e)
            {
                // Exceptions are caught here because an async void method has no caller that could
                // observe them.
                Debug.LogWarning("Exception when saving autosave files: " + e.Message);
                Debug.LogWarning(e);
            }
        }

        private int CurrentChangeCounter => World.Only<CommandIssuer>().GetChangeCounter();

        private Latch<int> _lastBackup = 0;

        public void BugEncountered(BugCatcher.CaughtError bug) => _bugDetected = true;

        public void AugmentBugReport(BugCatcher.CaughtError bug, ZipArchive reportFile)
        {
            var path = World.Only<SavingLoading>().AutosavePath;
            var backupFile = path + ".bak";
            var infoFile = path + ".info";
            var backupInfoFile = infoFile + ".bak";

            // Each info file is attached only next to its own save, so the report never holds a
            // preview without the save it belongs to.
            if (File.Exists(path))
            {
                reportFile.CreateEntryFromFile(path, "save.json");
                if (File.Exists(infoFile))
                    reportFile.CreateEntryFromFile(infoFile, "save.json.info");
            }

            if (File.Exists(backupFile))
            {
                reportFile.CreateEntryFromFile(backupFile, "save-prev.json");
                if (File.Exists(backupInfoFile))
                    reportFile.CreateEntryFromFile(backupInfoFile, "save-prev.json.info");
            }
        }
    }
}
