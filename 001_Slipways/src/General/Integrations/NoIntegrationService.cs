/*
 * Fills the store integration interface with no platform behind it: it reports itself authorized
 * and working, logs shutdown and screenshot calls, opens URLs through the operating system shell,
 * returns no user name, and treats every achievement as locked and every achievement change as a
 * no-op.
 */
using System.Diagnostics;
using Meve.Worlds.Services;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Slipways.General.Integrations {
    /// <summary>
    /// Support for no store integration at all.
    /// </summary>
    public class NoIntegrationService : Service, IStoreIntegration {
        /// <summary>
        /// Each call creates and registers a new instance, with no static state shared between
        /// calls.
        /// </summary>
        public static void Setup(ServiceRegistry services) {
            services.Register(new NoIntegrationService());
        }
        
        /// <inheritdoc cref="IStoreIntegration.IsAuthorized"/>
        public bool IsAuthorized => true;

        /// <inheritdoc cref="IStoreIntegration.IsInWorkingOrder"/>
        public bool IsInWorkingOrder => true;

        /// <inheritdoc cref="IStoreIntegration.Shutdown"/>
        public void Shutdown() {
            Debug.Log("Integration shutdown.");
        }

        /// <inheritdoc cref="IStoreIntegration.AddScreenshot"/>
        public void AddScreenshot(string jpegFilename) {
            // Only logs the file name; the file itself is never opened or read.
            Debug.Log($"Screenshot added: {jpegFilename}.");
        }

        /// <inheritdoc cref="IStoreIntegration.OpenURL"/>
        public void OpenURL(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <inheritdoc cref="IStoreIntegration.UnlockAchievement"/>
        public void UnlockAchievement(string achievementId) {
        }

        /// <inheritdoc cref="IStoreIntegration.GetAchievementState"/>
        public bool GetAchievementState(string achievementId) {
            // UnlockAchievement keeps no record, so no achievement ever reads as unlocked.
            return false;
        }

        /// <inheritdoc cref="IStoreIntegration.ClearAllAchievements"/>
        public void ClearAllAchievements() {
        }
        
        /// <inheritdoc cref="IStoreIntegration.GetUserName"/>
        public string? GetUserName() => null;
    }
}
