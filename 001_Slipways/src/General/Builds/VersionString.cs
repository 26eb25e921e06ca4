/*
 * Reads the build's version text from a VersionString component on a prefab loaded from Resources.
 * It pulls a build number and a date out of that text with regexes.
 */
using System.Text.RegularExpressions;

namespace Slipways.General.Builds {
    public class VersionString : UnityEngine.MonoBehaviour {
        public const string BigVersion = "1.3";
        public string versionString = "<editor>";
        public static string Current => UnityEngine.Resources.Load<UnityEngine.GameObject>(PrefabName).GetComponent<VersionString>().versionString;
        public static readonly Regex RBuildNumber = new Regex(@"b(\d+)");
        private static readonly Regex RDate = new Regex(@"\d+-\d+-\d+");
        public const string PrefabName = "VersionString";
        public const string PrefabPath = "VersionString.prefab";

        public static int BuildNumber {
            get {
                var m = RBuildNumber.Match(Current);
                if (!m.Success) {
                    // Text without a "b<digits>" part, such as the default "<editor>", falls back
                    // to build 1. "1.3b42" yields 42.
                    return 1;
                }
                return int.Parse(m.Groups[1].Value);
            }
        }

        public static string Date => RDate.Match(Current).Value;
    }
}
