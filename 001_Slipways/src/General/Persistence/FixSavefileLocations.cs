/*
 * Moves save data from older directories into one canonical directory. Each old directory that
 * exists is merged file by file into the canonical location and then deleted; on a conflict the
 * old file wins only when its last write time is strictly later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Meve.Extensions;
using UnityEngine;

namespace Slipways.General.Persistence {
    public static class FixSavefileLocations {
        public static void MergeSavefiles(ICollection<string> oldLocations, string canonicalLocation) {
            Debug.Log("Checking for old savefile locations:\n"
                    + oldLocations.JoinToString("\n"));
            foreach (var loc in oldLocations) {
                if (Directory.Exists(loc)) {
                    Debug.Log($"Old save directory exists: '{loc}'. "
                            + $"Merging to canonical location: '{canonicalLocation}'.");
                    try {
                        FileOperations.MergeFromOldDirToNewDir(
                            loc, canonicalLocation, MergeIfNewerAndLog
                        );
                        // Reached only if the merge did not throw; on failure a warning is logged,
                        // that old directory stays in place, and the loop moves on.
                        Directory.Delete(loc, true);
                        Debug.Log("Merge complete.");
                    } catch (Exception e) {
                        Debug.LogWarning("Couldn't merge properly: " + e.Message);
                        Debug.LogWarning(e);
                    }
                }
            }
        }

        private static bool MergeIfNewerAndLog(FileInfo sourceFile, FileInfo targetFile) {
            var sourceFileTime = sourceFile.LastWriteTime;
            var targetFileTime = targetFile.LastWriteTime;

            // Equal write times do not count as newer, so the existing target file is kept.
            if (sourceFileTime.CompareTo(targetFileTime) > 0) {
                Debug.Log(
                    string.Format("Files conflict - using '{0}' since it is newer.", sourceFile)
                );
                return true;
            } else {
                Debug.Log(
                    string.Format("Files conflict - using '{0}' since it is newer.", targetFile)
                );
                return false;
            }
        }
    }
}
