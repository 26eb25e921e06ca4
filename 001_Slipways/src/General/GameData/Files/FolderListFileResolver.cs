/*
 * Serves files from an ordered list of folders, all made absolute when constructed. OpenForReading
 * opens the copy in the earliest folder that has the file, so earlier folders override later ones.
 * FileExists is true if any folder has the file. Listings concatenate the entries of every folder,
 * each relative to its own folder, so a name present in two folders appears twice. Each folder is
 * checked separately for paths that escape it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Slipways.General.GameData.Files
{
    /// <summary>
    /// An implementation of <see cref="IFileResolver"/> that resolves against a load-ordered set of folders.
    /// </summary>
    public class FolderListFileResolver : IFileResolver
    {
        public string[] Folders { get; }

        public FolderListFileResolver(IEnumerable<string> folders)
        {
            Folders = folders.Select(Path.GetFullPath).ToArray();
        }

        public bool FileExists(string relativePath)
        {
            // ResolvePath throws for a path escaping the folder, and that exception propagates out
            // of Any rather than counting as false.
            return Folders.Any(folder => File.Exists(ResolvePath(folder, relativePath)));
        }

        public Stream OpenForReading(string relativePath)
        {
            // Null here means no folder contains the file.
            var candidates = ResolvePath(relativePath);
            if (candidates == null)
                throw new FileNotFoundException($"Could not open specified file: '{relativePath}'.");

            return File.Open(candidates, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public IEnumerable<string> ListFiles(string parentDir)
        {
            foreach (var folder in Folders)
            {
                // Folders are listed in load order, and entries are not deduplicated across
                // folders.
                foreach (var k in DoListing(folder, parentDir, d => d.EnumerateFiles()))
                    yield return k;
            }
        }

        public IEnumerable<string> ListDirectories(string parentDir)
        {
            foreach (var folder in Folders)
            {
                foreach (var k in DoListing(folder, parentDir, d => d.EnumerateDirectories()))
                    yield return k;
            }
        }

        public IEnumerable<string> DoListing(string folder, string relativePath,
                                             Func<DirectoryInfo, IEnumerable<FileSystemInfo>> resolver)
        {
            var resolved = ResolvePath(folder, relativePath);
            // Strips this folder's own absolute prefix, so "/mods/a/ships/x.txt" listed from
            // "/mods/a" becomes "ships/x.txt".
            var basePath = FileResolvers.CanonicalizePath(Path.GetFullPath(folder));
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
                // Enumeration errors are logged and yield an empty listing for this folder only;
                // the other folders are still listed.
                Debug.LogWarning(e);
                return Enumerable.Empty<string>();
            }
        
            return output;
        }

        #region implementation

        private string ResolvePath(string relativePath)
        {
            // Returns the path in the first folder where the file exists, or null when none has
            // it.
            return Folders
                  .Select(folder => ResolvePath(folder, relativePath))
                  .FirstOrDefault(File.Exists);
        }

        private static string ResolvePath(string folder, string relativePath)
        {
            var fullResolve = Path.Combine(folder, relativePath);
            fullResolve = Path.GetFullPath(fullResolve);
            // The check runs against each folder in turn, so a path that escapes throws
            // ArgumentException even when checking existence.
            if (!fullResolve.StartsWith(folder))
                throw new ArgumentException(
                    $"Package path '{relativePath}' (resolved to: '{fullResolve}') refers to something outside " +
                    $"the Data/ folder.");

            return fullResolve;
        }

        #endregion
    }
}
