using System;
using System.Diagnostics;
using System.Linq;
using Galaxy.Api;
using Meve.Extensions;
using Meve.Worlds.Services;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Slipways.General.Integrations {
    /// <summary>
    /// Integrations for the GOG platform.
    /// </summary>
    public class GOGService : MonoBehaviourService, IStoreIntegration {
        /// <summary>
        /// Singleton game object instance.
        /// </summary>
        private static GOGService? s_service;

        /// <summary>
        /// The game's GOG client ID (reversed).
        /// </summary>
        private const string ClientId = "YOUR_GOG_CLIENT_ID";
        
        /// <summary>
        /// The game's GOG client secret (reversed).
        /// </summary>
        private const string ClientSecret = "YOUR_GOG_CLIENT_SECRET";

        /// <summary>
        /// True if <see cref="GalaxyInstance.Init"/> was invoked.
        /// </summary>
        private bool _initialized;
        
        /// <summary>
        /// True if the user is signed in.
        /// </summary>
        private bool _signedIn;
        
        /// <summary>
        /// True if we're logged into the service (?).
        /// </summary>
        private bool _loggedOn;

        /// <summary>
        /// True if achievements are ready to use.
        /// </summary>
        private bool _achievementsWorking;

        /// <summary>
        /// The user ID, if any.
        /// </summary>
        private GalaxyID? _userId;

        /// <summary>
        /// The global auth listener, if any.
        /// </summary>
        private GOGAuthListener? _authListener;

        /// <summary>
        /// The global achievements listener, if any.
        /// </summary>
        private GOGAchievementListener? _achievementsRetrieveListener;

        /// <inheritdoc cref="IStoreIntegration.IsAuthorized"/>
        public bool IsAuthorized => _signedIn;

        /// <inheritdoc cref="IStoreIntegration.IsInWorkingOrder"/>
        public bool IsInWorkingOrder => _initialized;

        /// <summary>
        /// Sets up the GOG Service singleton.
        /// </summary>
        public static GOGService Setup(ServiceRegistry registry) {
            // Only the first call creates the object and initializes the SDK; every call still
            // registers the shared instance with the given registry.
            if (s_service == null) {
                s_service = new GameObject("GOGService").AddComponent<GOGService>();
                // Kept across scene loads because the SDK is initialized only once per process.
                DontDestroyOnLoad(s_service.gameObject);
                s_service.OneTimeSetup(registry);
            }
            
            return registry.Register(s_service);
        }
        
        /// <summary>
        /// Initializes the component / service (but only once).
        /// </summary>
        private void OneTimeSetup(ServiceRegistry services) {
            try {
                // The stored constants are kept reversed and are flipped back here before Init.
                var id = ClientId.Reverse().JoinToString();
                var secret = ClientSecret.Reverse().JoinToString();

                GalaxyInstance.Init(new InitParams(id, secret));
                // Set before the listeners and sign-in so that a failure after Init still resets
                // it in the catch.
                _initialized = true;

                _achievementsRetrieveListener = new GOGAchievementListener(this);
                _authListener = new GOGAuthListener(this);

                GalaxyInstance.User().SignInGalaxy(false);
            }
            catch (Exception e) {
                Debug.LogWarning($"Failed to initialize GOG integration: {e.Message}");
                Debug.LogWarning(e);
                // Any failure leaves the service inert: Update, Shutdown and achievement calls all
                // bail out on these flags.
                _initialized = _signedIn = _loggedOn = _achievementsWorking = false;
            }
        }
        
        /// <summary>
        /// Called when the device has completed an authentication attempt.
        /// </summary>
        private void WhenAuthCompleted() {
            // Runs for both auth success and failure, so flags reflect whatever state the SDK
            // reports.
            _signedIn = GalaxyInstance.User().SignedIn();
            _loggedOn = GalaxyInstance.User().IsLoggedOn();
            if (_signedIn) {
                _userId = GalaxyInstance.User().GetGalaxyID();
            }

            var userLabel = _userId?.ToString() ?? "<no user>";
            Debug.Log($"GOG integration set up: {_signedIn}/{_loggedOn}/{userLabel}");

            FeatureSpecificSetup();
        }

        /// <summary>
        /// SDK-specific initialization.
        /// </summary>
        private void FeatureSpecificSetup() {
            if (_userId != null) {
                // Achievements stay off until the retrieve listener reports success.
                GalaxyInstance.Stats().RequestUserStatsAndAchievements(_userId);
            }
        }

        /// <inheritdoc cref="IStoreIntegration.Shutdown"/>
        public void Shutdown() {
            if (!_initialized) return;
            _achievementsRetrieveListener?.Dispose();
            GalaxyInstance.Shutdown(true);
        }

        /// <summary>
        /// Update on <see cref="MonoBehaviour.Update"/>.
        /// </summary>
        private void Update() {
            if (!_initialized) return;
            
            // Processes data only on frames where bit 5 of the frame count is clear, i.e. 32
            // frames on, 32 off.
            if ((Time.frameCount & 0x20) == 0) {
                GalaxyInstance.ProcessData();
            }
        }

        /// <inheritdoc cref="IStoreIntegration.GetAchievementState"/>
        public bool GetAchievementState(string achievementId)
            => _achievementsWorking && GOGIsAchievementUnlocked(achievementId);

        /// <inheritdoc cref="IStoreIntegration.UnlockAchievement"/>
        public void UnlockAchievement(string achievementId) {
            // Silently ignored until stats were retrieved for a signed-in user.
            if (!_achievementsWorking) return;

            StoreIntegrations.WarnOnFailure($"unlock achievement '{achievementId}' on GOG", () => {
                GalaxyInstance.Stats().SetAchievement(achievementId);
                GalaxyInstance.Stats().StoreStatsAndAchievements();
                Debug.Log($"Unlocked '{achievementId}' on GOG.");
            });
        }

        /// <inheritdoc cref="IStoreIntegration.ClearAllAchievements"/>
        public void ClearAllAchievements() {
            // Gated on initialization only, not on achievements having been retrieved.
            if (!_initialized) return;

            StoreIntegrations.WarnOnFailure("clear achievements on GOG", () => {
                GalaxyInstance.Stats().ResetStatsAndAchievements();
                Debug.Log($"Cleared achievements on GOG.");
            });
        }

        /// <inheritdoc cref="IStoreIntegration.GetUserName"/>
        public string? GetUserName() {
            // no-op for GOG
            return null;
        }

        /// <summary>
        /// Queries the unlock status of an achievement.
        /// </summary>
        private bool GOGIsAchievementUnlocked(string achievementId) {
            if (!_achievementsWorking) return false;

            var unlocked = false;
            uint unlockTime = 0;
            StoreIntegrations.WarnOnFailure($"get achievement state for '{achievementId}' on GOG", () => {
                // Stays false if the query throws, since WarnOnFailure catches the exception.
                GalaxyInstance.Stats().GetAchievement(achievementId, ref unlocked, ref unlockTime);
            });
            return unlocked;
        }

        /// <summary>
        /// Called after achievements have been retrieved successfully.
        /// </summary>
        private void WhenAchievementsRetrieved() {
            _achievementsWorking = true;
        }

        /// <inheritdoc cref="IStoreIntegration.OpenURL"/>
        public void OpenURL(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        /// <inheritdoc cref="IStoreIntegration.AddScreenshot"/>
        public void AddScreenshot(string jpegFilename) {
            // Not supported on GOG.
        }

        /// <summary>
        /// Listens for authentication updates from GOG.
        /// </summary>
        private class GOGAuthListener : GlobalAuthListener {
            /// <summary>
            /// The owner.
            /// </summary>
            private GOGService _owner;
            
            /// <summary>
            /// Creates an auth listener.
            /// </summary>
            public GOGAuthListener(GOGService owner) {
                _owner = owner;
            }

            /// <inheritdoc cref="GlobalAuthListener.OnAuthSuccess"/>
            public override void OnAuthSuccess() {
                _owner.WhenAuthCompleted();
            }

            /// <inheritdoc cref="GlobalAuthListener.OnAuthFailure"/>
            public override void OnAuthFailure(IAuthListener.FailureReason failureReason) {
                Debug.Log($"Authentication with GOG failed: {failureReason}.");
                // A failed sign-in still runs the completion path so the flags get updated to
                // signed-out.
                _owner.WhenAuthCompleted();
            }

            /// <inheritdoc cref="GlobalAuthListener.OnAuthLost"/>
            public override void OnAuthLost() {
                Debug.Log($"GOG authentication lost.");
            }
        }
        
        /// <summary>
        /// Listens to achievement retrieval responses.
        /// </summary>
        private class GOGAchievementListener : GlobalUserStatsAndAchievementsRetrieveListener {
            /// <summary>
            /// The owner.
            /// </summary>
            private GOGService _owner;

            /// <summary>
            /// Creates an achievements listener.
            /// </summary>
            public GOGAchievementListener(GOGService owner) {
                _owner = owner;
            }

            /// <inheritdoc cref="GlobalUserStatsAndAchievementsRetrieveListener.OnUserStatsAndAchievementsRetrieveSuccess"/>
            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID) {
                _owner.WhenAchievementsRetrieved();
            }

            /// <inheritdoc cref="GlobalUserStatsAndAchievementsRetrieveListener.OnUserStatsAndAchievementsRetrieveFailure"/>
            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason) {
                Debug.LogWarning($"Unable to initialize GOG achievements: {failureReason}");
            }
        }
    }
}
