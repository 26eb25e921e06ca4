using Meve.Worlds.Services;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Slipways.General.Integrations
{
    using System.Diagnostics;
    using Features;
    using Main.Achievements;
    using Meve.Worlds;
    
    /**
     * This singleton is the gateway to Steam integration features and
     * services.
     *
     * Masterdocs: https://partner.steamgames.com/doc/sdk/api
     */
    public class SteamService : MonoBehaviourService, IStoreIntegration
    {
        /// <summary>
        /// Release build app ID; OurSteamAppID picks between this and the demo ID, so the client
        /// init and the ownership check run against whichever FeatureFlags.Beta selects.
        /// </summary>
        public const uint SlipwaysAppID = 1264280;
        public const uint SlipwaysDemoAppID = 1533820;

        /// <summary>
        /// One instance per process; Setup reuses it on later calls so the Steam client is
        /// initialized only once.
        /// </summary>
        static SteamService s_service;

        bool _steamInitialized;
        private DateTime? lastTime;

        public bool IsAuthorized => _steamInitialized;

        /// <summary>
        /// Overlay-based features (store pages, screenshots) need the overlay as well as a live
        /// client, so this is stricter than IsAuthorized.
        /// </summary>
        public bool IsInWorkingOrder => _steamInitialized
                                        && Steamworks.SteamUtils.IsOverlayEnabled;

        /// <summary>
        /// Safe to call once per registry: the component and Steam init happen only on the first
        /// call, but every call registers a fresh workshop service wrapping the shared instance.
        /// </summary>
        public static SteamService Setup(ServiceRegistry registry)
        {
            if (s_service == null)
            {
                s_service = new GameObject("SteamService").AddComponent<SteamService>();
                // Keeps the object across scene loads so Update keeps pumping Steam callbacks.
                DontDestroyOnLoad(s_service.gameObject);
                s_service.OneTimeSetup(registry);
            }

            registry.Register(new SteamWorkshopService(s_service));

            return registry.Register(s_service);
        }

        /// <summary>
        /// Never throws: any failure is logged and leaves _steamInitialized false, so every guarded
        /// feature quietly turns off and the game runs without Steam.
        /// </summary>
        void OneTimeSetup(ServiceRegistry services)
        {
            const int TimoutMS = 4000;
            
            try
            {
                var beginTime = DateTime.Now;
                // Init runs on a worker thread so a hung client cannot block startup longer than
                // the timeout; the task is not cancelled and may still finish later.
                var t = Task.Run(() => Steamworks.SteamClient.Init(OurSteamAppID(), false));
                if (t.Wait(TimoutMS))
                {
                    // Wait returns true for a faulted task too, so the fault has to be rethrown
                    // here to reach the catch.
                    if (t.IsFaulted) throw t.Exception ?? new IntegrationException("Steam integration failed to initialize.");

                    // In beta builds a running client is not enough; the user must also own the
                    // app, otherwise integration stays off.
                    if (FeatureFlags.Beta)
                    {
                        if (!Steamworks.SteamApps.IsSubscribed)
                        {
                            throw new Exception("User does not own app.");
                        }
                    }
                    
                    
                    var elapsed = (int)(DateTime.Now - beginTime).TotalMilliseconds;
                    UnityEngine.Debug.Log($"Steam client initialized: {GetAppID()} in {elapsed}ms.");
                    // Set last, only after every check has passed.
                    _steamInitialized = true;
                }
                else
                {
                    throw new IntegrationException($"Steam integration failed to initialize within {TimoutMS}ms.");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Failed to initialize Steam integration.");
                UnityEngine.Debug.LogWarning(e);
            }
        }

        /// <summary>
        /// Also logs any gap over 500 ms between frames, a hitch that would delay callback
        /// delivery.
        /// </summary>
        void Update()
        {
            if (lastTime != null)
            {
                double ms = (DateTime.Now - lastTime.Value).TotalMilliseconds;
                if (ms > 500)
                    UnityEngine.Debug.Log($"===> {ms}ms have elapsed since last update here.");
            }

            lastTime = DateTime.Now;

            // Async Steam results (queries, uploads, downloads) complete only while callbacks are
            // pumped here each frame.
            if (_steamInitialized) Steamworks.SteamClient.RunCallbacks();
        }

        
        
        public uint GetAppID()
        {
            return Steamworks.SteamClient.AppId.Value;
        }

        /// <summary>
        /// Store links whose first all-digit path segment is an app ID open in the overlay;
        /// everything else goes to the OS handler. A store URL without such a segment makes
        /// UInt32.Parse throw.
        /// </summary>
        public void OpenURL(string url)
        {
            if (IsInWorkingOrder && url.Contains("store.steampowered.com"))
            {
                var steamPath = new System.Text.RegularExpressions.Regex("/(\\d+)/");
                var appID = UInt32.Parse(steamPath.Match(url).Groups[1].Value);
                OpenStorePage(appID);
            }
            else
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }
        
        void OpenStorePage(UInt32 storePageAppID)
        {
            UnityEngine.Debug.Log("Trying to open store overlay.");
            Steamworks.SteamFriends.OpenStoreOverlay(storePageAppID);
        }

        public void AddScreenshot(string jpegFilename)
        {
            if (!IsInWorkingOrder) return;

            // The screenshot is tagged with the current screen size, not the file's real size.
            Steamworks.SteamScreenshots.AddScreenshot(jpegFilename, null, Screen.width, Screen.height);
        }
        
        public string GetUserName()
        {
            return Steamworks.SteamClient.Name;
        }

        /// <summary>
        /// Idempotent: a second call does nothing because the flag is cleared.
        /// </summary>
        public void Shutdown()
        {
            if (_steamInitialized)
            {
                Steamworks.SteamClient.Shutdown();
                UnityEngine.Debug.Log("Steam client shutdown.");
                _steamInitialized = false;
            }
        }

        /// <summary>
        /// Also clears the "_tough" twin for achievements that have one, matching the IDs built by
        /// StoreAchievementId.
        /// </summary>
        public void ClearAllAchievements()
        {
            UnityEngine.Debug.Log("Clearing.");
            if (!IsAuthorized) return;
            
            foreach (var ach in Services.Get<World>().Only<AchievementList>().Achievements)
            {
                ClearAchievement(ach.AchievementID);
                if (ach.HasSplitToughAchievementOnStores)
                {
                    ClearAchievement(ach.AchievementID + "_tough");
                }
            }
        }

        void ClearAchievement(string achievementId)
        {
            UnityEngine.Debug.Log("Clearing attempt: " + achievementId + ".");
            StoreIntegrations.WarnOnFailure("clear achievement '" + achievementId + "' on Steam",
                                            () =>
                                            {
                                                var a = new Steamworks.Data.Achievement(achievementId);

                                                if (!a.Clear())
                                                {
                                                    UnityEngine.Debug.LogWarning("Steam achievement failed to clear: " + achievementId);
                                                    return;
                                                }
                                                
                                                UnityEngine.Debug.Log("Steam achievement cleared: " + achievementId);
                                            });
        }

        /// <summary>
        /// Reports false both for a locked achievement and when the lookup throws, so a failure
        /// looks like "not unlocked".
        /// </summary>
        public bool GetAchievementState(string achievementId)
        {
            var state = false;
            
            StoreIntegrations.WarnOnFailure("get achievement state for '" + achievementId + "' on Steam",
                                            () =>
                                            {
                                                var a = new Steamworks.Data.Achievement(achievementId);
                                                state = a.State;
                                            });

            return state;
        }

        public void UnlockAchievement(string achievementId)
        {
            if (!IsAuthorized) return;

            
            StoreIntegrations.WarnOnFailure("unlock achievement '" + achievementId + "' on Steam",
                                            () =>
                                            {
                                                var a = new Steamworks.Data.Achievement(achievementId);

                                                if (!a.Trigger())
                                                {
                                                    UnityEngine.Debug.Log("Steam achievement failed to set: " + achievementId);
                                                    return;
                                                }
                                                
                                                // apparently, unlocking an achievement that was already unlocked (before) is fine
                                                UnityEngine.Debug.Log("Steam achievement set: " + achievementId);
                                            });
        }

        /// <summary>
        /// Beta builds use the demo app ID.
        /// </summary>
        public static UInt32 OurSteamAppID()
        {
            return FeatureFlags.Beta ? SlipwaysDemoAppID : SlipwaysAppID;
        }
    }
}
