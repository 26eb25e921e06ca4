/*
 * Builds and parses run-record filenames that put a run's timestamp, difficulty, score, races,
 * flags, mods, perks and mode extras in the name, under a folder named for the game mode. FromRun
 * builds a name from a RunRecord, and FromPath rebuilds one from a file path relative to RootPath.
 * The fixed-offset accessors read the leading fields by position. The dash-split accessors find
 * the optional trailing parts by prefix.
 */
using System.Linq;
using Meve.Extensions;

namespace Slipways.Main.RunResults
{
    public class RunFilename
    {
        private string _folder;
        private string _filename;

        private RunFilename(string folder, string filename)
        {
            _folder = folder;
            _filename = filename;
        }

        /// <summary>
        /// Example: "&lt;root&gt;/ranked/X.json" becomes "/ranked/X.json" once the root is removed,
        /// then "ranked/X.json"; the folder is "ranked" and the filename is "X".
        /// </summary>
        public static RunFilename FromPath(string path)
        {
            var filename = System.IO.Path.GetFileNameWithoutExtension(path);
            var expandedPath = System.IO.Path.GetFullPath(path);
            var rootPath = System.IO.Path.GetFullPath(RootPath());
            var partial = expandedPath.Replace(rootPath, "");
            if (partial.StartsWith("/") || partial.StartsWith("\\")) {
                partial = partial.Substring(1);
            }

            return new RunFilename(System.IO.Path.GetDirectoryName(partial), filename);
        }

        /// <summary>
        /// The timestamp always has 14 digits, so the difficulty lands at index 15.
        /// </summary>
        public static RunFilename FromRun(RunRecord run)
        {
            // Having the date and time in the path makes it easier for branch runs to not step on each other.
            var dateNTimes = run.completedOnUTC.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            var diffOrd = run.difficulty;
            // A won score of 1234 becomes "10001234", and every loss becomes "00000000". The
            // offset keeps the field at 8 digits for scores from 0 up to 89,999,999.
            var score = string.Format("{0:D8}", run.score + 10000000);
            if (!run.WasWon) {
                score = "00000000";
            }

            // One letter per race, the first character of its ID, ordered by the race's position
            // in Race.AllList.
            var races = run.PlayedRaces.OrderBy(r => Main.Empires.Races.Race.AllList.IndexOf(r)).Select(r => r.ID[0]).JoinToString("");

            bool hasQuirks = run.quirks.Count > 0;
            bool hasKnownSeed = run.knownSeed;
            // Two characters: q or n for quirks present or not, then k or u for known or unknown
            // seed.
            string uniqueness = (hasQuirks ? "q" : "n") + (hasKnownSeed ? "k" : "u");
            var gameMode = run.customMode ?? run.mode;
            string usedMods = run.UsedMods ? "m-" : "";
            string usedPerks = run.PickedPerks.Select(p => "p_" + p.ID).JoinToString("-");

            // Example: difficulty 2, won with 1234, no quirks, unknown seed, no mods and no perks
            // gives "<timestamp>-2-10001234-<letters>-nu-".
            var filename = $"{dateNTimes}-{diffOrd}-{score}-{races}-{uniqueness}-{usedMods}{usedPerks}";
            if (gameMode == "campaign") {
                filename += "-c_" + run.MissionID;
            } else if (gameMode == "ranked") {
                filename += $"-r_{run.rankedWeek}";
            }
            return new RunFilename(gameMode, filename);
        }

        public string FullName => _filename;

        /// <summary>
        /// These offsets line up only when the difficulty is one digit and exactly three race
        /// letters were written: score at 17 to 24, races at 26 to 28, flags at 30 to 31.
        /// </summary>
        public string ScorePart => _filename.Substring(17, 8);
        public string CouncilPart => _filename.Substring(26, 3);
        public string FlagPart => _filename.Substring(30, 2);

        public string GameMode => _folder;

        public int DifficultyOrdinal => int.Parse(_filename.Substring(15, 1));
        public Main.Empires.DifficultyLevel Difficulty => Main.Empires.DifficultyLevel.FromOrdinal(DifficultyOrdinal);

        /// <summary>
        /// A loss's "00000000" parses to -10,000,000 here, so check IsWin first.
        /// </summary>
        public int Score => int.Parse(ScorePart) - 10_000_000;

        public bool IsWin => ScorePart != "00000000";

        public bool UsedQuirks => FlagPart[0] == 'q';
        public bool IsKnownSeed => FlagPart[1] == 'k';

        /// <summary>
        /// Maps each letter back to the first race in AllList whose ID starts with it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Main.Empires.Races.Race> RacesUsed()
        {
            foreach (var ch in CouncilPart) {
                yield return Main.Empires.Races.Race.AllList.First(r => r.ID.StartsWith(ch.ToString()));
            }
        }

        /// <summary>
        /// Splits the name on dashes once and caches the result for the accessors below.
        /// </summary>
        private void Split()
        {
            if (_parts != null)
                return;

            _parts = _filename.Split('-');
        }

        public bool UsedMods {
            get {
                Split();
                // Matches the bare "m" part produced by the "m-" prefix in FromRun.
                return _parts.Any(part => part == "m");
            }
        }

        public System.Collections.Generic.IEnumerable<Main.Empires.Races.Perks.PerkKind> PerksUsed()
        {
            Split();
            // An ID missing from PerkKind.All makes the dictionary lookup throw when the sequence
            // is enumerated.
            return _parts.Where(p => p.StartsWith("p_")).Select(p => Main.Empires.Races.Perks.PerkKind.All[p.Substring(2)]);
        }

        public string MissionID {
            get {
                Split();
                return _parts.FirstOrDefault(p => p.StartsWith("c_"))?.Substring(2);
            }
        }

        /// <summary>
        /// Null when there is no "r_" part or its suffix is not an integer.
        /// </summary>
        public int? RankedWeek {
            get {
                Split();
                var part = _parts.FirstOrDefault(p => p.StartsWith("r_"));
                if (part == null)
                    return null;

                if (!int.TryParse(part?.Substring(2), out int o))
                    return null;

                return o;
            }
        }

        /// <summary>
        /// Inverse of FromPath: root, then the mode folder, then the name plus ".json".
        /// </summary>
        public string ToPath()
        {
            return System.IO.Path.Combine(RootPath(), _folder, _filename + ".json");
        }

        public static string RootPath()
        {
            return System.IO.Path.Combine(General.Platforms.PlatformDependent.PersistentDataPath, "saves/runs");
        }

        public static string PathForMode(string mode)
        {
            return System.IO.Path.Combine(RootPath(), mode);
        }

        string[] _parts;
    }
}
