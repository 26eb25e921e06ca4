using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Slipways.General.GameData.Files;

namespace Slipways.General.SWAR
{
    /// <summary>
    /// Reads game data out of a .swar archive, a plain zip file whose entry paths are relative to
    /// the Data folder it was packed from.
    /// </summary>
    public class SwarAccess : IFileResolver
    {
        private static readonly Dictionary<string, SwarAccess> s_opened = new Dictionary<string, SwarAccess>();

        private readonly ZipArchive _archive;
        private readonly Dictionary<string, ZipArchiveEntry> _files = new Dictionary<string, ZipArchiveEntry>();
        private readonly HashSet<string> _directories = new HashSet<string>();

        /// <summary>
        /// Each archive is opened once and shared by every later request for the same path.
        /// </summary>
        public static SwarAccess Get(string path)
        {
            var fullPath = Path.GetFullPath(path);
            lock (s_opened)
            {
                if (!s_opened.TryGetValue(fullPath, out var access))
                {
                    access = new SwarAccess(fullPath);
                    s_opened[fullPath] = access;
                }
                return access;
            }
        }

        private SwarAccess(string path)
        {
            _archive = ZipFile.OpenRead(path);
            foreach (var entry in _archive.Entries)
            {
                var name = Normalize(entry.FullName);
                // Directory entries end in '/' and hold no data.
                if (entry.FullName.EndsWith("/"))
                {
                    if (name.Length > 0) _directories.Add(name);
                }
                else
                {
                    _files[name] = entry;
                }

                // Archives need not list directories, so each file's parent folders count as well.
                for (var parent = ParentOf(name); parent.Length > 0; parent = ParentOf(parent))
                {
                    _directories.Add(parent);
                }
            }
        }

        public bool FileExists(string relativePath) => _files.ContainsKey(Normalize(relativePath));

        /// <summary>
        /// The entry is copied into memory, so the stream can seek and outlives nothing shared.
        /// </summary>
        public Stream OpenForReading(string relativePath)
        {
            if (!_files.TryGetValue(Normalize(relativePath), out var entry))
                throw new FileNotFoundException($"Could not find '{relativePath}' in the data archive.");

            var copy = new MemoryStream();
            lock (_archive)
            {
                using var entryStream = entry.Open();
                entryStream.CopyTo(copy);
            }
            copy.Position = 0;
            return copy;
        }

        public IEnumerable<string> ListFiles(string relativePath) => ChildrenOf(_files.Keys, relativePath);

        public IEnumerable<string> ListDirectories(string relativePath) => ChildrenOf(_directories, relativePath);

        /// <summary>
        /// Direct children only, as paths from the archive root like the folder resolvers give.
        /// </summary>
        private static IEnumerable<string> ChildrenOf(IEnumerable<string> paths, string relativePath)
        {
            var parent = Normalize(relativePath);
            return paths.Where(p => ParentOf(p) == parent).OrderBy(p => p, StringComparer.Ordinal).ToList();
        }

        private static string ParentOf(string path)
        {
            var slash = path.LastIndexOf('/');
            return slash < 0 ? "" : path.Substring(0, slash);
        }

        /// <summary>
        /// Forward slashes, no leading "./" or "/", no trailing '/', and "dir/.." pairs cancelled.
        /// </summary>
        private static string Normalize(string path)
        {
            var parts = new List<string>();
            foreach (var part in path.Replace('\\', '/').Split('/'))
            {
                if (part.Length == 0 || part == ".") continue;
                if (part == ".." && parts.Count > 0 && parts[^1] != "..")
                {
                    parts.RemoveAt(parts.Count - 1);
                    continue;
                }
                parts.Add(part);
            }
            return string.Join("/", parts);
        }
    }
}
