/*
 * Keeps the persistent list of mod packages found under the mods folder: their display order,
 * which ones are enabled, and errors recorded when a mod failed to load. LoadOrCreate reads the
 * saved state from a JSON file in persistent data, adds the list to the world and binds it to a
 * file resolver. Binding scans the directories, drops ids that are no longer on disk and appends
 * newly found ones. When a saved game is being restored, the active mods from its configuration
 * replace both the order and the active set. Parsed mod metadata is cached per id until Refresh.
 * Enabling, disabling and reordering raise change notifications, and SaveToDisk writes the state
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Worlds.Models;
using System;
using System.IO;
using Newtonsoft.Json;
using Slipways.General.GameData;
using Slipways.General.GameData.Files;
using Slipways.General.Modding.Mods;
using Slipways.General.Platforms;
using Slipways.Toplevel.Persistent;
using Slipways.Main.Scripts;
using Slipways.Main;
using Meve.Worlds;
using Meve.Worlds.Scenes;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Persistence;
using Meve.Files;
using Meve.Extensions;
using UnityEngine;
using Slipways.General.Features;
using Slipways.General.Bugs;
using Slipways.Loading;

namespace Slipways.General.Modding.Mods
{
    [Transient]
    public class ModList : Model
    {
        [Serializable]
        private class ModListState
        {
            [JsonProperty]
            public List<string> modOrder = new List<string>();

            [JsonProperty]
            public HashSet<string> activeIds = new HashSet<string>();

            [JsonProperty]
            public Dictionary<string, ModLoadingError> loadingErrors = new Dictionary<string, ModLoadingError>();
        }

        private IFileResolver _resolver;
        private ModListState _state = new ModListState();
        /// <summary>
        /// Parsed metadata per id, filled lazily by ModWithId, emptied by Refresh and never saved.
        /// </summary>
        private Dictionary<string, UnloadedMod> _modObjects = new Dictionary<string, UnloadedMod>();
        private bool _modsScanned;
        private bool _devMode;

        /// <summary>
        /// Filters modOrder so that enabled mods come out in the player's order; e.g. order a, b, c
        /// with active {c, a} yields a, c.
        /// </summary>
        public IEnumerable<string> ActiveIdsInOrder => _state.modOrder.Where(id => _state.activeIds.Contains(id));
        public IEnumerable<string> AvailableIds => _state.modOrder;
        public bool DeveloperMode => _devMode;

        private void Bind(IFileResolver resolver)
        {
            _resolver = resolver;
            Directory.CreateDirectory(FeatureFlags.ModPath);
            
            ScanAvailableMods();
        }

        private void ScanAvailableMods()
        {
            if (_modsScanned) return;
            _modsScanned = true;

            // Cuts the .pkg.py suffix, so a package in directory mods/foo gets the id
            // mods/foo/mod.
            var rPackageEnd = new Regex(@"\.pkg\.py$");
            var allDirs = this._resolver.ListDirectories("mods/").ToList();
            var modPackages = _resolver
                .ListDirectories("mods/")
                .Select(dir => dir + "/mod.pkg.py")
                .Where(pkgFile => this._resolver.FileExists(pkgFile))
                .Select(pkgFile => rPackageEnd.Replace(pkgFile, ""))
                .ToArray();

            // Ids whose package has vanished are dropped and the rest keep their relative order;
            // new packages are appended at the end in listing order.
            _state.modOrder.RemoveAll(id => !modPackages.Contains(id));
            foreach (string id in modPackages)
                if (!_state.modOrder.Contains(id))
                    _state.modOrder.Add(id);

            _state.activeIds.RemoveWhere(id => !_state.modOrder.Contains(id));
        }

        public static IFileResolver WrapResolverWithModSources(IFileResolver main)
        {
            var modsResolver = new FolderListFileResolver(new[] { FeatureFlags.ModPath });

            // Paths under mods/ are served from the local mod folder, and every other path goes to
            // the main resolver.
            return BranchedFileResolver.Make()
                .Delegate("mods/", modsResolver, removePrefix: true)
                .Delegate("", main, removePrefix: false);
        }

        public static ModList LoadOrCreate(World world, IFileResolver resolver)
        {
            world.Any<ModList>()?.Discard();
            var list = new ModList();

            string file = Filename;
            if (SafeFiles.FileExists(file))
            {
                try
                {
                    SafeFiles.ReadWith(file, reader =>
                    {
                        var persister = PersistenceHelpers.GetPersister();
                        list._state = persister.LoadCustomData<ModListState>(reader);
                    });
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Could not read mod list state, starting with a clean one.");
                    Debug.LogWarning(e);
                    world.Any<ModList>()?.Discard();
                }
            }

            if (list._state == null)
            {
                list._state = new ModListState();
            }

            // Bind scans the disk, so the loaded order is reconciled with the disk before the
            // saved-game override below.
            world.Add(list);
            list.Bind(resolver);

            var root = SceneRoot.GetCurrentRoot<MainScene>();
            // A restored game imposes its own active mods as both the order and the active set.
            // Because the scan has already run, other available mods are not added back until
            // Refresh.
            if (root != null && root.RestoringFromSavedData)
            {
                var order = root.Configuration.ActiveModsInOrder;
                list._state.modOrder = order.ToList();
                list._state.activeIds = order.ToSet();
            }

            // Decided once at load; toggling that mod later does not change the flag.
            list._devMode = list._state.activeIds.Contains("mods/devmode/mod");

            return list;
        }

        public void SaveToDisk()
        {
            var persister = PersistenceHelpers.GetPersister();
            SafeFiles.WriteToFile(Filename, writer => persister.SaveCustomData(writer, _state));
        }

        private static string Filename =>
            Path.Combine(PlatformDependent.PersistentDataPath, "mods.json");


        // External API
        public UnloadedMod ModWithId(string id)
        {
            ScanAvailableMods();
            // Unknown ids give null, which ActiveModNames filters out.
            if (!_state.modOrder.Contains(id))
                return null;

            if (!_modObjects.ContainsKey(id))
            {
                var scripting = Services.Get<ScriptingService>();
                _modObjects[id] = UnloadedMod.Parse(scripting, this._resolver, id);
            }

            return _modObjects[id];
        }

        public IEnumerable<UnloadedMod> GetAvailableMods() => _state.modOrder.Select(ModWithId);

        public bool AreAnyModsActive => _state.activeIds.Count > 0;

        /// <summary>
        /// Enumerates the set directly, so the names do not follow modOrder.
        /// </summary>
        public IEnumerable<string> ActiveModNames => _state.activeIds.Select(id => ModWithId(id)?.Name).NotNull();

        internal void ReportLoadingErrorAndReload(string modId, Exception e)
        {
            Debug.LogWarning("Mod loading error for: " + modId);
            Debug.LogWarning(e);

            // The id may be a path inside a mod, so it is normalized from its second segment; e.g.
            // mods/foo/scripts/a.py becomes mods/foo/mod. With fewer than three segments nothing
            // is recorded, but the reload still happens.
            var parts = modId.Split('/');
            if (parts.Length < 3)
            {
                modId = null;
            }
            else
            {
                modId = "mods/" + parts[1] + "/mod";
            }

            if (modId != null)
            {
                var loadingError = new ModLoadingError(modId, e);
                _state.loadingErrors[modId] = loadingError;

                SetEnabled(modId, false);
                SaveToDisk();
            }

            BugCatcher.SilenceUntilReload();
            ReloadEnvironment();
        }

        internal ModLoadingError ErrorFor(string modId) =>
            _state.loadingErrors.GetOrDefault(modId);

        internal bool WereLoadingErrorsCaptured() =>
            _state.loadingErrors.Count > 0;

        internal void ClearAllLoadingErrors()
        {
            _state.loadingErrors.Clear();
            TriggerChange();
        }

        public void ReloadEnvironment()
        {
            GameSetupService.InvalidateSnapshots(); // Invalidate any open snapshots
            LoadingScene.Load("PreparationScene");
        }

        internal void Refresh()
        {
            Debug.Log("Rescanning local mod list...");
            // Resetting the flag and the cache makes the next access rescan the disk and re-parse
            // every package.
            _modsScanned = false;
            _modObjects.Clear();
            this.ScanAvailableMods();
            TriggerChange();
        }

        internal void SetEnabled(string modId, bool enabled)
        {
            // Only enabling requires the mod to be available; disabling an unknown id leaves the
            // set unchanged.
            if (!_state.modOrder.Contains(modId) && enabled)
                throw new InvalidOperationException($"Cannot enable this mod - it's not currently available on disk: {modId}");

            if (enabled)
                _state.activeIds.Add(modId);
            else
                _state.activeIds.Remove(modId);
            TriggerChange();
        }

        internal void MoveEarlier(string modId)
        {
            // e.g. a, b, c with c moved earlier: index 2, removal leaves a, b, and insertion at 1
            // gives a, c, b. Unknown ids and the first item return without raising a change.
            int index = _state.modOrder.IndexOf(modId);
            if (index == -1) return;
            if (index == 0) return;
            _state.modOrder.Remove(modId);
            _state.modOrder.Insert(index - 1, modId);
            TriggerChange();
        }

        internal void MoveLater(string modId)
        {
            int index = _state.modOrder.IndexOf(modId);
            if (index == -1) return;
            // e.g. a, b, c with a moved later: removal leaves b, c, and insertion at 1 gives b, a,
            // c.
            if (index == _state.modOrder.Count - 1) return;
            _state.modOrder.Remove(modId);
            _state.modOrder.Insert(index + 1, modId);
            TriggerChange();
        }
    }
}
