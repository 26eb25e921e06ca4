using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Slipways.General.Platforms
{
    /// <summary>
    /// Paths and actions that differ between platforms, all taken from the engine's Application.
    /// </summary>
    public static class PlatformDependent
    {
        private static string s_persistentDataPath;

        /// <summary>
        /// Settles the persistent data folder and makes sure it and its saves folder exist (the
        /// ranked API keeps its ids there). The first scene calls it before anything logs or reads
        /// files; the paths below also work without it.
        /// </summary>
        public static void PreparePaths()
        {
            s_persistentDataPath = Application.persistentDataPath;
            Directory.CreateDirectory(Path.Combine(s_persistentDataPath, "saves"));
        }

        public static string PersistentDataPath => s_persistentDataPath ?? Application.persistentDataPath;

        /// <summary>
        /// The engine writes its player log into the persistent data folder.
        /// </summary>
        public static string PlayerLogLocation => Path.Combine(PersistentDataPath, "Player.log");

        /// <summary>
        /// Folders where earlier builds kept their saves, merged into the persistent data folder at
        /// start. This build has had no other location, so there are none.
        /// </summary>
        public static ICollection<string> OldSavefileDirectories => new List<string>();

        /// <summary>
        /// The game's data folder ("Data" beside the program).
        /// </summary>
        public static string DataPath => Path.Combine(Application.dataPath, "Data");

        public static string DataFilePath(string relativePath) => Path.Combine(DataPath, relativePath);

        public static string DesktopPath
        {
            get
            {
                var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // Systems without a desktop folder get the home folder instead.
                return string.IsNullOrEmpty(desktop) || !Directory.Exists(desktop)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
                    : desktop;
            }
        }

        public static string TempPath
        {
            get
            {
                var path = Path.Combine(PersistentDataPath, "temp");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Asset bundles are built for one platform each; a mod carries one file per platform.
        /// </summary>
        public static string ModBundleExtension => Application.platform switch
        {
            RuntimePlatform.WindowsPlayer => ".winbundle",
            RuntimePlatform.OSXPlayer => ".macbundle",
            _ => ".linuxbundle",
        };

        /// <summary>
        /// An absolute path with forward slashes, so two spellings of one folder compare equal.
        /// </summary>
        public static string CanonicalizePath(string path) => Path.GetFullPath(path).Replace('\\', '/');

        public static string CreateScreenshotsFolder()
        {
            var path = Path.Combine(PersistentDataPath, "screenshots");
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenInBrowser(string url) => Application.OpenURL(url);

        public static void QuitApplication() => Application.Quit();
    }
}
