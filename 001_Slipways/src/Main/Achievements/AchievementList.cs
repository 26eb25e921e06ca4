/*
 * Keeps the player's achievement progress across runs. The list builds one Achievement element for
 * each ID returned by the ACHIEVEMENTS scripting command, then loads a checksummed file of
 * per-difficulty results, and writes that file back whenever Improve raises a value. Per-run flags
 * ("completed", "forfeited") live in the model's CustomData instead of the file, keyed as
 * "id:key". Improve is the entry point for progress: it sets the run flag, updates the
 * AchievementSavedState and saves it. On a first unlock it also fires NewlyAchievedOrImproved and
 * pushes the unlock to a registered store integration. AchievementSavedState maps difficulty IDs
 * to a value and timestamp, and it answers unlock queries by comparing difficulty ordinals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Files;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.Integrations;
using Slipways.General.Persistence;
using Slipways.Main.Achievements.Views;
using Slipways.Main.Empires;
using Slipways.Main.Persistence;
using Slipways.Toplevel.Persistent;
using UnityEngine;

namespace Slipways.Main.Achievements
{
    [SpawnsView(typeof(VAchievementPopups), isMainView = false)]
    public class AchievementList : Model
    {
        /// <summary>
        /// Persistent results read from and written to the achievements file, keyed by the
        /// converted achievement ID. LoadFromDisk and ClearAll replace the whole dictionary.
        /// </summary>
        private Dictionary<string, AchievementSavedState> AchievementSavedStates { get; set; }
            = new Dictionary<string, AchievementSavedState>();
        /// <summary>
        /// Maps each converted ID to its element. WithID throws KeyNotFoundException for an ID that
        /// was never registered.
        /// </summary>
        private Dictionary<string, Achievement> _achievements = new Dictionary<string, Achievement>();
        public IEnumerable<Achievement> Achievements => Elements<Achievement>();
        public Achievement WithID(string id) => _achievements[id];
        /// <summary>
        /// Limits ReuploadAchievements to one full pass per instance; it is set only after a pass
        /// completes without an exception.
        /// </summary>
        private bool _alreadyReuploaded;
        /// <summary>
        /// Saved with the model, so a run flagged as an old save keeps forfeiting ineligible
        /// achievements after a reload. Nothing here ever turns it back off.
        /// </summary>
        [Saved] private bool _oldSaveMode;

        private AchievementList()
        {
        }

        public AchievementList(bool oldSaveMode)
        {
            _oldSaveMode = oldSaveMode;
        }

        protected override void OnCreate()
        {
            ReinitializeAchievements();
        }

        public void ReinitializeAchievements()
        {
            // Makes the method idempotent once any element exists: neither the elements nor the
            // file are rebuilt. If the ID list is empty, the guard never trips, and each call
            // reloads the file and rechecks old-save mode.
            if (_achievements.Count != 0) return;

            var ids = (G.Scripting.RunCommand("ACHIEVEMENTS") as IList)!;
            // On the stable branch the scripted list is replaced by an empty one, so no
            // achievements exist there.
            if (FeatureFlags.StableBranch)
            {
                ids = new List<string>();
            }
            
            // Elements are keyed by IDFromClass(id) instead of the raw script string, so WithID
            // and SavedState need the converted form.
            foreach (string id in ids.Cast<string>())
            {
                var a = AddElement(new Achievement(id));
                var achievementId = Achievement.IDFromClass(id);
                _achievements[achievementId] = a;
            }
            
            // A missing or unreadable file leaves the current (initially empty) results dictionary
            // in place.
            LoadFromDisk();

            // Only a MainScene carries a configuration. In any other scene cfg is null, the seed
            // check is skipped, and _oldSaveMode stays as constructed or loaded.
            GameConfig? cfg = (G.SceneRoot as MainScene)?.Configuration;
            // A sector seed version below 2 (for example 1) marks the game as an old save even
            // when the model was created with oldSaveMode false.
            if (cfg != null && cfg.Sector.SeedVersion < 2)
            {
                _oldSaveMode = true;
            }

            if (_oldSaveMode)
            {
                Debug.Log("Loading from an older save file, disabling ineligible achievements.");
                foreach (var a in _achievements.Values)
                {
                    // Forfeiting writes only the per-run flag; the results on disk are untouched.
                    if (a.DisabledOnOldSaves) AutomaticallyForfeit(a);
                }
            }
        }

        internal AchievementSavedState SavedState(string achievementId)
        {
            // DefaultSavedState yields null, so an ID with no file entry returns null and callers
            // must handle a missing state.
            return AchievementSavedStates.GetOr(achievementId, null) ?? DefaultSavedState();
        }

        internal bool IsForfeited(string achievementId)
        {
            // Per-run flags read from CustomData default to false when the key was never set.
            return CustomData.GetAsOr(DataKey(achievementId, "forfeited"), false);
        }

        internal bool WasCompletedThisRun(string achievementId)
        {
            return CustomData.GetAsOr(DataKey(achievementId, "completed"), false);
        }

        private static AchievementSavedState? DefaultSavedState()
        {
            return null;
        }

        private static string DataKey(string achievementId, string key)
        {
            // Produces keys such as "<id>:completed" and "<id>:forfeited".
            return achievementId + ":" + key;
        }

        private void LoadFromDisk()
        {
            if (!SafeFiles.FileExists(Path)) return;
            // The same salt is used by SaveToDisk. Reading with any other salt makes the checksum
            // check fail.
            var salt = (string) G.Scripting.RunCommand("WRITE_SALT")!;
            try
            {
                SafeFiles.ReadWith(Path, contents =>
                {
                    using var reader = new CheckedReader(contents, salt);
                    // In the editor the data is loaded even when the checksum does not match.
                    // Elsewhere a mismatch throws, and the catch below turns it into a warning,
                    // leaving the previous states in memory.
                    if (reader.CheckConclusion == CheckedReader.CheckResult.ChecksumCorrect || FeatureFlags.InEditor)
                    {
                        var read = PersistenceHelpers.GetPersister()
                                .LoadCustomData<Dictionary<string, AchievementSavedState>>(reader);
                        // A null result from the persister keeps the existing dictionary instead
                        // of replacing it with null.
                        if (read != null) AchievementSavedStates = read;
                    }
                    else
                    {
                        throw new System.Exception("Achievement checksum incorrect.");
                    }
                });
            }
            catch (System.Exception e)
            {
                // Any read failure, including a checksum mismatch, is logged and swallowed, so a
                // bad file does not stop initialization.
                Debug.LogWarning("Unable to read achievement information: " + e.Message);
            }
        }

        private void SaveToDisk()
        {
            SafeFiles.EnsureParentDirectoryExists(Path);
            var encloser = new CheckedWriter((string) G.Scripting.RunCommand("WRITE_SALT")!);
            try
            {
                // Serializes the whole dictionary, so each save overwrites the file with the
                // current in-memory state rather than merging with it.
                PersistenceHelpers.GetPersister().SaveCustomData(encloser, AchievementSavedStates);
            }
            finally
            {
                // The writer is closed even if serialization throws. The exception then skips the
                // write below, so the old file stays as it was.
                encloser.Close();
            }
            SafeFiles.WriteToFile(Path, encloser.ToString());
        }

        private string Path => SavingLoading.PathForSaveName("achievements");

        /// <summary>
        /// Wipes progress at every level: the saved file, this run's CustomData flags, and the
        /// store's achievements if an integration is registered. The elements in _achievements are
        /// kept.
        /// </summary>
        public void ClearAll()
        {
            AchievementSavedStates = new Dictionary<string, AchievementSavedState>();
            SaveToDisk();
            CustomData.ClearAll();
            Services.GetIfAvailable<IStoreIntegration>()?.ClearAllAchievements();
        }

        public void ReuploadAchievements()
        {
            try
            {
                // If no integration is registered, this returns before the flag is set, so a later
                // call tries again. If an exception is thrown, the flag also stays false and the
                // whole pass is retried next time.
                if (_alreadyReuploaded) return;
                IStoreIntegration? integration = Services.GetIfAvailable<IStoreIntegration>();
                if (integration == null) return;
            
                foreach (var a in Achievements)
                {
                    // Achievements with no saved state count as locked and are not sent.
                    if (a.SavedState?.IsUnlockedOnAnyDifficulty ?? false)
                    {
                        StoreIntegrations.UnlockAchievement(integration, a);
                    }
                }

                _alreadyReuploaded = true;
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Failed achievement reupload: " + e.Message);
                Debug.LogWarning(e);
            }
        }

        internal void Improve(Achievement a, DifficultyLevel difficultyLevel, int newValue)
        {
            // Records nothing at all (no run flag, no result) while the achievement is not
            // achievable now.
            if (!a.IsAchievableNow) return;

            var completedKey = DataKey(a.AchievementID, "completed");
            // CompletedForThisRun fires only on the first call for this achievement in a run;
            // later improvements in the same run skip it.
            if (!CustomData.GetAsOr(completedKey, false))
            {
                CustomData.Set(completedKey, true);
                Trigger(Achievement.Events.CompletedForThisRun, a);
            }

            var existingSavedState = SavedState(a.AchievementID);
            // A fresh state is created when none is saved; it enters the dictionary only if
            // Improve below accepts the value.
            var ss = existingSavedState ?? new AchievementSavedState();

            // Both values are read before ss.Improve changes ss, because the first-unlock test
            // below needs the state from before the change.
            var existingUnlock = ss.IsUnlockedOnHigherDifficulty(difficultyLevel);
            var existingValue = ss.AchievedValue(difficultyLevel);
            // Accepted only when newValue beats the stored value for this difficulty. Equal or
            // lower values cause no save and no change event.
            if (ss.Improve(a, difficultyLevel, newValue))
            {
                Debug.Log("Saving new achievement state: " + a.AchievementID);
                AchievementSavedStates[a.AchievementID] = ss;
                SaveToDisk();
                
                // A popup and a store unlock happen only on a first unlock: the value on this
                // difficulty was 0 and no strictly higher difficulty was unlocked. Example: with
                // an unlock already on ordinal 2, reaching 5 on ordinal 1 saves the result but
                // triggers nothing. Unlocking ordinal 2 after ordinal 1 still counts as new.
                if (existingValue == 0 && !existingUnlock)
                {
                    Trigger(Achievement.Events.NewlyAchievedOrImproved, a);

                    var integration = Services.GetIfAvailable<IStoreIntegration>();
                    if (integration != null) StoreIntegrations.UnlockAchievement(integration, a);
                }

                // Runs for every accepted improvement, including ones that raise no popup.
                TriggerChange();
            }
        }

        private void AutomaticallyForfeit(Achievement a)
        {
            var forfeitKey = DataKey(a.AchievementID, "forfeited");
            // IsForfeited reads this same key back.
            CustomData.Set(forfeitKey, true);
        }
    }

    /// <summary>
    /// Saved results for one achievement, one entry per difficulty ID, serialized through the
    /// private Results dictionary.
    /// </summary>
    [System.Serializable]
    public class AchievementSavedState
    {
        [JsonProperty]
        private Dictionary<string, AchievementResult> Results { get; set; } = new Dictionary<string, AchievementResult>();

        public AchievementSavedState()
        {
        }

        public AchievementResult? ResultOn(DifficultyLevel level)
        {
            // Level is marked JsonIgnore, so it is filled in from the caller's level on each
            // lookup; the stored object is changed and returned.
            var r = Results.GetOrDefault(level.ID);
            if (r == null) return null;
            r.Level = level;
            return r;
        }

        public int AchievedValue(DifficultyLevel difficulty)
        {
            // A difficulty with no entry counts as value 0, which every unlock check treats as
            // locked.
            return Results.GetOrDefault(difficulty.ID)?.Value ?? 0;
        }

        public bool IsUnlockedOnAnyDifficulty => Results.Any(kvp => kvp.Value.Value > 0);

        /// <summary>
        /// Rebuilds a DifficultyLevel from each stored ID to compare ordinals. The comparison is
        /// inclusive here, unlike IsUnlockedOnHigherDifficulty.
        /// </summary>
        public bool IsUnlockedOnThisDifficultyOrHigher(DifficultyLevel baseDiff)
        {
            foreach (var k in Results.Keys)
            {
                var lvl = new DifficultyLevel(k);
                if (lvl.Ordinal >= baseDiff.Ordinal && Results[k].Value > 0) return true;
            }

            return false;
        }

        /// <summary>
        /// Strictly higher: a result on baseDiff itself does not count.
        /// </summary>
        public bool IsUnlockedOnHigherDifficulty(DifficultyLevel baseDiff)
        {
            foreach (var k in Results.Keys)
            {
                var lvl = new DifficultyLevel(k);
                if (lvl.Ordinal > baseDiff.Ordinal && Results[k].Value > 0) return true;
            }

            return false;
        }

        public bool Improve(Achievement a, DifficultyLevel level, int newValue)
        {
            // Compares only against the given difficulty, even for difficulty-independent
            // achievements.
            if (newValue > AchievedValue(level))
            {
                string[] applicableLevels;
                if (a.IsDifficultyIndependent)
                {
                    // A difficulty-independent achievement writes the same value under every basic
                    // level, so it reads as unlocked on whichever basic difficulty is queried.
                    // Each entry records the caller's level, not the level of its key.
                    applicableLevels = DifficultyLevel.BasicLevels.Select(d => d.ID).ToArray();
                }
                else
                {
                    applicableLevels = new[] { level.ID };
                }

                foreach (var lvlId in applicableLevels)
                {
                    // Entries are replaced whole, so DateTime is the time of the latest
                    // improvement.
                    Results[lvlId] = new AchievementResult
                    {
                        DateTime = System.DateTime.Now,
                        Value = newValue,
                        Level = level
                    };
                }

                return true;
            }

            return false;
        }

        [System.Serializable]
        public class AchievementResult
        {
            [JsonProperty]
            public System.DateTime DateTime { get; set; }

            [JsonProperty]
            public int Value { get; set; }

            [JsonIgnore]
            public DifficultyLevel Level { get; set; }
        }
    }
}
