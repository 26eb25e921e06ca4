using System;
using System.IO;
using Meve.Files;
using Meve.Worlds;
using Newtonsoft.Json;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.Main.Empires;
using Slipways.Toplevel.Persistent;

namespace Slipways.Main.Persistence
{
    /// <summary>Information about the save file, in a much smaller file.</summary>
    /// <remarks>This is stored in to preview the save files in the main menu.</remarks>
    [Serializable]
    public class SaveInfo
    {
        /// <summary>*Not in the save file.*</summary>
        public string SavePath { get; set; }

        /// <summary>*Not in the save file.*</summary>
        public DateTime LastModified { get; set; }

        /// <inheritdoc cref="GameConfig.ScenarioDescription"/>
        [JsonProperty]
        public string ScenarioDescription { get; set; }

        /// <inheritdoc cref="GameConfig.GameMode"/>
        [JsonProperty]
        public string GameMode { get; set; }

        /// <inheritdoc cref="GameConfig.Difficulty"/>
        [JsonProperty]
        public DifficultyLevel Difficulty { get; set; }

        /// <summary>Year of the game, likely 0.</summary>
        [JsonProperty]
        public int? Year { get; set; }

        /// <summary>Save version of this save file.</summary>
        [JsonProperty]
        public int SaveVersion { get; set; }

        /// <inheritdoc cref="GameConfig.ScriptsVersion"/>
        [JsonProperty]
        public string ScriptsVersion { get; set; }

        /// <summary>A plain text description of what is going on in this save.</summary>
        [JsonIgnore]
        public string LDescription
        {
            get
            {
                var d = Localization.L(
                    "menus.save_description.difficulty_year",
                    "*{1}*, year *{2}*",
                    Difficulty.LName.ToLowerInvariant(),
                    Year);
                // A scenario description, when set, replaces the difficulty and year text
                // completely.
                if (ScenarioDescription != null)
                {
                    d = ScenarioDescription;
                }

                return d;
            }
        }

        /// <summary>Create a <see cref="SaveInfo"/> from the currently loaded world.</summary>
        public static SaveInfo ForGameInProgress(World world)
        {
            // No empire config means there is no game in progress, and null tells the autosaver to
            // skip the info file.
            var config = world.Any<Empire>()?.GameConfig;
            if (config == null) return null;

            return new SaveInfo
            {
                ScenarioDescription = config.ScenarioDescription,
                GameMode = config.GameMode,
                Difficulty = config.Difficulty,
                Year = world.Any<Time>()?.Date.Year,
                SaveVersion = 3,
                ScriptsVersion = config.ScriptsVersion,
            };
        }

        /// <summary>Read save information, if available.</summary>
        public static SaveInfo ForSaveFile(string savePath)
        {
            var infoPath = SavePathToInfoPath(savePath);
            if (!SafeFiles.FileExists(infoPath)) return null;

            var persister = PersistenceHelpers.GetPersister();

            return SafeFiles.ReadWith(
                infoPath,
                reader =>
                {
                    // SavePath and LastModified are not kept in the info file, so they are filled
                    // in after loading.
                    var saveInfo = persister.LoadCustomData<SaveInfo>(reader);
                    saveInfo.SavePath = savePath;
                    try
                    {
                        // The info file's write time stands in for the save time; if it cannot be
                        // read, the current time is used.
                        saveInfo.LastModified = File.GetLastWriteTime(infoPath);
                    }
                    catch (Exception)
                    {
                        saveInfo.LastModified = DateTime.Now;
                    }

                    // An info file without a scripts version gets "v11" in its place.
                    if (saveInfo.ScriptsVersion == null)
                    {
                        saveInfo.ScriptsVersion = "v11";
                    }

                    return saveInfo;
                });
        }

        /// <summary>Write this save info to file.</summary>
        public void AttachToSaveFile(string savePath)
        {
            SafeFiles.WriteToFile(
                SavePathToInfoPath(savePath),
                writer =>
                {
                    PersistenceHelpers.GetPersister().SaveCustomData(writer, this);
                });
        }

        /// <summary>Path were the info is stored from the given save file.</summary>
        public static string SavePathToInfoPath(string savePath)
        {
            return savePath + ".info";
        }
    }
}
