using Meve.Extensions;
using Slipways.General.Features;
using Slipways.General.Localizations;
using Slipways.General.Platforms;
using System;
using System.IO;
using UnityEngine;

namespace Slipways.General.Video
{
    /// <summary>
    /// Describes the list of videos available for Blackholing video playback,
    /// and provides methods to access video assets and associated caption texts.
    /// </summary>
    public class VideoList : MonoBehaviour
    {
        [Serializable]
        public class VideoEntry
        {
            public string videoName;
            public bool chapter;
        }

        public string rootPath;
        public string captionsRoot;
        public VideoEntry[] videos;

        public int Count => videos.Length;

        public VideoEntry this[int index] => videos[index];

        /// <summary>
        /// Gets a path to the video file for this entry.
        /// </summary>
        public string VideoPath(VideoEntry entry)
        {
            // The file extension comes from FeatureFlags.VideoFormat, not from the entry.
            return PlatformDependent.DataFilePath(Path.Combine(rootPath, entry.videoName + FeatureFlags.VideoFormat));
        }

        /// <summary>
        /// Gets a localized caption string for the given video entry.
        /// </summary>
        public string Caption(VideoEntry entry)
        {
            // Dashes in the name become underscores: "a-b" reads key captionsRoot + ".a_b".
            var strippedName = entry.videoName.Replace("-", "_");
            return (string)Localization.LS(captionsRoot + "." + strippedName);
        }

        /// <summary>
        /// Gets a localized caption header for the given video entry,
        /// It's derived from the file name.
        /// </summary>
        public string Header(VideoEntry entry)
        {
            // The header key uses the part before the first dash: "a-b" gives captionsRoot +
            // ".a.header"; a name with no dash has no header and returns null.
            int dashIndex = entry.videoName.IndexOf("-", StringComparison.InvariantCulture);
            if (dashIndex < 0) return null;
            var strippedName = entry.videoName.Substring(0, dashIndex);
            return (string)Localization.LS(captionsRoot + "." + strippedName + ".header");
        }
    }
}
