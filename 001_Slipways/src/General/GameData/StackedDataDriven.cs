/*
 * Keeps, per data-driven type T, a stack of definitions for each ID with one layer per data
 * source, so later sources override earlier ones and unloading a source uncovers what it covered.
 * ReadFrom parses the sheet named by T's SheetName with the row reader T builds, skips rows whose
 * variant prefixes are not enabled, and pushes values or removal markers onto the top of each ID's
 * stack. UnloadData takes a source's layers out wherever they sit. All shows only each stack's top
 * layer, hiding IDs topped by a removal marker, and AllList caches those visible values after each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using UnityEngine;
using Dorsadex;
using Dorsadex.DataDrivens;
using Dorsadex.Exceptions;

namespace Slipways.General.GameData
{
    public abstract class StackedDataDriven<T> : DataDriven where T : DataDriven {
        /// <summary>
        /// Static fields exist once per closed generic type, so each T has its own stacks. Index 0
        /// is the newest layer, a null Value is a removal marker, and a list is never empty while
        /// its key is present.
        /// </summary>
        private static Dictionary<string, List<(string SourceID, T? Value)>> s_values = new Dictionary<string, List<(string, T?)>>();
        private static HashSet<string> s_meaningfulSources = new HashSet<string>();
        private static readonly Regex RVariantReq = new Regex(@"^\[([a-zA-Z0-9_:]+)\]");

        /// <summary>
        /// Receives the s_values dictionary itself, so s_values must stay declared above this line
        /// and be cleared in place rather than replaced; the count lambda reads s_valuesAsList on
        /// every call, so later reassignments are seen.
        /// </summary>
        public static readonly DataAccessDictionary All = new DataAccessDictionary(typeof(T), s_values, () => s_valuesAsList.Count);
        private static List<T> s_valuesAsList = new List<T>();

        public static void ClearData() {
            s_values.Clear();
            s_valuesAsList.Clear();
            s_meaningfulSources.Clear();
        }
        
        public static void ReadFrom(string sourceID, IDataSource source, ServiceRegistry services) {
            var enabledVariants = services.Get<GameSetupService>().EnabledVariants;
            var readRow = GetRowReaderFromSubclass(services);
            var sheetName = GetSheetNameFromSubclass();

            // Set by any row that is read or that removes an existing ID; only then is the cache
            // refreshed and the source recorded for unloading.
            var anyValidSourceYet = false;

            foreach (var row in DataSources.Data(source, sheetName)) {
                bool skipRow = false;
                string id = DataRowCommonParsing.ID(row);
                
                // Strips leading variant prefixes one at a time: "[difficulty:tough][lang:en] foo"
                // is kept as ID "foo" only if both variants are enabled, and one disabled variant
                // skips the whole row.
                while (id.StartsWith("[")) {
                    var match = RVariantReq.Match(id);
                    if (!match.Success) throw new ParseException(
                        "ID starts with '[', but does not contain a correct variant condition " +
                        "(eg: '[difficulty:tough]' or similar)."
                    );
                    var variantReq = match.Groups[1].ToString();

                    if (!enabledVariants.Contains(variantReq)) {
                        skipRow = true;
                        break;
                    }

                    id = RVariantReq.Replace(id, "").Trim();
                    row.OverrideID(id);
                }

                if (skipRow) continue;

                // A "-" or "!" prefix hides the ID by pushing a null layer for this source; it
                // does nothing when no source has defined that ID.
                if (id.StartsWith("-") || id.StartsWith("!")) {
                    var removedID = id.Substring(1);

                    if (s_values.ContainsKey(removedID)) {
                        s_values[removedID].Insert(0, (sourceID, null));
                        anyValidSourceYet = true;
                    }
                } else if (!id.StartsWith("//")) {
                    try {
                        // Set before reading, so a row whose reader throws still makes the source
                        // count as meaningful.
                        anyValidSourceYet = true;
                        var value = readRow(row!);

                        if (value != null) {
                            // The stack is keyed by the ID the reader returns, which can differ
                            // from the row's ID; a null result adds nothing.
                            if (!s_values.ContainsKey(value.ID)) {
                                s_values[value.ID] = new List<(string, T?)>();
                            }
                            s_values[value.ID].Insert(0, (sourceID, value));
                        }
                    } catch (Exception ex) {
                        // A failing row is logged and skipped, and reading goes on with the next
                        // row.
                        Debug.LogWarning(ex.Message + " (skipping this row: " + DataRowCommonParsing.String(row, "ID") + ")");
                        Debug.LogWarning(ex);
                    }
                }
            }

            if (anyValidSourceYet) {
                RefreshDerivedInfo();
                s_meaningfulSources.Add(sourceID);
            }
        }

        public static void UnloadData(string sourceID) {
            if (!s_meaningfulSources.Contains(sourceID)) return;

            var removables = new List<string>();
            
            foreach (var (key, list) in s_values) {
                // The index advances only when nothing is removed, since RemoveAt shifts later
                // items down; a key is queued once its list empties, and keys are removed after
                // the loop because changing a dictionary while enumerating it throws.
                for (var i = 0; i < list.Count;) if (list[i].SourceID == sourceID) {
                    list.RemoveAt(i);
                    if (list.Count == 0) {
                        removables.Add(key);
                    }
                } else {
                    i++;
                }
            }

            foreach (var key in removables) {
                s_values.Remove(key);
            }
            
            s_meaningfulSources.Remove(sourceID);
            RefreshDerivedInfo();
        }

        private static void RefreshDerivedInfo() {
            // Rebuilt as a new list of the visible values; Count and AllList report this snapshot
            // rather than s_values directly.
            s_valuesAsList = All.Values.ToList();
        }

        /// <summary>
        /// T must declare a static CreateRowReader taking either no arguments or the
        /// service registry.
        /// </summary>
        private static Func<IDataRow, T?> GetRowReaderFromSubclass(ServiceRegistry services) {
            const BindingFlags BIND_FLAGS = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var reader = typeof(T).GetMethod(
                "CreateRowReader", BIND_FLAGS
            );
            if (reader == null)
                throw new InvalidOperationException(typeof(T).Name + " should declare a CreateRowReader() method.");

            object[] args = Array.Empty<object>();
            if (reader.GetParameters().Length == 1) {
                args = new object[]{ services };
            }

            // The returned object must be a Func<IDataRow, T?>, or the cast throws
            // InvalidCastException.
            return (Func<IDataRow, T?>)reader.Invoke(null, args)!;
        }
        
        private static string GetSheetNameFromSubclass() {
            const BindingFlags BIND_FLAGS = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var reader = typeof(T).GetProperty(
                "SheetName", BIND_FLAGS
            );
            if (reader == null)
                throw new InvalidOperationException(typeof(T).Name + " should declare a SheetName property.");

            return (string)reader.GetValue(null);
        }

        protected StackedDataDriven(string id) : base(id) { }
        
        public static IReadOnlyList<T> AllList => s_valuesAsList;

        public class DataAccessDictionary : IReadOnlyDictionary<string, T>, IDataDrivenLookup {
            private Type _ownerClass;
            private Dictionary<string, List<(string SourceID, T? Value)>> _values;
            private Func<int> _getTotalCount;

            public DataAccessDictionary(
                Type ownerClass,
                Dictionary<string, List<(string, T?)>> values,
                Func<int> totalCount
            ) {
                _ownerClass = ownerClass;
                _values = values;
                _getTotalCount = totalCount;
            }
            
            /// <summary>
            /// Example: after source A defines "x" and source B later removes it, "x" holds [(B,
            /// null), (A, xA)], so it is left out here and ContainsKey, TryGetValue and the indexer
            /// all treat it as missing.
            /// </summary>
            private IEnumerable<KeyValuePair<string, T>> GetPairs() => _values
                .Select(kvp => new KeyValuePair<string, T?>(kvp.Key, kvp.Value[0].Value))
                .Where(kvp => kvp.Value != null)!;
            
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
            public IEnumerator<KeyValuePair<string, T>> GetEnumerator() => GetPairs().GetEnumerator();
            public int Count => _getTotalCount();
            public bool ContainsKey(string key) => _values.ContainsKey(key) && _values[key][0].Value != null;
            
            public bool TryGetValue(string key, out T value) {
                value = default(T)!;
                if (!_values.TryGetValue(key, out var list)) return false;
                value = list[0].Value!;
                return value != null;
            }
            
            /// <summary>
            /// Throws KeyNotFoundException both for unknown IDs and for IDs whose top layer is a
            /// removal marker.
            /// </summary>
            public T this[string key] {
                get {
                    T? value = default;
                    if (_values.TryGetValue(key, out var list)) {
                        value = list[0].Value;
                    }
                    if (value == null) throw new KeyNotFoundException(
                        "There is no " + _ownerClass.Name + " defined with ID: '" + key + "'"
                    );
                    return value;
                }
            }

            public DataDriven Get(string id) => (DataDriven)this[id];
            
            public IEnumerable<string> Keys => GetPairs().Select(kvp => kvp.Key);
            public IEnumerable<T> Values => GetPairs().Select(kvp => kvp.Value);
        }
    }

}
