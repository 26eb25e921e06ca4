/*
 * Builds filter entries for package data lists and the options for reading them. ReadPackageList
 * reads one package by wrapping it in a one-element array and passing everything else unchanged to
 * ReadMergedList. Filters turn a language, difficulty, mode or key into aspect strings such as
 * "lang:en", Entry carries those aspects plus an optional value, and the / operators chain several
 * filters and a value into one entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.General.GameData {
    public static partial class PackageFiltering {
        public static IEnumerable<string> ReadPackageList(
            GamePackage pkg, IReadOnlyCollection<string> enabledVariants, string listName,
            Flags flags=Flags.Defaults
        ) => ReadMergedList(
            new GamePackage[]{ pkg }, enabledVariants, listName, flags
        );

        public static class Filters {
            public static Entry Difficulty(string difficultyLevel) => Entry.Aspect("difficulty:"+difficultyLevel);
            public static Entry Key(string key) => Entry.Aspect("key:"+key);
            public static Entry Lang(string lang) => Entry.Aspect("lang:"+lang);
            public static Entry IngameOnly() => Entry.Aspect("ingame");
            public static Entry MenuOnly() => Entry.Aspect("menu");
            public static Entry Mode(string mode) => Entry.Aspect("mode:"+mode);

            /// <summary>
            /// Parametrized filters map to Func&lt;string, Entry&gt; factories, while ingame_only
            /// and menu_only map to ready-made entries, so a caller has to check which kind a name
            /// gives before using it.
            /// </summary>
            public static Dictionary<string, object> FilterFunctions() => new Dictionary<string, object>(){
                ["difficulty"] = (Func<string, Entry>)Difficulty,
                ["key"] = (Func<string, Entry>)Key,
                ["lang"] = (Func<string, Entry>)Lang,
                ["ingame_only"] = Entry.Aspect("ingame"),
                ["menu_only"] = Entry.Aspect("menu"),
                ["mode"] = (Func<string, Entry>)Mode,
            };
        }
        public class Entry {
            /// <summary>
            /// Only the first "key:" aspect counts, and Key is null when there is none;
            /// RequiredVariants yields every other aspect.
            /// </summary>
            public string? Key => Aspects.FirstOrDefault(a => a.StartsWith("key:"))?.Replace("key:", "");
            public IEnumerable<string> RequiredVariants => Aspects.Where(a => !a.StartsWith("key:"));
            
            public Entry(string? value, IEnumerable<string>? aspects=null) {
                Aspects = aspects?.ToArray() ?? new string[0];
                Value = value;
            }

            public static Entry Aspect(string aspect) => new Entry(null, new string[]{aspect});
            public string[] Aspects { get; }
            public string? Value { get; }

            /// <summary>
            /// The left value wins when both sides have one, and aspects keep left-then-right
            /// order. Example: Filters.Lang("en") / Filters.Key("x") / "a.txt" gives aspects
            /// ["lang:en", "key:x"], value "a.txt", Key "x" and RequiredVariants ["lang:en"].
            /// </summary>
            public static Entry operator/(Entry a, Entry b) => new Entry(
                a.Value ?? b.Value,
                a.Aspects.Concat(b.Aspects)
            );

            /// <summary>
            /// A string on either side replaces the value and keeps the entry's aspects.
            /// </summary>
            public static Entry operator/(Entry a, string b) => new Entry(b, a.Aspects);
            public static Entry operator/(string b, Entry a) => new Entry(b, a.Aspects);
        }
        
        [Flags]
        public enum Flags {
            Defaults = 0,
            MustExactlyMatchFilters = 1 << 0,
            ResolveAsPackagePaths = 1 << 1,
        }
    }
}
