using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Timing;
using Slipways.General.UI.DumbElements;
using Slipways.Loading.Views;
using Slipways.Toplevel.Ranked.Views;
using Debug = UnityEngine.Debug;

namespace Slipways.General.Integrations {
    /// <summary>
    /// A model that pulls subscribed mods from Steam Workshop in a dumb manner.
    /// </summary>
    [TransientAttribute]
    public class RemoteModRefresh : Model {
        /// <summary>
        /// Settings.
        /// </summary>
        public class Settings {
            /// <summary>
            /// A callback when this model is done.
            /// </summary>
            public Action<SteamWorkshopService.DownloadResult>? whenComplete;
            
            /// <summary>
            /// True to automatically reload the environment if any mods changed.
            /// </summary>
            public bool reloadEnvironmentIfChangesMade;

            /// <summary>
            /// Loading label (with all params) to be emitted, if desired.
            /// </summary>
            public LocalizedString? loadingLabel;
        }

        /// <summary>
        /// Settings.
        /// </summary>
        private Settings _settings;

        /// <summary>
        /// The modal blocker used.
        /// </summary>
        private HVModalBlocker? _modal;

        /// <summary>
        /// The network operation cover.
        /// </summary>
        private HVNetworkOpCover? _cover;

        public RemoteModRefresh(Settings settings) {
            _settings = settings;
        }

        /// <summary>
        /// Spawns a remote mod refresh operation.
        /// </summary>
        public static RemoteModRefresh? Start(World world, Settings settings) {
            // Without a workshop service, whenComplete still fires synchronously with an empty
            // change set, and no model is added.
            if (SteamWorkshopService.Get() == null) {
                // Integration not possible, so return a dummy result.
                settings.whenComplete?.Invoke(new SteamWorkshopService.DownloadResult {
                    updatedMods = new System.Collections.Generic.List<string>(),
                });
                return null;
            }

            return world.Add(new RemoteModRefresh(settings));
        }

        /// <summary>
        /// The blocker is spawned on creation, before the refresh starts, so input is blocked
        /// during the whole operation.
        /// </summary>
        protected override void OnCreate() {
            var messageCanvasLayer = Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
            _modal = HVModalBlocker.Spawn(
                Services.Get<ViewSystem>(), messageCanvasLayer,
                new HVModalBlocker.Settings {
                    blockHover = true
                }
            );
        }

        protected override void OnFullyInitialized() {
            // Any exception in the coroutine discards the model, which tears down the blocker and
            // cover; whenComplete is not called then.
            CoroutineHost.Run(
                CoRefreshEverything, null,
                ex => {
                    Debug.LogWarning($"Mod refresh error: {ex}\n{ex.StackTrace}");
                    Discard();
                }
            );
        }

        /// <summary>
        /// Also runs on error or early exit, so the blocker, the cover and the "mods" loading label
        /// never outlive the model.
        /// </summary>
        protected override void OnDiscard() {
            _modal?.DiscardIfNeeded();
            _cover?.Discard();
            World.Any<LoadingCover>()?.PopLabel("mods");
        }

        /// <summary>
        /// Asynchronously refreshes all mods "downloaded" from Steam Workshop.
        /// </summary>
        private IEnumerable CoRefreshEverything() {
            var workshop = SteamWorkshopService.Get();
            if (workshop == null) {
                Debug.Log("No Steam Workshop access, skipping remote mod check.");
                Discard();
                yield break;
            }

            // A network cover is spawned only when no loading screen is present to show progress
            // instead.
            if (World.Any<LoadingCover>() == null) {
                _cover = HVNetworkOpCover.Spawn(
                    Services.Get<ViewSystem>(),
                    new HVNetworkOpCover.Settings {
                        layer = CanvasLayer.Messages,
                        delayToAppear = 0.1f
                    }
                );
            }
            _cover?.StartOperation("mod.steam_workshop.downloading".LS());

            Debug.Log($"Starting mod download operation (in a separate thread).");
            // The download runs on a worker thread while the coroutine polls it once per frame, so
            // the main thread stays responsive.
            var task = Task.Run(() => workshop.DownloadAndCopySubscribedMods());
            Debug.Log("Waiting for mod download to finish...");
            for (int framesSpent = 0; task.IsCompleted == false; ++framesSpent) {
                // 1/3 second until we start to emit the loading screen label
                if (framesSpent == 15 && _settings.loadingLabel != null) {
                    World.Any<LoadingCover>()?.PushLabel(
                        "mods", _settings.loadingLabel, priority: 100
                    );
                }

                yield return null;
            }
            Debug.Log($"Mod download completed.");

            // Safe to read without blocking because the loop waited for completion; a faulted task
            // rethrows here and reaches the error handler.
            var result = task.Result;

            _cover?.CompleteOperation();

            // A general error is only logged; the result is still passed on.
            if (result.generalError != null) {
                Debug.LogWarning($"Syncing mods with Steam Workshop failed: {result.generalError}");
            }

            // A mod was different on Steam Workshop, so a mod reload is potentially necessary,
            // in order for the game to function correctly.
            if (result.updatedMods.Count > 0 && _settings.reloadEnvironmentIfChangesMade) {
                var mods = result.updatedMods.JoinToString(", ");
                Debug.Log($"Reloading environment due to mod changes: {mods}.");

                // The reload path skips both whenComplete and Discard.
                World.Only<ModList>().ReloadEnvironment();
                yield break;
            }

            _settings.whenComplete?.Invoke(result);

            Discard();
        }
    }
}
