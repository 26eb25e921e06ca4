/*
 * Serves files from a single base folder, fixed as an absolute path when constructed. Every
 * relative path is combined with the base, made absolute, and rejected with ArgumentException if
 * it lands outside the base. Listings return entries relative to the base with forward slashes,
 * and give an empty result when the directory is missing or enumeration fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Slipways.General.GameData.Files
{
    /// <summary>
    /// A <see cref="IFileResolver"/> that resolves files within the provided base folder.
    /// </summary>
    public class FolderFileResolver : IFileResolver
    {
        public string BaseFolder { get; }

        public FolderFileResolver(string baseFolder)
        {
            // Made absolute once here so that the StartsWith check in ResolvePath compares full
            // paths with full paths.
            BaseFolder = FileResolvers.ResolveBaseFolderForPlatform(baseFolder);
        }

        public bool FileExists(string relativePath) => File.Exists(ResolvePath(relativePath));

        public Stream OpenForReading(string relativePath)
            => File.Open(ResolvePath(relativePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        public IEnumerable<string> ListFiles(string relativePath)
            => DoListing(relativePath, dir => dir.EnumerateFiles());

        public IEnumerable<string> ListDirectories(string relativePath)
            => DoListing(relativePath, dir => dir.EnumerateDirectories());

        public IEnumerable<string> DoListing(string relativePath, Func<DirectoryInfo, IEnumerable<FileSystemInfo>> resolver)
        {
            // This runs outside the try block, so a path escaping the base folder still throws
            // instead of being logged.
            var resolved = ResolvePath(relativePath);
            var basePath = FileResolvers.CanonicalizePath(Path.GetFullPath(BaseFolder));
            // The trailing slash makes Replace strip "base/" whole: with base "/game/Data", the
            // entry "/game/Data/ships/a.txt" becomes "ships/a.txt".
            if (!basePath.EndsWith("/")) basePath += "/";
            var output = new List<string>();
            try
            {
                var directory = new DirectoryInfo(resolved);
                if (!directory.Exists) return Enumerable.Empty<string>();
                foreach (var k in resolver(directory))
                {
                    var subpath = FileResolvers.CanonicalizePath(Path.GetFullPath(k.FullName)).Replace(basePath, "");
                    output.Add(subpath);
                }
            }
            catch (Exception e)
            {
                // Enumeration errors are logged and turned into an empty listing, so callers
                // cannot tell them apart from an empty directory.
                Debug.LogWarning(e);
                return Enumerable.Empty<string>();
            }

            return output;
        }

        #region implementation

        private string ResolvePath(string relativePath)
        {
            var fullResolve = Path.Combine(BaseFolder, relativePath);
            fullResolve = Path.GetFullPath(fullResolve);
            // For example, "../x" resolves to the base folder's parent and is rejected here.
            if (!fullResolve.StartsWith(BaseFolder))
                throw new ArgumentException(
                    $"Package path '{relativePath}' (resolved to: '{fullResolve}') refers to something outside " +
                    $"the Data/ folder.");

            return fullResolve;
        }

        #endregion
    }
}
