/*
 * Stores keyed values under a storage ID as a model in the world and mirrors them to a file. Set
 * writes into the model's custom data, raises a change and rewrites the file when auto-save is on;
 * GetBag and LoadOrCreate find the bag for an ID, restoring it from disk when a file exists.
 * BagCombo lets a combobox read and write one key of a bag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Meve.Files;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.UI;
using Slipways.General.UI.Comboboxes;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Persistence;
using Slipways.Toplevel.Persistent;
using UnityEngine;

namespace Slipways.General.Persistence {
    public class SavedBag : Model {
        [Saved]
        public string StorageID { get; private set; }

        [Saved]
        public bool AutoSave { get; private set; }

        private SavedBag() {
        }

        public SavedBag(string storageID, bool autoSave) {
            StorageID = storageID;
            AutoSave = autoSave;
        }

        public object GetObject(string key, object defaultValue = null) {
            return Get(key, defaultValue);
        }

        public void SetObject(string key, object value) {
            Set(key, value);
        }

        public T Get<T>(string key, T defaultValue = default) {
            return CustomData.GetAsOr(key, defaultValue);
        }

        public void Set<T>(string key, T value) {
            CustomData.Set(key, value);
            // The change is raised before any save, so it has already happened even if writing the
            // file then throws.
            TriggerChange();
            if (AutoSave) {
                SaveToDisk();
            }
        }

        public IComboboxData ComboboxModel<T>(
            IView owner, string key, IEnumerable<T> options, T defaultValue, BagComboScript script
        ) {
            return new BagCombo<T>(this, owner, key, options, defaultValue, script);
        }

        public class BagComboScript {
            public Func<object, Tooltip> optionToTooltip;
            public Func<object, string> optionToString;
            public Func<object, bool> optionEnabled;

            public Action<object> whenSelected;
        }

        /// <summary>
        /// Adapts one key of a bag to a combobox: options are copied once at construction, while
        /// the selected value is read from the bag on each query.
        /// </summary>
        public class BagCombo<T> : IComboboxData {
            private SavedBag _bag;
            private IView _owner;
            private string _key;
            private List<T> _options;
            private IList<object> _optionList;
            private T _defaultValue;
            private BagComboScript _script;

            public BagCombo(SavedBag bag, IView owner, string key, IEnumerable<T> options, T defaultValue,
                            BagComboScript script) {
                _bag = bag;
                _owner = owner;
                _key = key;
                _options = options.ToList();
                _optionList = _options.Cast<object>().ToList();
                _defaultValue = defaultValue;
                // A null script becomes one whose delegates are all null.
                _script = script ?? new BagComboScript();
            }

            public IList<object> Options => _optionList;

            /// <summary>
            /// Reads the stored value, or the default when the key is unset, and returns the first
            /// option equal to it; if none matches, the result is default(T).
            /// </summary>
            public object SelectedOption => _options.FirstOrDefault(o => _bag.Get(_key, _defaultValue)!.Equals(o));

            public void Select(object optionObj) {
                var option = (T) optionObj;
                _bag.Set(_key, option);
                // Writes the file whatever AutoSave is, after Set has already saved once when it
                // is on.
                _bag.SaveToDisk();
                _script.whenSelected?.Invoke(optionObj);
            }

            public void ListenToChanges(Action callback) {
                // The subscription is on the bag as a whole, with no filter for this combo's key.
                _bag.ListenTo(Model.Events.AfterChanged, callback, _owner);
            }

            public string OptionToString(object option) {
                return G.Scripting.RunGuarded(() => _script.optionToString(option));
            }

            public Tooltip OptionToTooltip(object option) {
                return G.Scripting.RunGuarded(() => _script.optionToTooltip(option));
            }

            public bool IsOptionEnabled(object option) {
                return G.Scripting.RunGuarded(() => _script.optionEnabled(option));
            }

            public bool IsOptionVisible(object option) {
                return true;
            }
        }

        /// <summary>
        /// Any bag with this ID already in the world is discarded first, so the file contents
        /// replace it rather than adding a duplicate. A file that cannot be opened throws unless
        /// throwsOnFailure is false; then it gives an empty bag, as an unreadable one does.
        /// </summary>
        public static SavedBag LoadOrCreate(World world, string storageID, bool autoSave = false, bool throwsOnFailure = true) {
            var existingBag = BagFromWorld(world, storageID);
            existingBag?.Discard();

            var success = false;
            var filepath = FilePath(storageID);
            if (File.Exists(filepath)) {
                StreamReader ir = null;
                try {
                    ir =
                        new StreamReader(File.Open(filepath, FileMode.Open, FileAccess.Read, FileShare.Read),
                                         Encoding.UTF8);
                    PersistenceHelpers.GetPersister()
                                      .RestoreSubtreesInto(world, ir);
                    success = true;
                } catch (Exception e) when (ir != null || !throwsOnFailure) {
                    Debug.LogWarning("Unable to read data bag from " + Path.GetFileName(filepath) +
                                     ", empty used.");
                    Debug.LogWarning(e);
                } finally {
                    ir?.Dispose();
                }
            }

            // A missing file also lands here, giving a fresh empty bag with the requested
            // auto-save setting.
            if (!success) {
                return world.Add(new SavedBag(storageID, autoSave));
            }

            // The restored bag is looked up by ID, so the autoSave argument is not applied here;
            // if the file held no bag with this ID, the result is null.
            return BagFromWorld(world, storageID);
        }

        public static SavedBag GetBag(World world, string storageID) {
            // Loads only when no bag with this ID is in the world, using LoadOrCreate's defaults:
            // auto-save off, and throwing if the file cannot be opened.
            return BagFromWorld(world, storageID)
                ?? LoadOrCreate(world, storageID);
        }

        private static SavedBag BagFromWorld(World world, string storageID) {
            return world.All<SavedBag>().FirstOrDefault(b => b.StorageID == storageID);
        }

        public void SaveToDisk() {
            var fullPath = FilePath(StorageID);
            SafeFiles.EnsureParentDirectoryExists(fullPath);
            // The file is overwritten, not appended to, and holds only this bag's subtree.
            using var sw = new StreamWriter(fullPath, false, Encoding.UTF8);
            PersistenceHelpers.GetPersister()
                              .SaveSubtrees(World, new[] {this}, sw);
        }

        public static string FilePath(string storageID) {
            return SavingLoading.PathForSaveName(storageID);
        }
    }
}
