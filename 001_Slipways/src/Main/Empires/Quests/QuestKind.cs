/*
 * Loads quest kinds from rows of the "Quests" sheet and picks random ones for a race. Each row
 * gives the allowed races, a script expression and an optional slash-separated progression. Rows
 * with an empty Rules expression give null instead of a kind. InstantiateLogic runs the stored
 * expression through the scripting layer each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Slipways.General.G;
using Slipways.General.GameData;
using Slipways.Main.Empires.Races;
using UnityEngine;

using Meve.Randomizing;
using Dorsadex;

namespace Slipways.Main.Empires.Quests {
    public class QuestKind : StackedDataDriven<QuestKind> {
        private QuestKind(string id) : base(id)
        {
        }

        /// <summary>
        /// Uses the raw ID, with no localization lookup.
        /// </summary>
        public override string LName => ID;
        public static string SheetName => "Quests";

        public IReadOnlyList<Race> Races { get; private set; }
        public List<int> Progression { get; private set; }
        
        public static Func<IDataRow, QuestKind> CreateRowReader() {
            return ReadRow;
        }

        public static QuestKind ReadRow(IDataRow row) {
            var races = DataRowCommonParsing.RefList<Race>(row, "Races", Race.All);
            var expression = DataRowCommonParsing.String(row, "Rules");
            var progression = ParseProgression(DataRowCommonParsing.SafeString(row, "Progression"));
            var kind = new QuestKind(DataRowCommonParsing.ID(row)) { Races = races, Expression = expression, Progression = progression };
            // A row whose Rules column is empty yields null rather than a kind.
            if (string.IsNullOrEmpty(kind.Expression)) {
                return null;
            }
            return kind;
        }

        /// <summary>
        /// Example: "1/2/ 3" becomes [1, 2, 3], and a null input gives null. A part that is not an
        /// integer makes int.Parse throw a FormatException.
        /// </summary>
        private static List<int> ParseProgression(string progressionStr) {
            if (progressionStr == null) {
                return null;
            }
            return progressionStr.Split('/').Select(s => int.Parse(s.Trim())).ToList();
        }

        public string Expression { get; private set; }
        
        public object InstantiateLogic() {
            return Scripting.RunCommand(Expression);
        }

        public static IEnumerable<QuestKind> AllForRace(Race race) {
            // Matches kinds whose Races list contains the given race.
            return AllList.Where(qk => qk.Races.Contains(race));
        }

        /// <summary>
        /// Exclusions arrive as plain objects; only QuestKind entries are kept, and other entries
        /// are ignored.
        /// </summary>
        public static QuestKind Random(Race race, IList<object> excluding, IRNG rng = null) {
            return RandomQuest(race, excluding.OfType<QuestKind>().ToArray(), rng);
        }
        
        private static QuestKind RandomQuest(Race race, ICollection<QuestKind> excluding = null, IRNG rng = null) {
            rng = rng ?? Randomness.DefaultRNG();
            // The pool is every kind allowed for this race, before any exclusions.
            var all = All.Values.Where(qk => qk.Races.Contains(race)).ToArray();

            // Only exclusions that match this race's quests reduce the pool; an empty pool returns
            // null.
            if (all.Count(qk => excluding == null || !excluding.Contains(qk)) == 0) {
                Debug.LogWarning($"No quest was available for race '{race}'.");
                return null;
            }

            // With no exclusion list, any kind in the pool can be picked; otherwise PickExcluding
            // draws while leaving out the excluded kinds.
            return excluding == null
                ? Randomness.Pick(rng, all)
                : Randomness.PickExcluding(rng, all, excluding);
        }
    }
}
