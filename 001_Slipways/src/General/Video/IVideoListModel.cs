using Meve.Worlds.Models;

namespace Slipways.General.Video
{
    /// <summary>
    /// A model that plays through a list of videos.
    /// </summary>
    public interface IVideoListModel : IModel
    {
        /// <summary>
        /// The list of videos.
        /// </summary>
        VideoList VideoList { get; }

        /// <summary>
        /// Index of the video currently playing.
        /// </summary>
        int PlayingVideoIndex { get; }
    }
}
