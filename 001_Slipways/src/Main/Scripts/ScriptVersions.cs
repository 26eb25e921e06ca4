/*
 * Maps seed versions to the script version a game should run, and script versions to display names
 * and archived script paths.
 */
using Meve.Extensions;
using System.Collections.Generic;

namespace Slipways.Main.Scripts
{
    public class ScriptVersions
    {
        public const string DefaultAssumedVersion = "v11";

        public const string CurrentVersion = "v13";

        private static readonly Dictionary<int, string> ScriptVersionsBySeedVersion = new Dictionary<int, string>
        {
            [1] = DefaultAssumedVersion,
            [2] = DefaultAssumedVersion,
            [3] = "v12a",
        };

        /// <summary>
        /// v12 and v12a share a display name and, in OldScriptLocations, the same archive; v13 has
        /// no archive entry.
        /// </summary>
        private static readonly Dictionary<string, string> DisplayNames = new Dictionary<string, string>()
        {
            ["v11"] = "v1.1",
            ["v12"] = "v1.2",
            ["v12a"] = "v1.2",
            ["v13"] = "v1.3",
        };

        public static readonly Dictionary<string, string> OldScriptLocations = new Dictionary<string, string>
        {
            ["v11"] = "old/data-v11.swar",
            ["v12"] = "old/data-v12.swar",
            ["v12a"] = "old/data-v12.swar",
        };

        /// <summary>
        /// Seeds 1 and 2 get v11, seed 3 gets v12a, and any other seed, e.g. 4, gets CurrentVersion
        /// v13.
        /// </summary>
        public static string ProperForSeedVersion(int seedVersion)
            => ScriptVersionsBySeedVersion.TryGetValue(seedVersion, out string scriptVersion)
                ? scriptVersion
                : CurrentVersion;

        public static string DisplayName(string scriptVersion)
            => ((IReadOnlyDictionary<string, string>)DisplayNames).GetOrDefault(scriptVersion);
    }
}
