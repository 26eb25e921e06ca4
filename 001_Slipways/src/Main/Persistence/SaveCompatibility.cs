/*
 * Reads the version stored at configuration.SaveVersion in a JSON save and brings the save to a
 * requested version, 3 by default, by chaining the steps in KnownFixes. ChainOfFixes starts at the
 * file version and picks each next step by matching its from value to the last step's to value. It
 * returns null when no step starts at the current version, and both the compatibility check and
 * the upgrade treat that null as incompatible. UpgradeIfNecessary runs the steps in order and
 * writes each version it reaches back into the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Slipways.Main.Empires;
using UnityEngine;

namespace Slipways.Main.Persistence
{
    /// <summary>Utility to handle compatibility between save file versions.</summary>
    public static class SaveCompatibility
    {
        /// <summary>Determine if the next version of the game would accept a save file.</summary>
        public static bool IsSaveFileCompatible(JObject saveFile, int requestedVersion = 3)
        {
            var fileVersion = SaveFileVersion(saveFile);
            return VersionsCompatible(fileVersion, requestedVersion);
        }

        /// <summary>Returns if the two versions are indeed compatible.</summary>
        public static bool VersionsCompatible(int saveVersion, int requestedVersion = 3)
        {
            if (saveVersion == requestedVersion) return true;

            // This is the same null test that UpgradeIfNecessary applies, so any pair reported
            // compatible here can be upgraded there.
            return ChainOfFixes(saveVersion, requestedVersion) != null;
        }

        /// <summary>Upgrade a save file to the requested version.</summary>
        public static JObject UpgradeIfNecessary(JObject saveFile, int requestedVersion = 3)
        {
            var fileVersion = SaveFileVersion(saveFile);
            // A save already at the requested version comes back as the same object, with no fixer
            // run.
            if (fileVersion == requestedVersion) return saveFile;

            var fixes = ChainOfFixes(fileVersion, requestedVersion);
            if (fixes == null)
            {
                // Reached when no chain exists, for example a save at version 5 requested as 3,
                // since no step starts at 5.
                throw new InvalidOperationException("Requested savefile upgrade between incompatible versions.");
            }

            var save = saveFile;
            foreach (var fix in fixes)
            {
                Debug.LogWarning($"Old save file, upgrading version #{fix.from} to #{fix.to}.");
                save = fix.fixer(save);
                // The version is stamped after every step, so the object records the last step
                // reached; this requires the configuration object to exist.
                save["configuration"]["SaveVersion"] = fix.to;
            }

            return save;
        }

        private static int SaveFileVersion(JObject saveFile)
        {
            try
            {
                // Any failure here is caught and read as version 0, such as a missing
                // configuration object or SaveVersion, or a value that cannot convert to int.
                return saveFile["configuration"]["SaveVersion"].ToObject<int>();
            }
            catch
            {
                return 0;
            }
        }

        private static List<Fix> ChainOfFixes(int from, int to)
        {
            var version = from;
            var fixes = new List<Fix>();

            // Trace: from 2 to 3 takes the 2-to-3 step and stops at 3, while from 3 to 2 finds no
            // step starting at 3 and returns null.
            while (version != to)
            {
                var fix = KnownFixes.FirstOrDefault(f => f.from == version);
                if (fix == null)
                {
                    return null;
                }

                fixes.Add(fix);
                version = fix.to;
            }

            return fixes;
        }

        private class Fix
        {
            public int from;
            public int to;
            public SaveFixFunc fixer;
        }

        private delegate JObject SaveFixFunc(JObject original);

        private static JObject Fix0To1(JObject save)
        {
            // FindModelData throws if no model key starts with "IngameMusic:".
            var audioService = FindModelData(save, "IngameMusic");
            audioService["_playingID"] = audioService["_musicName"]; // Rename
            audioService["_musicLoaded"] = new JArray("MusicMain", "MusicWin", "MusicLost"); // Add default
            audioService.Remove("_musicName"); // Remove obsolete
            return save;
        }

        // Version 3 leaves the data unchanged.
        private static JObject Fix2To3(JObject save)
        {
            return save;
        }

        private static JObject FindModelData(JObject save, string modelType)
        {
            // Model entries are keyed by the type name followed by a colon, and only the first
            // matching key is used.
            var models = (JObject)save["models"]["data"];
            var prefix = modelType + ":";

            return models.Properties().First(p => p.Name.StartsWith(prefix)).Value as JObject;
        }

        private static Fix[] KnownFixes = new[]
        {
            new Fix {from = 0, to = 1, fixer = Fix0To1},
            new Fix {from = 2, to = 3, fixer = Fix2To3},
        };

    }
}
