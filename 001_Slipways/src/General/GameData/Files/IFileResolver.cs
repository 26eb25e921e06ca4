/*
 * Declares file access by relative path: checking existence, opening a stream for reading, and
 * listing files and subdirectories.
 */
using System.Collections.Generic;
using System.IO;

namespace Slipways.General.GameData.Files
{
    public interface IFileResolver
    {
        bool FileExists(string relativePath);
        Stream OpenForReading(string relativePath);
        IEnumerable<string> ListFiles(string relativePath);
        IEnumerable<string> ListDirectories(string relativePath);
    }
}
