/*
 * Builds the pre-game scene: it loads game data for a script version, fills the world with the
 * registries and saved data the menus need, and runs the main menu until a game is started.
 * PrepareGame can be called again with another script version; it replaces the game setup service
 * and optionally reloads packages. OnMakeNewWorld needs the GameSetupService that PrepareGame
 * registers, because it reads the starting conditions from it. OnFinishUp spawns music, background
 * and decorations and returns the nebula generation and remote mod refresh as models to wait on.
 * OnEndFrame watches Preparations and, once a game starts, saves selections and hands the
 * finalized config to the loading scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Meve.Extensions;
using Meve.Worlds.Scenes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Slipways.Campaigns.Camerawork;
using Slipways.Debugging;
using Slipways.Debugging.Instrumentations;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Audio.Highlights;
using Slipways.General.Betatesting;
using Slipways.General.Bugs;
using Slipways.General.Cursors;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.GameData.Files;
using Slipways.General.GameData.Seeds;
using Slipways.General.Gamepads;
using Slipways.General.Integrations;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Persistence;
using Slipways.General.Platforms;
using Slipways.General.Scenes;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.General.UserConfiguration;
using Slipways.Loading;
using Slipways.Loading.Views;
using Slipways.Main.Achievements;
using Slipways.Main.Batches;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Scripts;
using Slipways.Main.Scripts.Consoles;
using Slipways.Main.SpecOps;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Stardusts;
using Slipways.Main.Unlocks;
using Slipways.Menus.InteractivePages;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using Slipways.Rendering.Nebulas;
using Slipways.Toplevel.Background;
using Slipways.Toplevel.Persistent;
using Slipways.Toplevel.Preps.Views;
using Slipways.Toplevel.Preps.Views.Galaxies;
using UnityEngine;

namespace Slipways.Toplevel.Preps {
    public class PreparationScene : SceneRoot<PreparationScene.Config> {
        /// <summary>
        /// Carries the breadcrumbs that are passed into Preparations when the world is built.
        /// </summary>
        public class Config {
            public List<string> Breadcrumbs { get; set; } = new List<string>();
        }

        protected override Config CreateDefaultConfiguration() {
            return new Config();
        }

        private Preparations Preparations { get; set; }

        /// <summary>
        /// Records whose game data is loaded, so PrepareGame can skip a reload for the same
        /// version.
        /// </summary>
        public string CurrentScriptVersion { get; set; }

        protected override void OnCreateServices() {
            G.ResetWorld(World, this);
            // The default data set is built here with "v13", which also makes Setup receive
            // "main_menu" below.
            PrepareGame("v13");
            SceneCommon.PrepareCommonServices(Services);
        }

        public void PrepareGame(string scriptVersion, IReadOnlyList<string> packagesToRestore = null) {
            var restoredMessage = packagesToRestore != null ? "\n" + packagesToRestore.JoinToString("\n") : "<none>";
            // Only the version is compared; when it matches, nothing below runs, including the
            // loading of packagesToRestore.
            if (CurrentScriptVersion == scriptVersion) {
                Debug.Log($"Skipping game data setup, '{scriptVersion}' is current script version.");
                return;
            }
            Debug.Log($"Performing game data setup for SV: '{scriptVersion}', packages restored: {restoredMessage}");
            // The version is recorded before the timed setup runs.
            CurrentScriptVersion = scriptVersion;
            IFileResolver resolver = FileResolvers.GetConfiguredDataResolver(scriptVersion);
            Timing.Time("game setup", () => {
                // Replace swaps out any earlier GameSetupService, so later Services.Get calls,
                // such as the one in CreateInitialConditions, see the one built here.
                GameSetupService gameSetup = Services.Replace(new GameSetupService(resolver));
                gameSetup
                    .EnableModding()
                    .EnableVariants("menu")
                    .EnableVariants(FeatureFlags.ExperimentalVariants)
                    .EnablePackages("core")
                    .FeedRules(typeof(Main.Rules.FlowRules), typeof(Main.Rules.UpgradeRules), typeof(Main.Rules.ConnectionRules), typeof(Main.Rules.StructureRules), typeof(Main.Rules.RoutingRules))
                    .Setup(scriptVersion == "v13" ? "main_menu" : null);
                // Packages are loaded after Setup, on top of the freshly configured data.
                if (packagesToRestore != null) {
                    foreach (var package in packagesToRestore) {
                        gameSetup.LoadPackageNow(package, null, false);
                    }
                }
                // Fired last, so listeners see the data with all restored packages already loaded.
                gameSetup.Trigger(GameSetupService.Events.ScriptVersionChangeCompleted, gameSetup);
            });
        }

        protected override void OnEarlyInit() {
            // Invariant culture keeps number and date formatting and parsing the same whatever the
            // player's system locale is.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            ScenePurge.Purge();

            G.ResetWorld(World, this);
            SceneCommon.PrepareCrucialServices(Services);

            BugCatcher.Install();
        }

        protected override UISystem SetupUI() {
            UISystem ui = new UISystem();
            ui.AddElement(new UIJoyMouseEventBridge());
            ui.AddElement(new UIReleaseKeysOnFocusLost());
            ui.AddElement(new RespectInteractionLayers());
            ui.AddElement(new Dragging());
            ui.AddElement(new Hovering());
            ui.AddElement(new ClickingToDebug());
            ui.AddElement(new UIDisplayTooltips());
            ui.AddElement(new UISpecialOps());
            ui.AddElement(new UIMouseCursors());
            ui.AddElement(new RaycastHandlerSource(UIContext.Default, layer: -1));
            ui.AddElement(new GlobalKeyHandlers());

            GamepadInputs.ConfigureGamepadSupport(ui);
            return ui;
        }

        protected override IEnumerable<Meve.Worlds.Models.IModel> OnMakeNewWorld() {
            // GlobalConditions and the other registries must be in the world before
            // CreateInitialConditions activates conditions into them.
            World.Add(new LoadingCover());
            World.Add(new Keepsakes());
            World.Add(new CommonMeshes());
            World.Add(new StateStack());
            World.Add(new ConstantRegistry());
            World.Add(new UnlockRegistry());
            World.Add(new QualityRegistry());
            World.Add(new Triggering());
            World.Add(new BugScreenshots());
            World.Add(new ManualBugReport());

            World.Add(new GlobalConditions());
            World.Add(new ConnectionKinds());
            World.Add(new Seeding());

            World.Add(new ScriptableStorage());
            World.Add(new Odometer());
            World.Add(new AchievementList(oldSaveMode: false));
            // Depends on GameSetupService having been registered by PrepareGame in
            // OnCreateServices.
            CreateInitialConditions();

            World.Add(new SavingLoading());
            // A failure to load the "selections" bag does not throw; the same bag is written back
            // to disk in OnEndFrame when a game starts.
            SavedBag.LoadOrCreate(World, "selections", throwsOnFailure: false);
            UserSettings.LoadOrCreate(World);

            World.Only<UserSettings>().ForceIfRequested();

            // Kept in a property because StartInitialFlow and OnEndFrame both read it.
            Preparations = World.Add(new Preparations(Configuration.Breadcrumbs));

            // In beta builds the main menu is opened instead from the splash screen callback in
            // OnFinishUp.
            if (!FeatureFlags.Beta) {
                StartInitialFlow();
            }

            // Because this method is an iterator, none of the statements above run until the
            // caller enumerates the result; it then ends without yielding any model.
            yield break;
        }

        void CreateInitialConditions() {
            var gameSetupService = Services.Get<GameSetupService>();
            var conds = World.Only<GlobalConditions>();
            // Each starting condition from the game setup is activated in the order it is
            // returned.
            foreach (var cond in gameSetupService.GetStartingConditions()) {
                conds.Activate(cond);
            }
        }

        private void StartInitialFlow() {
            // The main menu page becomes the first page of the preparations UI.
            Preparations.UI.StartWith(new PageMainMenu());
        }

        protected override IEnumerable<Meve.Worlds.Models.IModel> OnFinishUp() {
            if (FeatureFlags.Beta) {
                // A beta run stops here when the store integration is not authorized or the UTC
                // clock is past a fixed cutoff.
                var notAuth = !Services.Get<IStoreIntegration>().IsAuthorized;
                var expired = DateTime.UtcNow.CompareTo(new DateTime(2021, 5, 10, 12, 00, 00, DateTimeKind.Utc)) > 0;
                if (notAuth || expired) {
                    // The message box offers only a quit button, whose callback closes the
                    // application.
                    HVMessageBox.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), new HVMessageBox.Settings {
                        Header = "Problem running beta",
                        Message = "Failed authentication with Steam.\nIt looks like the beta is no longer available.",
                        Buttons = { "quit" },
                        Callback = (_) => {
                            PlatformDependent.QuitApplication();
                        },
                    });
                    // Returning no models here skips all of the setup below, so no music,
                    // background or menu is created.
                    return Enumerable.Empty<Meve.Worlds.Models.IModel>();
                }
            }

            // Audio is cleaned up before the title music is added and started.
            Services.Get<AudioService>().CleanUp();
            World.Add(new IngameMusic("MusicTitle", startLevel: 1)).StartPlaying();
            if (World.Only<ModList>().DeveloperMode) {
                // The script console is spawned only when the mod list is in developer mode.
                Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnHeadless<HVScriptConsole>();
            }

            Instrumentation.Apply(World, Services);

            Debug.Log("Initializing nebula and decorations.");
            // The returned model stands for the nebula generation and is handed back at the end so
            // the scene waits for it.
            var nebulaSpawn = Services.Get<NebulaGenerator>().GenerateInCoroutineAndWait(
                World, null, null, null, null, null, "main_menu");
            var viewSystem = Services.Get<Meve.Worlds.Views.ViewSystem>();
            HVStardust.Spawn(viewSystem, new HVStardust.Settings {
                thickness = 0.009f,
                alphaCorrection = 6.0f,
                pointCount = 4000,
            });
            Debug.Log("Starting remote mod update.");
            // The refresh reloads the environment if it finds changes, with a localized label
            // shown while it downloads.
            var remoteMods = RemoteModRefresh.Start(World, new RemoteModRefresh.Settings {
                reloadEnvironmentIfChangesMade = true,
                loadingLabel = Localization.LS("mod.steam_workshop.downloading"),
            });

            Debug.Log("Creating background.");
            // The same camera is given to the scrolling camera view and to the menu background.
            var camera = Services.Get<Meve.BuiltinServices.CameraService>().Camera;
            var scroller = viewSystem.SpawnHeadless<HVScrollingCamera>();
            scroller.Setup(camera);

            this.World.Add(new UIMMenuBackground(camera));

            viewSystem.SpawnHeadless<HVBatchExecutor>();

            // Pairs with the check in OnMakeNewWorld: in beta builds the main menu starts only
            // after the splash screen is dismissed.
            if (FeatureFlags.Beta) {
                HVSplashScreen.Spawn(viewSystem, new HVSplashScreen.Settings {
                    ID = "terms-accepted",
                    ButtonText = "Okay!",
                    ButtonTimeout = 0,
                    MessageFile = "beta-message.txt",
                    ExtraBlocks = new IUIBlock[] {
                        new BGenericContainer("prefab", "BlkSignature"),
                        Block.End(),
                    },
                    Callback = () => {
                        this.StartInitialFlow();
                    }
                });
            }

            Debug.Log("Waiting for asynchronous tasks...");

            // The nebula generation and the remote mod refresh are returned so the scene finishes
            // only after both.
            return new Meve.Worlds.Models.IModel[] {
                nebulaSpawn,
                remoteMods,
            };
        }

        /// <summary>
        /// Makes the save and outro run once, on the first frame that sees GameStarted, instead of
        /// on every later frame.
        /// </summary>
        bool _done = false;

        protected override void OnEndFrame() {
            if (Preparations.GameStarted && !_done) {
                _done = true;
                var selectionsBag = SavedBag.GetBag(World, "selections");
                // The selections bag is written before the transition, so the choices made in the
                // menus are kept on disk.
                selectionsBag.SaveToDisk();

                HVSceneOutro.Spawn(Services.Get<Meve.Worlds.Views.ViewSystem>(), new HVSceneOutro.Settings {
                    AfterTransition = () => {
                        // FinalizeGameConfig runs only after the outro transition, so it picks up
                        // every selection made before that point and passes the config to
                        // MainScene through the loading scene.
                        LoadingScene.Load("MainScene", Preparations.Configuration.FinalizeGameConfig());
                    }
                });
            }
        }
    }
}
