/*
 * Checks reading files from a zip-format archive through SwarAccess. Archive writes a zip to a new
 * temporary file, with one file at the root, one in core and one in core/sheets, and opens it with
 * SwarAccess.Get. The tests cover listing direct children as full paths, normalizing path forms
 * for lookups, and failing to open missing files.
 */
using System;
using System.IO;
using System.IO.Compression;
using Slipways.General.SWAR;
using Xunit;

namespace Tests.General
{
    public class SwarAccessTests
    {
        private static SwarAccess Archive()
        {
            // A new GUID in the name gives each call its own file.
            var path = Path.Combine(Path.GetTempPath(), $"swar-{Guid.NewGuid():N}.swar");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (name, text) in new[] { ("core/core.pkg.py", "name = 'core'"), ("core/sheets/things.xlsx", "x"), ("readme.txt", "hi") })
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(text);
                }
            }
            return SwarAccess.Get(path);
        }

        [Fact]
        public void ListsDirectChildrenAsPathsFromTheRoot()
        {
            var swar = Archive();

            // The root lists only its own file, not the nested ones.
            Assert.Equal(new[] { "readme.txt" }, swar.ListFiles(""));
            Assert.Equal(new[] { "core/core.pkg.py" }, swar.ListFiles("core"));
            // "." names the root, and "core/" with a trailing slash lists the same as "core".
            // Directories are derived from entry paths, because no directory entries were written.
            Assert.Equal(new[] { "core" }, swar.ListDirectories("."));
            Assert.Equal(new[] { "core/sheets" }, swar.ListDirectories("core/"));
            Assert.Empty(swar.ListFiles("missing"));
        }

        [Fact]
        public void ReadsFilesByNormalizedPath()
        {
            var swar = Archive();

            // The "." and ".." segments are resolved, so this path finds core/core.pkg.py.
            Assert.True(swar.FileExists("./core/sheets/../core.pkg.py"));
            // A directory path does not count as a file.
            Assert.False(swar.FileExists("core"));
            // Backslashes are accepted as path separators.
            using var reader = new StreamReader(swar.OpenForReading("core\\core.pkg.py"));
            Assert.Equal("name = 'core'", reader.ReadToEnd());
        }

        [Fact]
        public void MissingFileCannotBeOpened()
        {
            // A missing file raises FileNotFoundException instead of returning null.
            Assert.Throws<FileNotFoundException>(() => Archive().OpenForReading("core/other.py"));
        }
    }
}
