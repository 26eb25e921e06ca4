/*
 * Copies one directory tree into another, recursing into subdirectories, without removing anything
 * from the source. A file missing from the target is always copied; when both exist the callback
 * decides, and true overwrites the target.
 */
using System.IO;

namespace Slipways.General.Persistence {
    public static class FileOperations {
        public delegate bool MergeCallback(FileInfo sourceFile, FileInfo targetFile);

        public static bool MergeFromOldDirToNewDir(string oldDirPath, string newDirPath,
                                                   MergeCallback mergeFn) {
            var oldDir = new DirectoryInfo(oldDirPath);

            // Only a missing top-level source returns false; results of the recursive calls are
            // ignored, and I/O errors propagate to the caller.
            if (!oldDir.Exists) {
                return false;
            }
            Directory.CreateDirectory(newDirPath);

            foreach (var file in oldDir.GetFiles()) {
                var newFilePath = Path.Combine(newDirPath, file.Name);
                var newFile = new FileInfo(newFilePath);
                var doCopy = !newFile.Exists;
                if (!doCopy) {
                    doCopy = mergeFn(file, newFile);
                }

                if (doCopy) {
                    file.CopyTo(newFilePath, true);
                }
            }

            foreach (var dir in oldDir.GetDirectories()) {
                var newSubDirPath = Path.Combine(newDirPath, dir.Name);
                MergeFromOldDirToNewDir(dir.FullName, newSubDirPath, mergeFn);
            }

            return true;
        }
    }
}
