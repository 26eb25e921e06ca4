/*
 * Describes one mod package without loading it into the game. Parse evaluates the package script
 * to read the name, description and version, and keeps any failure in LoadingError instead of
 * throwing. The remaining members map the package id to a folder in the local mod directory and
 * read or write small marker files there. These files hold the owner player id, the published id,
 * the folder name and a version tag.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using Slipways.General.GameData.Files;
using Slipways.General.Platforms;
using Slipways.General.GameData;
using Slipways.Main.Scripts;
using Slipways.General.Features;

namespace Slipways.General.Modding.Mods
{
    public class UnloadedMod
    {
        /// <summary>
        /// Captures the folder name from a package id; e.g. mods/foo/mod gives foo. An id not in
        /// that form yields an empty BareId.
        /// </summary>
        private static readonly Regex RBareId = new Regex(@"^mods/([^/]+)/mod$");

        public string Id { get; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Version { get; private set; }

        public Exception LoadingError { get; private set; }

        private UnloadedMod(string id)
        {
            Id = id;
        }

        public static UnloadedMod Parse(ScriptingService scripting, IFileResolver resolver, string packageId)
        {
            var mod = new UnloadedMod(packageId);

            try
            {
                var package = new GamePackage(scripting, resolver, packageId, new string[0]);

                mod.Name = package.GetVariableOr<string>("name", null);
                mod.Description = package.GetVariableOr<string>("description", "");
                mod.Version = package.GetVariableOr<string>("version", "<unknown version>");

                // The name is required; a missing name is turned into an error that takes the same
                // catch path as a script failure.
                if (mod.Name == null)
                {
                    throw new InvalidDataException(
                        "Field 'name' must be specified for every mod package, but it was missing.");
                }
            }
            catch (Exception e)
            {
                // Falls back to the id so the list always has a name to show. If the package
                // itself failed, Description and Version stay null.
                if (String.IsNullOrEmpty(mod.Name))
                {
                    mod.Name = mod.Id;
                }

                mod.LoadingError = e;
            }

            return mod;
        }

        public string BareId => RBareId.Match(Id).Groups[1].Value;
        public string FilesystemFolder => PlatformDependent.CanonicalizePath(Path.Combine(FeatureFlags.ModPath, BareId));

        public string FilesystemPath(string pathWithinMod) => Path.Combine(FilesystemFolder, pathWithinMod);

        public string FilesystemContents(string pathWithinMod)
        {
            var path = FilesystemPath(pathWithinMod);
            // A missing marker file reads as null; Trim removes surrounding whitespace such as a
            // trailing newline.
            if (!File.Exists(path)) return null;
            return File.ReadAllText(path).Trim();
        }

        public void StoreDetailsOnFilesystem(string playerId, string publishedId)
        {
            // The .pid and .sid files written here are what the admin window reads to choose
            // between an upload button and an update button.
            File.WriteAllText(FilesystemPath(".mod_id"), BareId);
            File.WriteAllText(FilesystemPath(".pid"), playerId);
            File.WriteAllText(FilesystemPath(".sid"), publishedId);
        }

        public void StoreNewVersionTag()
        {
            // Each call writes a new random GUID, so successive tags always differ regardless of
            // the mod's contents.
            File.WriteAllText(FilesystemPath(".hash"), Guid.NewGuid().ToString());
        }

        public string PreviewImagePath
        {
            get
            {
                string path = FilesystemPath("preview.jpg");
                // Falls back to a bundled placeholder when the mod folder has no preview.jpg.
                if (File.Exists(path)) return path;
                return FallbackPreviewImagePath;
            }
        }

        public bool InFolder => Directory.Exists(FilesystemFolder);
        public string OwnerPlayerId => FilesystemContents(".pid");
        public string PublishedId => FilesystemContents(".sid");
        public string VersionTag => FilesystemContents(".hash");
        public string StoredFolderName => FilesystemContents(".mod_id");
        public static string FallbackPreviewImagePath => PlatformDependent.DataFilePath("assets/mod_placeholder_preview.jpg");
    }
}
