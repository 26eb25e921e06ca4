/*
 * Extension helpers on IFileResolver, plus the choice of which resolver supplies game data. For a
 * game version listed in ScriptVersions.OldScriptLocations, data comes from that older location,
 * read as a .swar archive or as a folder depending on its extension. Otherwise the ./Data folder
 * is used. In public builds outside the editor, localization/ is served from the folder and
 * everything else from data.swar. CanonicalizePath normalizes slashes and collapses "dir/../"
 * segments, and the branched resolver relies on it for prefix matching.
 */
using System.IO;
using System.Text.RegularExpressions;
using Slipways.General.Features;
using Slipways.General.SWAR;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.General.GameData.Files
{
    public static class FileResolvers
    {
        public static string ReadTextFile(this IFileResolver resolver, string path)
        {
            // Disposing the reader here also closes the stream opened by the resolver.
            using (var reader = new StreamReader(resolver.OpenForReading(path)))
                return reader.ReadToEnd();
        }

        public static Script Script(this IFileResolver resolver, string path)
        {
            if (!resolver.FileExists(path)) throw new FileNotFoundException($"Script file missing: {path}");
            return new Script
            {
                fileName = path,
                contents = resolver.ReadTextFile(path)
            };
        }

        public static IFileResolver GetConfiguredDataResolver(string gameVersion)
        {
            // A null version skips the old-data lookup and uses the current data.
            if (gameVersion != null && ScriptVersions.OldScriptLocations.ContainsKey(gameVersion))
            {
                var oldLocation = Path.Combine(ResolveBaseFolderForPlatform("./Data"),
                    ScriptVersions.OldScriptLocations[gameVersion]);
                Debug.Log($"Old savefile: {gameVersion}, using old version of game data from: {oldLocation}.");

                if (oldLocation.EndsWith(".swar")) return SwarAccess.Get(oldLocation);
                return new FolderFileResolver(oldLocation);
            }
            else
            {
                var folder = new FolderFileResolver("./Data");

                if (FeatureFlags.PublicBuild && !FeatureFlags.InEditor)
                {
                    var swarFile = SwarAccess.Get(Path.Combine(ResolveBaseFolderForPlatform("./Data"), "data.swar"));
                    // Localization is registered first so files in the plain folder take
                    // precedence. The empty prefix then catches every path, including localization
                    // files the folder does not have.
                    return BranchedFileResolver.Make()
                                               .Delegate("localization/", folder, false)
                                               .Delegate("", swarFile, false);
                }
                else
                {
                    return folder;
                }
            }
        }

        public static string CanonicalizePath(string path)
        {
            path = path.Replace("\\", "/");

            // Repeats until a pass changes nothing, because one pass cannot collapse nested
            // segments: "a/b/../../c" becomes "a/../c" on the first pass and "c" on the second.
            while (true)
            {
                var newPath = RCancelledDir.Replace(path, "");
                if (newPath == path) return path;
                path = newPath;
            }
        }

        /// <summary>
        /// Resolves relative to the process's current working directory, so "./Data" depends on
        /// where the game was started.
        /// </summary>
        public static string ResolveBaseFolderForPlatform(string folder) => Path.GetFullPath(folder);

        private static readonly Regex RCancelledDir = new Regex(@"[^/]+/\.\./");
    }
}
