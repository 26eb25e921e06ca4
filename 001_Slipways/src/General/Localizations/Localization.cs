/*
 * Holds the translation table and per-locale grammar rules as static state, and turns string IDs
 * plus parameters into display text. FeedTranslations fills the table from data rows, and
 * FeedLocaleRules installs plural, ordinal and sentence functions from a script. L looks a string
 * up and then substitutes numbered placeholders through PlaceholderRegex and ResolvePlaceholder,
 * which can route numbers through the plural rule. MakeSentence, Plural, Ordinal and
 * PlanetTypeReferenced need FeedLocaleRules to have run first, because the rules start out null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using UnityEngine;
using Dorsadex;

namespace Slipways.General.Localizations {
    public static class Localization {
        private static readonly List<Regex> s_placeholderRegexes = new List<Regex>();

        public static Dictionary<string, string> s_translations = new Dictionary<string, string>();
        public static LocaleRules                s_rules        = null;

        /// <summary>
        /// Matches a placeholder suffix such as "|unit:ship", capturing the unit name.
        /// </summary>
        private static readonly Regex RWithUnit = new Regex(@"^\|unit:(\w+)$");
        private static readonly Regex ROnlyASingleRef = new Regex(@"^\[\[[^]]+\]\]$");
        
        /// <summary>
        /// Indexed by the digit count of a number: entry 5 serves five-digit numbers, and counts
        /// past the end use the last entry.
        /// </summary>
        private static readonly List<(string, int)> Formats = new List<(string, int)> {
            ("{0:F0}", 0),
            ("{0:F0}", 0),
            ("{0:F0}", 0),
            ("{0:F0}", 0),
            ("{0:F2}K", 1000),
            ("{0:F1}K", 1000),
            ("{0:F0}K", 1000),
            ("{0:F2}M", 1000000),
            ("{0:F1}M", 1000000),
            ("{0:F0}M", 1000000)
        };

        private static readonly Regex RTag        = new Regex("<([^>]*?)>");
        private static readonly Regex RWhitespace = new Regex("\\s+");

        public static void ClearTranslations() {
            s_translations.Clear();
        }

        /// <summary>
        /// Only categories whose name starts with "Text" are read; a row whose ID repeats
        /// overwrites the earlier text.
        /// </summary>
        public static void FeedTranslations(IDataSource dataSource) {
            var localizationCategories = dataSource.Categories.Where(category => category.StartsWith("Text"));

            foreach (var translationRow in dataSource.Data(localizationCategories)) {
                LoadTranslation(translationRow);
            }
        }

        /// <summary>
        /// The script's code is bound onto a fresh LocaleRules, replacing any rules installed
        /// before.
        /// </summary>
        public static void FeedLocaleRules(ScriptingService scripting, string rulesClass) {
            var code   = scripting.RunCommand(rulesClass);
            var script = scripting.SetupMethodAccess(new LocaleRules(), code);
            s_rules = script;
        }

        private static void LoadTranslation(IDataRow row) {
            string text = row.String("Text");

            // Blank cells are skipped, so the key stays absent and L falls back to its marked
            // output.
            if (string.IsNullOrWhiteSpace(text)) {
                return;
            }

            s_translations[row.ID()] = text.Trim();
        }

        /// <summary>
        /// planetTypeReferenced starts as a lowercasing function, which stays in place unless the
        /// rules setup supplies another.
        /// </summary>
        public class LocaleRules {
            public Func<int, string, string> plural;
            public Func<int, string>         ordinal;
            public Func<string, string>      makeSentence;

            [OptionalRule]
            public Func<string, string> planetTypeReferenced = str => str.ToLowerInvariant();
        }

        /// <summary>
        /// Null values are listed as missing. Every other value adds its length to chars and its
        /// space count plus one to words, so "Build a slipway" counts as three words.
        /// </summary>
        public static void ReportStats() {
            int translations = 0;
            int missing      = 0;
            int words        = 0;
            int chars        = 0;

            var missingKeys = new List<string>();

            foreach (var kvp in s_translations) {
                if (kvp.Value == null) {
                    missingKeys.Add(kvp.Key);
                    continue;
                }

                ++translations;
                chars += kvp.Value.Length;
                words += kvp.Value.Count(c => c == ' ') + 1;
            }

            Debug.Log($"Total translation keys: {translations}\nTotal chars: {chars}\nTotal words: {words}.");

            if (missingKeys.Count > 0) {
                Debug.Log("Missing keys:\n" + missingKeys.JoinToString("\n"));
            }
        }

        /// <summary>
        /// Missing translations are wrapped in parentheses so they stand out: fallback "Ship" gives
        /// "(Ship)", and no fallback gives the ID in parentheses. An empty fallback is returned as
        /// is, for text that may stay blank.
        /// </summary>
        public static string L(string stringID, string fallbackValue = null) {
            s_translations.TryGetValue(stringID, out string output);

            if (output != null) {
                return output;
            }

            if (fallbackValue != null) {
                if (fallbackValue == "") {
                    return fallbackValue;
                }

                return $"({fallbackValue})";
            }

            return $"({stringID})";
        }

        /// <summary>
        /// Placeholders are 1-based: parameters[0] fills {1} and parameters[1] fills {2}. Each
        /// parameter is replaced over the whole string in turn, so text inserted for one parameter
        /// is searched again by later ones. A null parameter shows as "?".
        /// </summary>
        public static string L(string stringID, string fallbackValue = null, params object[] parameters) {
            string result = L(stringID, fallbackValue);

            for (var i = 0; i < parameters.Length; i++) {
                var r              = PlaceholderRegex(i+1);
                var paramIndex = i;
                result = r.Replace(result, m => ResolvePlaceholder(m, parameters[paramIndex]?.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Group 1 is whatever follows the number inside the braces. An empty group means a plain
        /// {1}. "|unit:name" turns the value into a plural phrase with key "unit.name", so that
        /// value must parse as an integer. Any other suffix is ignored and the value is inserted
        /// unchanged.
        /// </summary>
        public static string ResolvePlaceholder(Match match, string insertedValue) {
            string inPlaceholder = match.Groups[1].Value; // inner of placeholder

            if (inPlaceholder == "") {
                return insertedValue ?? "?";
            }
            
            var withUnit = RWithUnit.Match(inPlaceholder);
            if (withUnit.Success) {
                string unitName = withUnit.Groups[1].Value;
                return Plural(int.Parse(insertedValue), "unit."+unitName);
            }

            return insertedValue ?? "?";
        }

        public static LocalizedString LS(string stringID, string fallbackValue = null, params object[] parameters) {
            return new LocalizedString(stringID, fallbackValue, parameters);
        }

        public static bool IsTranslated(string stringID) {
            return s_translations.TryGetValue(stringID, out _);
        }

        /// <summary>
        /// One entry uses stringID + ".single" with the entry as {1}. Otherwise stringID + ".many"
        /// gets all entries but the last, joined with ", ", as {1} and the last as {2}:
        /// ["A","B","C"] gives {1} = "A, B" and {2} = "C". The list must not be empty, because this
        /// branch reads its last element.
        /// </summary>
        public static string CommaList(string stringID, IEnumerable<string> entries) {
            var entryList = entries.ToList();

            if (entryList.Count == 1) {
                stringID += ".single";

                return L(stringID, null, entryList[0]);
            }
            else {
                stringID += ".many";

                var last = entryList[entryList.Count - 1];
                entryList.RemoveAt(entryList.Count - 1);

                var rest = entryList.JoinToString(", ");

                return L(stringID, null, rest, last);
            }
        }

        public static string MakeSentence(string text) {
            if (string.IsNullOrEmpty(text)) { return text; }

            // Don't capitalize if there's only one ref in the string
            if (ROnlyASingleRef.IsMatch(text)) { return text; }
            // Text that opens with one reference and closes with another is also left alone.
            if (text.StartsWith("[[") && text.EndsWith("]]")) { return text; }
            
            return s_rules.makeSentence(text);
        }

        public static string Plural(int number, string stringId) {
            return s_rules.plural(number, stringId);
        }

        public static string Ordinal(int number) {
            return s_rules.ordinal(number);
        }

        /// <summary>
        /// Numbers below limit print in full with invariant digits. Otherwise the digit count picks
        /// a format: 12345 has five digits, giving "{0:F1}K" and 12.345, printed as "12.3K";
        /// 1234567 has seven, giving "{0:F2}M" and "1.23M". string.Format here uses the current
        /// culture's decimal mark.
        /// </summary>
        public static string ShortenedNumber(int number, int limit = 10000) {
            if (number < limit) {
                return number.ToString(CultureInfo.InvariantCulture);
            }

            int digits = 0;

            for(int scan = 1; number >= scan; scan *= 10) { digits++; }

            (string format, int divisor) =
                digits >= Formats.Count
                    ? Formats[Formats.Count - 1]
                    : Formats[digits];

            return string.Format(format, number / (double) divisor);
        }

        /// <summary>
        /// Builds a key from display text. Tags are dropped, whitespace becomes underscores,
        /// letters are lowercased, and digits and punctuation vanish: "Build &lt;b&gt;3&lt;/b&gt;
        /// Slipways!" becomes prefix + ".build__slipways", with one underscore from each space
        /// around the dropped 3.
        /// </summary>
        public static string TextToID(string prefix, string text) {
            text = RTag.Replace(text, "");
            text = RWhitespace.Replace(text, " ");
            text = text.Trim();

            var sb = new StringBuilder();

            foreach (var ch in text) {
                if (char.IsWhiteSpace(ch)) {
                    sb.Append('_');
                }
                else if (char.IsLetter(ch)) {
                    sb.Append(char.ToLowerInvariant(ch));
                }
            }

            return $"{prefix}.{sb}";
        }

        /// <summary>
        /// Creates patterns for every number up to no, so index no is valid afterwards. The pattern
        /// "\{1(\D*)\}" cannot match "{12}", because a digit may not follow the number.
        /// </summary>
        public static Regex PlaceholderRegex(int no) {
            while (no >= s_placeholderRegexes.Count) {
                int i = s_placeholderRegexes.Count;
                var regex = new Regex(@"\{" + i + @"(\D*)\}");
                s_placeholderRegexes.Add(regex);
            }

            return s_placeholderRegexes[no];
        }

        public static string PlanetTypeReferenced(string planetType) {
            return s_rules.planetTypeReferenced(planetType);
        }
    }
}
