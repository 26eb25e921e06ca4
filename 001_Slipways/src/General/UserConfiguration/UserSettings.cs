/*
 * Holds the user's setting values keyed by setting ID and persists them as settings.json under the
 * platform data path. Values are read lazily with defaults filled in. Change applies a value
 * immediately unless the setting waits for a commit. Commit saves the file, applies delayed
 * settings that changed since the last full apply, and then adjusts screen mode and resolution.
 * LoadOrCreate must be used to create the world's instance so that it applies everything on
 * creation.
 */
using Slipways.General.Canvases;
using Slipways.General.GameData;
using Slipways.General.Gamepads;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.DumbElements;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration.Blocks;
using Meve.Enums;
using Meve.Files;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Slipways.Toplevel.Persistent;

namespace Slipways.General.UserConfiguration
{
    public class UserSettings : Meve.Worlds.Models.Model
    {
        /// <summary>
        /// Only this dictionary is persisted. It can lack IDs until a value is first read or
        /// applied, at which point the setting's default is stored.
        /// </summary>
        [Saved] private Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// This is a snapshot taken by ApplyAll and Commit. Commit compares against it to skip
        /// delayed settings that have not changed.
        /// </summary>
        private Dictionary<string, object> _lastApplied;

        /// <summary>
        /// The flag is true only inside LoadOrCreate, so only instances created during loading
        /// apply themselves in OnFullyInitialized.
        /// </summary>
        private static bool s_loadingSettings = false;

        /// <summary>
        /// When created while the settings are being loaded, apply all settings right away.
        /// </summary>
        protected override void OnFullyInitialized()
        {
            if (s_loadingSettings)
            {
                ApplyAll();
                ApplyResolutionChanges();
            }
        }

        public IEnumerable<Setting> AllSettings => SettingKinds.All;

        /// <summary>
        /// Load the user's settings file if it exists. If it doesn't, present a brand-new config.
        /// </summary>
        public static void LoadOrCreate(World world)
        {
            world.Any<UserSettings>()?.Discard();
            var loadedSuccessfully = false;

            // The finally block resets the flag even when the restore or the default creation
            // throws.
            s_loadingSettings = true;
            try {
                if (SafeFiles.FileExists(FilePath)) {
                    try {
                        SafeFiles.ReadWith(FilePath, reader =>
                        {
                            PersistenceHelpers.GetPersister().RestoreSubtreesInto(world, reader);
                            loadedSuccessfully = true;
                        });
                    } catch (System.Exception e) {
                        UnityEngine.Debug.LogWarning("Unable to read the settings file, using default settings for this session.");
                        UnityEngine.Debug.LogWarning(e);
                    }
                }
                if (!loadedSuccessfully) {
                    // A failed restore may have left partial instances behind, so all are removed
                    // before exactly one default instance is added.
                    while (world.Any<UserSettings>() != null) {
                        world.Any<UserSettings>().Discard();
                    }
                    world.Add(new UserSettings());
                }
            } finally {
                s_loadingSettings = false;
            }
        }

        public void SaveToDisk()
        {
            var path = FilePath;
            SafeFiles.EnsureParentDirectoryExists(path);
            SafeFiles.WriteToFile(path, writer =>
            {
                PersistenceHelpers.GetPersister().SaveSubtrees(World, new[] {this}, writer);
            });
        }

        public static string FilePath => Path.Combine(Platforms.PlatformDependent.PersistentDataPath, "settings.json");

        /// <summary>
        /// This is the untyped counterpart of Get, for callers that only hold a Setting.
        /// </summary>
        public object GetAsObject(Setting setting)
        {
            if (!_values.ContainsKey(setting.ID))
            {
                _values[setting.ID] = setting.GetDefaultValue();
            }

            return _values[setting.ID];
        }

        public T Get<T>(Setting<T> setting)
        {
            if (!_values.ContainsKey(setting.ID))
            {
                _values[setting.ID] = setting.GetDefaultValue();
            }

            return (T) _values[setting.ID];
        }

        /// <summary>
        /// The value is stored either way. A delayed setting keeps its old effect until Commit
        /// applies it.
        /// </summary>
        public void Change<T>(Setting<T> setting, T newValue)
        {
            _values[setting.ID] = newValue;
            if (!setting.IsDelayedUntilCommit)
            {
                setting.Apply(World, newValue);
            }
        }

        public void ApplyAll()
        {
            foreach (var s in SettingKinds.All)
            {
                // Settings added since the file was saved get their defaults here, so every
                // setting ID exists in _values after this loop.
                if (!_values.ContainsKey(s.ID))
                {
                    _values[s.ID] = s.GetDefaultValue();
                }

                s.Apply(World, _values[s.ID]);
            }

            _lastApplied = new Dictionary<string, object>(_values);
        }

        public void Commit()
        {
            SaveToDisk();
            // Delayed settings are compared with Equals on the boxed values. Unchanged ones are
            // not applied again.
            foreach (var s in SettingKinds.All.Where(s =>
                s.IsDelayedUntilCommit && !_values[s.ID].Equals(_lastApplied[s.ID])))
            {
                s.Apply(World, _values[s.ID]);
            }

            ApplyResolutionChanges();

            _lastApplied = new Dictionary<string, object>(_values);
        }

        private void ApplyResolutionChanges()
        {
            var FSmode = UnityEngine.Screen.fullScreenMode;
            var newFSmode = (FullScreenMode) Get<FSMode>(SettingKinds.FullscreenMode);

            var currentResS = Get(SettingKinds.Resolution);
            var (newWidth, newHeight) = SettingKinds.ParseResolution(currentResS);

            // current full screen resolution
            var (resWidth, resHeight) = (UnityEngine.Screen.currentResolution.width, UnityEngine.Screen.currentResolution.height);

            // setting did not change resolution
            if (FSmode == FullScreenMode.ExclusiveFullScreen && newFSmode == FullScreenMode.ExclusiveFullScreen)
                return;

            // if changed windowed -> fullscreen, change resolution twice
            if (FSmode != FullScreenMode.ExclusiveFullScreen && newFSmode == FullScreenMode.ExclusiveFullScreen)
            {
                ChangeResolution(resWidth, resHeight, newFSmode);
                // The second call uses 75% of the resolution read after the first call; for
                // example, 1920×1080 becomes 1440×810.
                ChangeResolution((int)(UnityEngine.Screen.currentResolution.width * 0.75f), (int)(UnityEngine.Screen.currentResolution.height * 0.75f), newFSmode);
                return;
            }

            // if changed fullscreen -> windowed
            if (FSmode == FullScreenMode.ExclusiveFullScreen && newFSmode != FullScreenMode.ExclusiveFullScreen)
            {
                ChangeResolution(newWidth, newHeight, newFSmode);
                return;
            }

            // if fullscreen did not change (both not fullscreen)
            // then change resolution if required 
            if (FSmode != FullScreenMode.ExclusiveFullScreen && newFSmode != FullScreenMode.ExclusiveFullScreen)
            {
                // The chosen resolution is compared against Screen.currentResolution, and the
                // screen is only reset when they differ.
                if(newWidth != resWidth || newHeight != resHeight)
                {
                    ChangeResolution(newWidth, newHeight, newFSmode);
                }
            }
        }

        private void ChangeResolution(int width, int height, FullScreenMode fs)
        {
            Screen.SetResolution(width, height, fs);
            SettingKinds.RefreshResolutionSet();
        }

        public void ForceLowGraphicsSettings()
        {
            Change(SettingKinds.Background, BackgroundLevel.Low);
            Change(SettingKinds.Postprocessing, PostprocessingLevel.Low);
            Change(SettingKinds.Antialiasing, AntialiasingLevel.Off);
        }

        public void ForceIfRequested()
        {
            // Starting with "-low" forces three graphics settings down through Change. Each one
            // applies immediately unless it is delayed until commit.
            if (System.Environment.GetCommandLineArgs().Contains("-low"))
            {
                ForceLowGraphicsSettings();
            }
        }
    }
}
