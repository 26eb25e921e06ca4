/*
 * Gives scripts a global named storage that keeps dictionaries in files named storage-<id>.json
 * inside the saves folder, one file per validated ID. Load reads a file through the shared
 * persister and converts plain dictionaries and lists into ShDict and ShList. Save does the
 * reverse and writes through SafeFiles. Any failed load turns saving off for the rest of this
 * object's life, so later Save calls write nothing.
 */
using UnityEngine;
using Meve.Extensions;
using Meve.Files;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Slipways.Main.Scripts.Compat;
using Slipways.Toplevel.Persistent;

namespace Slipways.Main.Persistence
{
    [Transient]
    public class ScriptableStorage : Model
    {
        private static readonly Regex RValidId = new Regex(@"^[a-zA-Z0-9_-]+$");

        public bool SavingDisabled { get; set; }

        protected override void OnInitialize()
        {
            G.Scripting.RegisterPersistentGlobal("storage", this, this);
        }

        public System.Collections.Generic.IDictionary<object, object> Load(string id, System.Collections.Generic.IDictionary<object, object> defaults = null)
        {
            var filePath = GenerateFilename(id);
            // A missing file returns the caller's defaults, or a new empty ShDict when none are
            // given.
            var shdata = defaults ?? new ShDict();
            if (!SafeFiles.FileExists(filePath))
            {
                return shdata;
            }
            
            try
            {
                var persister = PersistenceHelpers.GetPersister();
                shdata = SafeFiles.ReadWith(filePath, (reader) =>
                {
                    var result = persister.LoadCustomData<System.Collections.Generic.Dictionary<string, object>>(reader);
                    
                    // When the persister yields null, the defaults argument is returned exactly as
                    // passed, so this path can return null where the missing-file path returns an
                    // empty ShDict.
                    if (result == null)
                    {
                        Debug.LogWarning($"Storage file '{id}' corrupted, falling back to defaults.");
                        return defaults;
                    }
                    else
                    {
                        return (System.Collections.Generic.IDictionary<object, object>)ToPython(result);
                    }
                });
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Unable to load data for storage ID: {id}: {e.Message}");
                Debug.LogWarning(e);
                // With saving off, Save cannot overwrite the file that failed to load.
                SavingDisabled = true;
            }

            return shdata;
        }

        public void Save(string id, System.Collections.Generic.IDictionary<object, object> data)
        {
            if (SavingDisabled)
            {
                return;
            }

            var filePath = GenerateFilename(id);
            SafeFiles.EnsureParentDirectoryExists(filePath);

            var persister = PersistenceHelpers.GetPersister();
            var textWriter = new StringWriter(CultureInfo.InvariantCulture);
            persister.SaveCustomData(textWriter, FromPython(data));
            SafeFiles.WriteToFile(filePath, textWriter.ToString());
        }

        public static object FromPython(object obj)
        {
            if (obj is System.Collections.Generic.IDictionary<object, object>)
            {
                var dict = new System.Collections.Generic.Dictionary<string, object>();
                foreach (var kvp in (System.Collections.Generic.IDictionary<object, object>)obj)
                {
                    // Keys are converted with ToString, so keys 1 and "1" land on the same entry
                    // and the later one wins. Nested dictionaries are converted recursively, but
                    // list elements are copied as they are.
                    dict[kvp.Key.ToString()] = FromPython(kvp.Value);
                }

                return dict;
            }
            else if (obj is System.Collections.Generic.IList<object>)
            {
                var list = new System.Collections.Generic.List<object>();
                list.AddRange((System.Collections.Generic.IList<object>)obj);
                return list;
            }
            else
            {
                return obj;
            }
        }

        public static object ToPython(object obj)
        {
            // Only string-keyed Dictionary values and IList values are converted. List elements
            // are copied without recursion, so a dictionary inside a list stays a plain
            // Dictionary.
            if (obj is System.Collections.Generic.Dictionary<string, object>)
            {
                System.Collections.Generic.IDictionary<object, object> shdata = new ShDict();
                foreach (var kvp in (System.Collections.Generic.Dictionary<string, object>)obj)
                {
                    shdata[kvp.Key] = ToPython(kvp.Value);
                }

                return shdata;
            }
            else if (obj is System.Collections.IList)
            {
                var shlist = new ShList();
                ((System.Collections.Generic.IList<object>)shlist).AddRange(((System.Collections.IList)obj).Cast<object>());
                return shlist;
            }
            else
            {
                return obj;
            }
        }

        private static string GenerateFilename(string id)
        {
            // Example: ID prefs maps to <persistent>/saves/storage-prefs.json.
            EnsureIdValid(id);
            return SavingLoading.PathForSaveName($"storage-{id}");
        }

        private static void EnsureIdValid(string id)
        {
            // validate ID so that there's no chance of path breaches
            if (!RValidId.IsMatch(id))
            {
                // The pattern also accepts underscores and rejects an empty ID, so IDs such as a/b
                // or ../x throw before any path is built.
                throw new ArgumentException($"Invalid storage ID (letters, numbers, dashes only): '{id}'.");
            }
        }
    }
}
