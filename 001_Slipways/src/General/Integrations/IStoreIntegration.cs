namespace Slipways.General.Integrations
{
    /// <summary>
    /// An interface that a store integration like Steam should implement.
    /// </summary>
    public interface IStoreIntegration
    {
        /// <summary>
        /// Whether the user is authorized to use this integration.
        /// </summary>
        bool IsAuthorized { get; }

        /// <summary>
        /// Whether this integration is functioning as intended.
        /// </summary>
        bool IsInWorkingOrder { get; }

        /// <summary>
        /// Shut down this store integration.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Open a web browser to the specified URL.
        /// </summary>
        /// <param name="url">URL to open. (Steam supports steam://... URLs.)</param>
        void OpenURL(string url);

        /// <summary>
        /// Add a jpeg screenshot to the media library of the store.
        /// </summary>
        /// <param name="jpegFilename">The path at which the file resides which should be added.</param>
        void AddScreenshot(string jpegFilename);

        /// <summary>
        /// Unlock the achievement with the given id.
        /// </summary>
        /// <param name="achievementId">Achievement to unlock (No effect if invalid or already unlocked)</param>
        void UnlockAchievement(string achievementId);

        /// <summary>
        /// Return the lock state of this achievement (true if unlocked)
        /// </summary>
        /// <param name="achievementId">Achievement to check.</param>
        bool GetAchievementState(string achievementId);

        /// <summary>
        /// Reset all local store stats and achievements, as well as whatever the platform's notion of "all"
        /// achievements/stats is.
        /// </summary>
        void ClearAllAchievements();

        /// <summary>
        /// Gets an appropriate username for the user on the platform.
        /// </summary>
        string GetUserName();
    }
}
