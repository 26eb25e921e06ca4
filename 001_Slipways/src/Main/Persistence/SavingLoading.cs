/*
 * Writes and reads whole-game save files, and lists, deletes and locates them under the persistent
 * data path. SaveData serializes the main scene on a worker thread inside the command issuer's
 * integrity check. SaveToLocation then writes the text and attaches save info while an ActionLock
 * is held. A load reads the file through a salted CheckedReader into the scene root, and if a
 * primary file fails it retries once from its .bak copy. Each save name maps to four files by
 * suffix, which deletion and listing handle as one save.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Meve.Files;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Slipways.General.Platforms;
using UnityEngine;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Persistence;
using Slipways.Toplevel.Governing;
using Slipways.Toplevel.Persistent;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Messages;
using Slipways.Main.SpecOps;
using Slipways.Main.States;
using Slipways.Main.Things.Obstructions.Views;
using Slipways.Main.Things.Maps;
using Slipways.Main.Scripts.Compat;
using Slipways.Toplevel.Preps.Views;
using Slipways.Debugging.Quicksaves;
using Dorsadex;
using System.Threading.Tasks;

namespace Slipways.Main.Persistence
{
    [Transient]
    public class SavingLoading : Model, IGlobalKeyHandler, IUIAware
    {
        private const string SaveFolderName = "saves";

        /// <summary>
        /// Quicksaves sit outside the saves folder, so GetSavesForMode never lists them; slot 2
        /// maps to quicksave/game2.json.
        /// </summary>
        public string QuickSaveFolder => Path.Combine(PlatformDependent.PersistentDataPath, "quicksave");

        public string QuickSavePath(int slot)
        {
            return Path.Combine(QuickSaveFolder, $"game{slot}.json");
        }

        public void QuickLoad(int slot)
        {
            LoadFrom(QuickSavePath(slot));
        }
        
        /// <summary>
        /// Declared async void, so callers cannot await it. The banner appears only when
        /// SaveToLocation reports success; a blocked or aborted save returns without notice.
        /// </summary>
        public async void MakeQuickSave(int slot)
        {
            Directory.CreateDirectory(QuickSaveFolder);
            var savePath = QuickSavePath(slot);
            if (!await SaveToLocation(savePath, false))
            {
                return;
            }
            World.Only<Messaging>().ShowBanner(new Messaging.Banner()
            {
                MainText = Localization.LS("message.game_saved", "Game saved")
            });
        }

        public async Task<bool> SaveToLocation(string location, bool forceAllowed = false, bool attachInfo = true)
        {
            // The lock is added before the first await and discarded in finally. It therefore
            // covers serialization and the file write, and is released even when either throws.
            var actionLock = World.Add(new ActionLock(false));
            try
            {
                var data = await SaveData(forceAllowed);
                if (data != null)
                {
                    
                    // The write runs on a thread-pool task, and info is attached only after it
                    // completes.
                    await Task.Run(() => SafeFiles.WriteToFile(location, data));
                    if (attachInfo)
                    {
                        // ForGameInProgress may return null, in which case no info is attached.
                        SaveInfo.ForGameInProgress(World)?.AttachToSaveFile(location);
                    }
                    return true;
                }
                return false;
            }
            finally
            {
                actionLock.Discard();
            }
        }

        public void LoadFrom(string savePath, Dictionary<string, object> extraConfiguration = null)
        {
            // The same scripting command supplies the salt for the CheckedWriter in SaveData and
            // the CheckedReader in PerformLoad.
            var salt = (string)G.Scripting.RunCommand("WRITE_SALT");
            
            PerformLoad(savePath, salt, extraConfiguration);
        }

        private void PerformLoad(string savePath, string salt, Dictionary<string, object> extraConfiguration = null)
        {
            // Any path ending in .bak counts as a backup. A backup gets no scene outro and no
            // rescue callback, so it is tried at most once, and its failure is rethrown.
            var fromBackup = savePath.EndsWith(".bak");
            if (!fromBackup)
            {
                HVSceneOutro.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), new HVSceneOutro.Settings() { TransitionSound = false });
            }

            var exceptionCallback = fromBackup ? null : CreateRescueCallback(savePath, salt);
            try
            {
                var reader = new CheckedReader(File.ReadAllText(savePath, Encoding.UTF8), salt);
                SceneRoot.LoadFrom("MainScene", reader, exceptionCallback, extraConfiguration);
            }
            catch (Exception ex)
            {
                if (exceptionCallback == null || !exceptionCallback.Invoke(ex))
                {
                    // A failing backup load rethrows, and so does a failing primary load that
                    // has no backup to fall back to.
                    throw;
                }
            }
        }

        private Func<Exception, bool> CreateRescueCallback(string savePath, string salt)
        {
            // Returns true when a backup exists and its load finished, which tells PerformLoad to
            // swallow the original exception. If the backup load itself throws, that exception
            // leaves the callback in place of the original. Example: game.json fails,
            // game.json.bak exists and is loaded instead.
            return (Exception exception) =>
            {
                Debug.LogWarning($"Exception during load of savefile '{savePath}', falling back to .bak file:");
                Debug.LogWarning(exception);
                
                // one more try with the backup
                var backupPath = $"{savePath}.bak";
                if (File.Exists(backupPath))
                {
                    PerformLoad(backupPath, salt);
                    return true;
                }

                return false;
            };
        }

        public void Delete(SaveInfo save)
        {
            DeleteSaveFilesForSavePath(save.SavePath);
        }

        public void DeleteAutosave()
        {
            DeleteSaveFilesForSavePath(AutosavePath);
        }

        /// <summary>
        /// Removes the main, .info, .bak and .info.bak files. One try wraps the whole loop, so an
        /// exception logs a warning and leaves the remaining files in place.
        /// </summary>
        private void DeleteSaveFilesForSavePath(string savePath)
        {
            try
            {
                foreach (var path in AllFilesForSaveGamePath(savePath))
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not delete save file.");
                Debug.LogWarning(e);
            }
        }

        public void StoreLastPlayedSave()
        {
            // Example: <persistent>/saves/campaign/slot1.json is stored as campaign/slot1, which
            // GetLastPlayedSave turns back into a path through PathForSaveName.
            var friendlyPath = RelativeSavePath(AutosavePath).Replace(".json", "");
            var bag = SavedBag.GetBag(World, "selections");
            bag.SetObject("last_save", friendlyPath);
            bag.SaveToDisk();
        }

        public SaveInfo GetLastPlayedSave()
        {
            var lastSave = SavedBag.GetBag(World, "selections").Get<string>("last_save", null);
            if (lastSave == null)
            {
                return null;
            }
            
            var savePath = PathForSaveName(lastSave);
            
            // No stored entry, a missing file, an unreadable file or a save version not compatible
            // with 3 each give null.
            if (!File.Exists(savePath))
            {
                return null;
            }

            try
            {
                var save = SaveInfo.ForSaveFile(savePath);
                return SaveCompatibility.VersionsCompatible(save.SaveVersion, 3) ? save : null;
            }
            catch
            {
                // corrupted probably
                return null;
            }
        }

        public IEnumerable<SaveInfo> GetSavesForMode(string modeSaveFolder)
        {
            var directory = Path.Combine(PlatformDependent.PersistentDataPath, SaveFolderName, modeSaveFolder);
            var di = new DirectoryInfo(directory);
            if (!di.Exists)
            {
                yield break;
            }

            var alreadyProcessed = new HashSet<string>();
            // Both patterns are scanned. A .bak name is cut back by four characters to its main
            // path, and the set keeps a save that has both files from being listed twice.
            foreach (var file in new[] { "*.json", "*.json.bak" }.SelectMany(pattern => di.GetFiles(pattern)))
            {
                // skip result files
                if (file.Name.StartsWith("result"))
                {
                    continue;
                }
                
                // attempt to both find backups and regular files
                var fInfo = file;
                if (fInfo.Name.EndsWith(".bak"))
                {
                    // modify path and check directly
                    fInfo = new FileInfo(fInfo.FullName.Substring(0, fInfo.FullName.Length - 4));
                }
                // prevent repeats
                if (alreadyProcessed.Contains(fInfo.FullName))
                {
                    continue;
                }
                alreadyProcessed.Add(fInfo.FullName);
                
                SaveInfo save = null;
                var valid = false;
                // Errors are logged and the file is skipped, so one unreadable file does not end
                // the listing. The method is an iterator, so files are read only as the caller
                // enumerates.
                try
                {
                    save = SaveInfo.ForSaveFile(fInfo.FullName);
                    // verify version is up to date while we're at it
                    valid = SaveCompatibility.VersionsCompatible(save.SaveVersion, 3);
                }
                catch (Exception ex)
                {
                    // failed to load
                    Debug.LogWarning($"Problem listing save file '{fInfo.FullName}': {ex.Message}.");
                }

                if (save != null && valid)
                {
                    yield return save;
                }
            }
        }

        /// <summary>
        /// The first entry leaves the path unchanged and names the main file itself; this order is
        /// also the deletion order.
        /// </summary>
        private static readonly string[] FileSuffixes = new[]
        {
            "",
            ".info",
            ".bak",
            ".info.bak"
        };

        public void LoadFromAutosave()
        {
            LoadFrom(AutosavePath);
        }

        public string AutosavePath
        {
            get
            {
                var config = World.Only<IGameGovernor>().GameConfig;
                // The name includes the configured folder, so the autosave lands at
                // saves/<SaveFolder>/<SaveName>.json.
                return PathForSaveName($"{config.SaveFolder}/{config.SaveName}");
            }
        }

        /// <summary>
        /// Example: campaign/slot1 becomes &lt;persistent&gt;/saves/campaign/slot1.json. The .json
        /// extension is always added here, so names are passed without it.
        /// </summary>
        public static string PathForSaveName(string saveName)
        {
            var fileName = $"{saveName}.json";
            return Path.Combine(Path.Combine(PlatformDependent.PersistentDataPath, SaveFolderName), fileName);
        }

        public static string RelativeSavePath(string path)
        {
            // Both paths are made absolute and use forward slashes, so the prefix test works
            // whatever the separator; a path outside the saves folder is returned absolute.
            var normalizedPath = Path.GetFullPath(path).Replace('\\', '/');
            var normalizedBase = Path.GetFullPath(Path.Combine(PlatformDependent.PersistentDataPath, SaveFolderName)).Replace('\\', '/');
            if (normalizedPath.StartsWith(normalizedBase))
            {
                normalizedPath = normalizedPath.Replace(normalizedBase, "");
                if (normalizedPath.StartsWith("/"))
                {
                    normalizedPath = normalizedPath.Substring(1);
                }
            }

            return normalizedPath;
        }

        public static IEnumerable<string> AllFilesForSaveGamePath(string savePath)
        {
            foreach (var suffix in FileSuffixes)
            {
                yield return savePath + suffix;
            }
        }

        public void PruneForFinalSave()
        {
            // Sets the final-save flag in the empire's custom data and calls ClearSignalsOnly on
            // the map.
            World.Only<Empire>().CustomData.Set("final-save", true);
            World.Only<Things.Maps.Map>().ClearSignalsOnly();
        }

        public async Task<string> SaveData(bool forceAllowed = false)
        {
            if (!GameState.Current.SavingAllowed() && !forceAllowed)
            {
                Debug.Log("Saving blocked at this moment.");
                return null;
            }

            // The scene is read on the calling thread; serialization then runs on a worker task.
            var scene = (MainScene)G.SceneRoot;
            
            return await Task.Run(() =>
            {
                try
                {
                    var salt = (string)G.Scripting.RunCommand("WRITE_SALT");
                    var target = new CheckedWriter(salt);
                    // A false result from the integrity check means state changed while
                    // serializing, so the written text is discarded.
                    if (World.Only<CommandIssuer>().RunWithIntegrityCheck(
                        () =>
                        {
                            scene.SaveTo(target);
                        }))
                    {
                        return target.ToString();
                    }

                    Debug.Log("Concurrent changes happened, aborting save.");
                    return null;
                }
                catch (Exception ex)
                {
                    Debug.Log("Save aborted: "+ex.Message);
                    return null;
                }
            });
        }

        public UIResult Handle(UIEvent evt)
        {
            // With special operations disabled the keys are ignored, which leaves them to other
            // handlers.
            if (!World.Only<UISpecialOps>().IsEnabled)
            {
                return UIResult.Ignored;
            }

            if (evt is UIEKeyDown)
            {
                switch (((UIEKeyDown)evt).Key)
                {
                    case KeyCode.F5:
                    {
                        // F5 needs an Empire in the world; without one the key is neither handled
                        // nor passed on. F9 makes no such check.
                        if (World.Any<Empire>() == null)
                        {
                            // no info about the game, probably can't save yet
                            return UIResult.NotHandledPreventFurther;
                        }
                        
                        HVQuickSavesWindow.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(),
                            new HVQuickSavesWindow.Settings() { service = this, saving = true }
                        );
                        return UIResult.Handled;
                    }
                    case KeyCode.F9:
                    {
                        HVQuickSavesWindow.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(),
                            new HVQuickSavesWindow.Settings() { service = this, loading = true }
                        );
                        return UIResult.Handled;
                    }
                }
            }

            return UIResult.Ignored;
        }
    }
}
