/*
 * Captures a finished game as a JSON-serializable record and writes it to the path RunFilename
 * derives from it. FromFinishedGame reads the config, scoring, time, mod list and game log from
 * the world. Saving and loading share one static lock, so within the process a read never overlaps
 * a write. The derived properties group the log entries by type once and cache them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Meve.Extensions;
using Meve.Files;
using Meve.Worlds;
using Newtonsoft.Json;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Platforms;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Gamelogs;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Persistent;
using UnityEngine;


namespace Slipways.Main.RunResults
{
    /// <summary>
    /// A serializable record of a completed run.
    /// </summary>

    [Serializable]
    public class RunRecord
    {
        [JsonProperty] public string mode;
        [JsonProperty] public string customMode;
        [JsonProperty] public string outcome;
        [JsonProperty] public List<LocalizedString> runDescription;
        [JsonProperty] public int runDuration; // in turns
        [JsonProperty] public int difficulty; // Given as Ordinal
        [JsonProperty] public string seed;
        [JsonProperty] public int score;
        /// <summary>
        /// Nullable, and stored as whatever the scoring totals return.
        /// </summary>
        [JsonProperty] public int? stars;
        /// <summary>
        /// Set only for runs whose game config carries ranked info with a week.
        /// </summary>
        [JsonProperty] public int? rankedWeek;
        /// <summary>
        /// We snapshot the UTC date/time of when the run was finished.
        /// </summary>
        [JsonProperty] public DateTime completedOnUTC;
        [JsonProperty] public string scriptVersion;
        [JsonProperty] public List<GameLogEntry> log;
        [JsonProperty] public List<LocalizedString> quirks;
        [JsonProperty] public List<string> modNames;
        [JsonProperty] public bool knownSeed;

        /// <summary>
        /// Excluded from JSON; it is set only on copies made by Tagged.
        /// </summary>
        [JsonIgnore] public object[] displayTag;

        /// <summary>
        /// Cache of log entries grouped by entry type, filled on first use by SegregateLogs.
        /// </summary>
        private Dictionary<string, List<GameLogEntry>> _logsByType;

        /// <summary>
        /// Returns null when the world has no game log, because the derived properties and the
        /// filename depend on it. A null end records the outcome as "abandoned".
        /// </summary>
        public static RunRecord FromFinishedGame(World world, [CanBeNull] ScenarioEnd end)
        {
            var gameConfig = world.Only<IGameGovernor>().GameConfig;
            var scoring = world.Only<Scoring>();
            var gameLog = world.Any<GameLog>();
            var modList = world.Only<ModList>();
            var time = world.Only<Slipways.Main.Empires.Time>();

            if (gameLog == null)
                return null;

            var (score, stars) = scoring.GetTotals(1f);
            var record = new RunRecord(){
                mode = gameConfig.GameMode,
                customMode = gameConfig.CustomGameMode,
                outcome = (end?.Outcome ?? "abandoned"),
                completedOnUTC = DateTime.UtcNow,
                difficulty = gameConfig.Difficulty.Ordinal,
                modNames = modList.ActiveIdsInOrder.Select(id => modList.ModWithId(id).Name).ToList(),
                runDuration = time.NormalizedTurn,
                seed = gameConfig.Sector.Seed,
                knownSeed = gameConfig.Sector.KnownSeed,
                scriptVersion = gameConfig.ScriptsVersion,
                score = score,
                stars = stars,
                log = gameLog.Entries.ToList(),
            };

            record.quirks = gameConfig.Sector.Quirks.Select(m => m.Label).ToList();

            // The pattern match assigns the week only when RankedInfo is non-null and Week has a
            // value.
            if (gameConfig.RankedInfo?.Week is int week) {
                record.rankedWeek = week;
            }

            return record;
        }

        public void SetRunDescription(params LocalizedString[] strings)
        {
            runDescription = strings.ToList();
        }

        /// <summary>
        /// The default path comes from RunFilename.FromRun, which reads races and perks from the
        /// log, so the log must already be filled.
        /// </summary>
        public void SaveToDisk()
        {
            var path = DetermineDefaultPath();
            SaveToDisk(path);
        }

        private string DetermineDefaultPath()
        {
            var filename = RunFilename.FromRun(this);
            return filename.ToPath();
        }

        public void SaveToDisk(string path)
        {
            lock (s_resultsLock) {
                var data = PersistenceHelpers.GetPersister().Serialize(this);
                SafeFiles.WriteToFile(path, data);
            }
        }

        /// <summary>
        /// Returns null both for a missing file and for any exception while reading or
        /// deserializing; failures are logged as warnings only.
        /// </summary>
        public static RunRecord LoadFrom(string path)
        {
            lock (s_resultsLock) {
                if (!SafeFiles.FileExists(path))
                    return null;

                try {
                    return SafeFiles.ReadWith(path, reader => PersistenceHelpers.GetPersister().LoadCustomData<RunRecord>(reader));
                } catch (Exception e) {
                    Debug.LogWarning($"Could not read run record at {path}: {e.Message}.");
                    Debug.LogWarning($"{e.Message}\n{e.StackTrace}");
                    return null;
                }
            }
        }

        private static object s_resultsLock = new object();

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the lists and any cached log grouping stay shared
        /// with the original, and only displayTag differs.
        /// </summary>
        public RunRecord Tagged(IEnumerable<object> tags)
        {
            var record = (RunRecord)MemberwiseClone();
            record.displayTag = tags.ToArray();
            return record;
        }

        void SegregateLogs()
        {
            if (_logsByType != null)
                return;

            // Built once from the current log; entries added to log later are not reflected.
            _logsByType = log.GroupBy(l => l.EntryType).ToDictionary(group => group.Key, group => group.ToList());
        }

        public IEnumerable<GameLogEntry> LogsOfType(string type)
        {
            SegregateLogs();

            // Unknown types yield an empty sequence rather than throwing.
            if (!_logsByType.ContainsKey(type))
                return Enumerable.Empty<GameLogEntry>();

            return _logsByType[type];
        }

        [JsonIgnore]
        public IEnumerable<Race> PlayedRaces => LogsOfType("LogRacePicked").Select(l => Race.All[l.Data<string>("race")]);

        [JsonIgnore]
        public IEnumerable<PerkKind> PickedPerks => LogsOfType("LogPerkPicked").Select(l => PerkKind.All[l.Data<string>("perk")]);

        /// <summary>
        /// First throws when the log has no LogDefeat entry, so read this only for runs that have
        /// one.
        /// </summary>
        [JsonIgnore]
        public string DefeatReason => LogsOfType("LogDefeat").First().DataDictionary["reason"].ToString();

        /// <summary>
        /// Only the exact outcome "win" counts; "abandoned" and every other outcome are non-wins.
        /// </summary>
        [JsonIgnore]
        public bool WasWon => outcome == "win";

        [JsonIgnore]
        public DifficultyLevel DifficultyLevel => DifficultyLevel.FromOrdinal(difficulty);

        [JsonIgnore]
        public string MissionID => LogsOfType("LogMissionStarted").FirstOrDefault()?.Data<string>("id");

        /// <summary>
        /// A null mod list counts as no mods.
        /// </summary>
        [JsonIgnore]
        public bool UsedMods => (modNames?.Count ?? 0) > 0;
    }
}
