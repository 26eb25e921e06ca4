/*
 * Runs the main game scene through the base scene's lifecycle phases. Early init and configuration
 * set up culture, crash handling and default or passed-in settings. Service creation resolves game
 * data for the scripts version, with variants, packages and rules. A new game then fills the world
 * with models, applies mutators and starts map generation on a worker thread. A loaded save is
 * instead checked, upgraded, restored and rebuilt. Finish-up either sends the player back to the
 * preparation scene or spawns headless views, fires start triggers and starts music, and each
 * frame then autosaves and advances generation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence;
using Meve.Worlds.Scenes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Newtonsoft.Json.Linq;
using Slipways.Debugging.Instrumentations;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Audio.Highlights;
using Slipways.General.Bugs;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.Errors;
using Slipways.General.Features;
using Slipways.General.GameData;
using Slipways.General.GameData.Files;
using Slipways.General.GameData.Seeds;
using Slipways.General.Gamepads;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Persistence;
using Slipways.General.Scenes;
using Slipways.General.Timing;
using Slipways.General.Timing.Async;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI.Tooltips.CtrlHighlights;
using Slipways.General.UserConfiguration;
using Slipways.Loading;
using Slipways.Loading.Views;
using Slipways.Main.Achievements;
using Slipways.Main.Batches;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Easter;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Empires.Messages.Views;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Empires.Views;
using Slipways.Main.Gamelogs;
using Slipways.Main.Generation;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Scripts;
using Slipways.Main.Scripts.Consoles;
using Slipways.Main.Shelves;
using Slipways.Main.SpecOps;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Indicators;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nebulas;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Lenses;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Regions;
using Slipways.Main.Things.Stardusts;
using Slipways.Main.Things.Structures;
using Slipways.Main.Tutorials;
using Slipways.Main.Tutorials.LoopFinding;
using Slipways.Main.Unlocks;
using Slipways.Main.Zooms;
using Slipways.Main.Zooms.Information;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using Slipways.Toplevel.Persistent;
using Slipways.Toplevel.Preps;
using UnityEngine;
using BugCatcher = Slipways.General.Bugs.BugCatcher;

namespace Slipways.Main
{
    public class MainScene : SceneRoot<GameConfig>
    {
		protected override void OnEarlyInit()
        {
            // Invariant culture makes number and date formatting the same on every machine: 1.5
            // stays "1.5" and does not become "1,5" under a German locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ScenePurge.Purge();
            G.ResetWorld(World, this);
            SceneCommon.PrepareCrucialServices(Services);
            BugCatcher.Install();
        }

        protected override GameConfig CreateDefaultConfiguration()
        {
            // Defaults for when no configuration is supplied. The save version 3 here matches the
            // version that OnFixupSaveData requires of loaded files.
            var config = new GameConfig
            {
                Difficulty = new("challenging"),
                NecessaryPackages = { "modes/standard-scenario" },
                SaveVersion = 3,
                Sector = new(Randomness.RandomSeed)
            };
            // This must come after Sector is set, because the scripts version is derived from the
            // new sector's seed version. PrepareGame later picks the data resolver by this value.
            config.ScriptsVersion = ScriptVersions.ProperForSeedVersion(config.Sector.SeedVersion);
            return config;
        }
        
        protected override void OnConfigure()
        {
            // _extraConfig may be null, or may lack either key. Then previewMode falls back to
            // false and Breadcrumbs keeps its current value.
            var previewMode = (bool?)_extraConfig?.GetOrDefault("previewMode");
            var breadcrumbs = (List<string>)_extraConfig?.GetOrDefault("breadcrumbs");
            Configuration.PreviewMode = previewMode ?? false;
            Configuration.Breadcrumbs = breadcrumbs ?? Configuration.Breadcrumbs;
        }

        protected override void OnCreateServices()
        {
            // PrepareGame runs first because the developer-mode check below reads ModList, and
            // PrepareGame itself reads ModList only after its setup has run.
            PrepareGame();

            if (World.Only<ModList>().DeveloperMode)
            {
                // The script console exists only in developer mode. When none is spawned, the
                // key-handler loop in OnFinishUp has nothing to iterate.
                Services.Get<ViewSystem>().SpawnHeadless<HVScriptConsole>();   
            }
            
            SceneCommon.PrepareCommonServices(Services);
            G.Assets.PerformInitialization();
        }

        private void PrepareGame()
        {
            Debug.Log("Setting up resolution for game data version: "+Configuration.ScriptsVersion);
            // The resolver is chosen by ScriptsVersion, so CreateDefaultConfiguration or the
            // loaded configuration must already have set it.
            var resolver = FileResolvers.GetConfiguredDataResolver(Configuration.ScriptsVersion);
            // Variants are enabled in this order: "ingame", then configured variants, experimental
            // flags and finally the difficulty's variant. Packages are core and English
            // localization, then the scenario's packages and the packages of every configured
            // mutator. The five rule types are fed before Setup is called.
            Services.Register(new GameSetupService(resolver), isMain: false)
                .EnableModding()
                .EnableVariants("ingame")
                .EnableVariants(Configuration.EnabledVariants.ToArray())
                .EnableVariants(FeatureFlags.ExperimentalVariants)
                .EnableVariants(Configuration.Difficulty.VariantName)
                .EnablePackages("core", "localization/english")
                .EnablePackages(Configuration.NecessaryPackages)
                .EnablePackages(Configuration.AllConfiguredMutators().SelectMany(m => m.Packages))
                .FeedRules([typeof(Rules.FlowRules),
                    typeof(Rules.UpgradeRules),
                    typeof(Rules.ConnectionRules),
                    typeof(Rules.StructureRules),
                    typeof(Rules.RoutingRules)])
                .Setup();
            
            // Mod ids are copied into the configuration in their active order, after Setup.
            Configuration.ActiveModsInOrder = World.Only<ModList>().ActiveIdsInOrder.ToList();
        }

        protected override IEnumerable<IModel> OnMakeNewWorld()
        {
            // Keepsakes must exist before UseUpstreamWorldState, because RestoreAll writes into
            // it.
            World.Add(new Keepsakes());
            
            World.Add(new UnlockRegistry());
            World.Add(new LimitedUnlocks());
            World.Add(new QualityRegistry());

            World.Add(new Triggering());
            World.Add(new GlobalConditions());

            World.Add(new ConnectionKinds());
            World.Add(new PlanetNameDeck());

            World.Add(new GenerationQueue());

            World.Add(new CommandIssuer());
            
            World.Add(new GameCamera());
            
            World.Add(new IngameMusic(new[]{"MusicMain", "MusicWin", "MusicLost"}, "MusicMain"));

            World.Add(new AchievementList(oldSaveMode: false));
            World.Add(new GameLog(mockMode: false));
            World.Add(new Odometer());

            // The same transient models are added in OnBeforeRestore, so new and loaded games both
            // have them.
            AddTransientModels();

            // Upstream state is applied before AllMutators is first read below.
            UseUpstreamWorldState();
            // The mutators' early effects (constants) count for what the empire reads as it is
            // made, e.g. its starting resources; the full activations below take their place.
            var early = AllMutators().Select(spec => World.Add(new MutatorActivation(spec, earlyEffectsOnly: true))).ToList();
            World.Add(new Empire());
            // The early-only activations live just long enough for the Empire constructor to see
            // them. Full activations are added later by ApplyMutatorEffects.
            early.ForEach(activation => activation.Discard());
            // Starting conditions are activated after the Empire exists and before the full
            // mutator effects are applied.
            CreateInitialConditions();
            
            ApplyMutatorEffects();
            
            World.Add(new FogOfWar());
            World.Add(new NebulaBackground());
            World.Add(new MessageBar());
            

            // GameWorldSetup fires after fog, nebula and message bar exist but before the map
            // exists. OnAfterRestore fires the same trigger on loaded games.
            World.Only<Triggering>().Activate(Trigger.GameWorldSetup);
            
            var map = World.Add(new Map());
            var generate = World.Add(new AsynchronousTasks());
            // Map generation is split in two: the heavy part runs on a separate thread, and
            // FinishGeneration runs back on the main thread, where Unity objects may be touched.
            // The task model is returned to the base scene.
            generate
                .InSeparateThread(map.GenerateAsynchronously)
                .InMainThread(map.FinishGeneration)
                .Execute();
            return [generate];
        }

        private void UseUpstreamWorldState()
        {
            // Preparation data is consumed once. After it is restored into Keepsakes it is cleared
            // from the configuration, so a later world cannot apply it again.
            if (Configuration.PreparationData != null)
            {
                World.Only<Keepsakes>().RestoreAll(Configuration.PreparationData);
                Configuration.PreparationData = null;
                return;
            }
            
            // Without preparation data, a Preparations model supplies the default main-scene setup
            // instead.
            UseRandomDefaultsForTesting();
        }

        private void UseRandomDefaultsForTesting() => World.Add(new Preparations(null!))
            .ConfigureMainSceneWithDefaults();

        /// <summary>
        /// This is re-evaluated on each call: configured mutators first, then those from enabled
        /// packages. A new game calls it three times and a restore once.
        /// </summary>
        private IEnumerable<MutatorSpec> AllMutators() => Configuration.AllConfiguredMutators()
            .Concat(Services.Get<GameSetupService>().GetPackageMutators());

        /// <summary>
        /// Runs both for new worlds and after every restore, adding one full activation per mutator
        /// spec.
        /// </summary>
        private void ApplyMutatorEffects()
        {
            foreach (var spec in AllMutators())
            {
                World.Add(new MutatorActivation(spec, earlyEffectsOnly: false));
            }
        }

        /// <summary>
        /// Conditions that every game activates, whether new or loaded.
        /// </summary>
        private static readonly string[] OmnipresentConditions =
        [
            "OdoCounting()"
        ];
        
        /// <summary>
        /// Example: if setup returns [A, B] and one mutator adds C, then A, B and C are activated
        /// in that order, followed by OdoCounting(). AddRange extends the list that
        /// GetStartingConditions returned.
        /// </summary>
        private void CreateInitialConditions()
        {
            var setup = Services.Get<GameSetupService>();
            var conds = World.Only<GlobalConditions>();
            var defaultConds = setup.GetStartingConditions();
            defaultConds.AddRange(AllMutators().SelectMany(m => m.Conditions));
            foreach (var cond in defaultConds)
            {
                conds.Activate(cond);
            }

            AddOmnipresentConditions();
        }

        /// <summary>
        /// Saves may lack these models. Achievements are then created in old-save mode and the game
        /// log in mock mode, not with the settings a new game uses.
        /// </summary>
        private void AddModelsThatWereMissingFromTheSavefile()
        {
            if (World.Any<AchievementList>() == null)
            {
                World.Add(new AchievementList(oldSaveMode: true));
            }
            
            if (World.Any<Odometer>() == null)
            {
                World.Add(new Odometer());
            }
            
            if (World.Any<GameLog>() == null)
            {
                World.Add(new GameLog(mockMode: true));
            }
        }
        
        /// <summary>
        /// Called from both OnMakeNewWorld and OnBeforeRestore, so transient models are created
        /// fresh for every scene start.
        /// </summary>
        private void AddTransientModels()
        {
            World.Add(new LoadingCover());

            World.Add(new StateStack());
            
            World.Add(new CommonMeshes());
            World.Add(new ViewModes());
            
            World.Add(new NodeInfoSources());

            World.Add(new ConstantRegistry());
            
            World.Add(new SavingLoading());
            World.Add(new ScriptableStorage());

            World.Add(new Seeding());

            World.Add(new BugScreenshots());
            World.Add(new ManualBugReport());
            World.Add(new BugActions());

            World.Add(new AutoSaver());
            World.Add(new EasterEggs());
            World.Add(new ScrollingLimits());
            World.Add(new TutorialManager());
            
            World.Add(new UIMNodePopups());
            World.Add(new UIMTradeAnimations());
            World.Add(new UIMShelf());
            World.Add(new CommonControls());
            World.Add(new CtrlTooltipWatcher());
            World.Add(new LoopFinder());

            World.Add(new ObstructionEventsPropagator());
        }
        
        /// <summary>
        /// GetOrCreate reuses a condition that is already present, for example one restored from a
        /// save, instead of adding a duplicate before activating it.
        /// </summary>
        private void AddOmnipresentConditions()
        {
            var conds = World.Only<GlobalConditions>();
            foreach (var cond in OmnipresentConditions)
            {
                conds.GetOrCreate(cond).Activate();
            }
        }

        /// <summary>
        /// Incompatible saves stop loading with a localized user-facing error. Compatible ones are
        /// upgraded to the version 3 layout before restore.
        /// </summary>
        protected override JObject OnFixupSaveData(JObject saveData)
        {
            if (!SaveCompatibility.IsSaveFileCompatible(saveData, 3))
            {
                throw new UserFacingException(Localization.LS("error.invalid_save_file",
                    "This savefile is from an older version of the game and cannot be loaded, sorry."));
            }

            saveData = SaveCompatibility.UpgradeIfNecessary(saveData, 3);
            
            return saveData;
        }

        /// <summary>
        /// Mirrors the new-game path by adding transient models before the saved models are
        /// restored.
        /// </summary>
        protected override void OnBeforeRestore()
        {
            AddTransientModels();
        }

        protected override IEnumerable<IModel> OnAfterRestore()
        {
            // The configuration logged here is the one stored on the restored Empire, not the
            // scene's own Configuration.
            var config = World.Only<Empire>().GameConfig;
            Debug.Log($"Loading '{config.CustomGameMode ?? config.GameMode}' game with seed '{config.Sector.Seed}'.");
            
            AddModelsThatWereMissingFromTheSavefile();

            // ToArray takes a snapshot, so reinitializing a condition cannot change the collection
            // while the loop walks it.
            foreach (var cond in World.All<GlobalCondition>().ToArray())
            {
                cond.Reinitialize();
            }
            // Omnipresent conditions are re-added only after the restored ones are reinitialized.
            // Caches are then invalidated before messages and listeners see the conditions.
            AddOmnipresentConditions();
            
            World.Only<GlobalConditions>().InvalidateCaches();
            World.Only<Messaging>().RestoreMessageContents();
            World.Only<GlobalConditions>().TriggerChange();
            
            World.Only<Triggering>().Activate(Trigger.GameWorldSetup);
            
            // Mutator effects are reapplied on every load, after the GameWorldSetup trigger, the
            // same order a new game uses.
            ApplyMutatorEffects();

            // The fog rebuild is asynchronous. Fogged signals are hidden only once it finishes,
            // and the rebuild model is returned at the end.
            var recalculate = World.Only<FogOfWar>().ForceRebuild();
            recalculate.WhenDone(() => { World.Only<Map>().HideFoggedSignals(); });
            
            World.Only<Empire>().FinishLoading();
            World.Only<AchievementList>().ReinitializeAchievements();

            foreach (var node in World.All<INode>())
            {
                node.TryGetElement<LabelWatchdog>()?.ScheduleUpdate();
            }

            // The integrity check applies only when the save was read through a CheckedReader. A
            // wrong or missing checksum logs a warning and, outside the editor, loads
            // PreparationScene. In the editor loading continues, and any other result does
            // nothing.
            if (_restoreFrom is CheckedReader checkedStream)
            {
                switch (checkedStream.CheckConclusion)
                {
                    case (CheckedReader.CheckResult.ChecksumIncorrect):
                        Debug.LogWarning("Save file integrity check failed.");
                        if (!FeatureFlags.InEditor)
                            LoadingScene.Load("PreparationScene");
                        break;
                    case (CheckedReader.CheckResult.ChecksumMissing):
                        Debug.LogWarning("Save file checksum missing.");
                        if (!FeatureFlags.InEditor)
                            LoadingScene.Load("PreparationScene");
                        break;
                }
            }

            return [recalculate];
        }

        protected override IEnumerable<IModel> OnFinishUp()
        {
            // Active mods are refused in ranked and campaign modes and in any game carrying
            // RankedInfo. These cases return to the preparation scene with an ActionLock as the
            // only returned model.
            bool shouldDiscardForModding =
                Configuration.GameMode == "ranked" ||
                Configuration.GameMode == "campaign";

            bool isClanCupGame = Configuration.RankedInfo != null;

            if (World.Only<ModList>().AreAnyModsActive && (shouldDiscardForModding || isClanCupGame))
            {
                LoadingScene.Load("PreparationScene");
                return [World.Add(new ActionLock(false))];
            }
            // A save whose empire custom data marks it "final-save" cannot be resumed unless the
            // scene is in preview mode.
            if (World.Only<Empire>().CustomData.GetAsOr("final-save", false) && !Configuration.PreviewMode)
            {
                LoadingScene.Load("PreparationScene");
                return [World.Add(new ActionLock(false))];
            }
            
            var views = Services.Get<ViewSystem>();
            
            HVStardust.Spawn(views, new());
            views.SpawnHeadless<HVAltPreview>();
            views.SpawnHeadless<HVImportantMessages>();
            views.SpawnHeadless<HVUndoWatcher>();

            World.Only<UIMTradeAnimations>().AttachListeners();

            foreach (var console in Services.Get<ViewSystem>().HeadlessViews<HVScriptConsole>())
            {
                console.BumpKeyHandler();
            }
            
            Instrumentation.Apply(World, Services);
            UserSettings.LoadOrCreate(World);

            AddUIConditions();
            
            DoConfigurationSanityChecks();

            // A new world fires ScenarioSetup, while a restored one fires GameLoaded, never both.
            if (!RestoringFromSavedData)
            {
                World.Only<Triggering>().Activate(Trigger.ScenarioSetup);
            }
            else
            {
                World.Only<Triggering>().Activate(Trigger.GameLoaded);
            }
            
            Services.Get<AudioService>().CleanUp();
            World.Only<IngameMusic>().StartPlaying();

            World.Only<SavingLoading>().StoreLastPlayedSave();
            // The autosave counter is primed after the triggers and the last-played record, at the
            // end of setup.
            World.Only<AutoSaver>().PrimeChangeCounter();

            Services.Get<ViewSystem>().SpawnHeadless<HVBatchExecutor>();

            World.Only<Empire>().View<VResourcesHUD>()?.SetupLanguageAndSettingsDependent();
            
            // The returned awaiter is built on the nebula background's GeneratedOnce flag.
            var whenNebulasAreDone = World.Add(new ConditionAwaiter(() => !World.Only<NebulaBackground>().GeneratedOnce));
            return [whenNebulasAreDone];
        }

        private void DoConfigurationSanityChecks()
        {
        }

        private void AddUIConditions()
        {
            World.Only<GlobalConditions>().GetOrCreate("ResourceAdditionalInfo()");
        }

        protected override UISystem SetupUI()
        {
            var ui = new UISystem();
            ui.AddElement(new UIJoyMouseEventBridge());
            ui.AddElement(new UIReleaseKeysOnFocusLost());
            ui.AddElement(new RespectInteractionLayers());
            ui.AddElement(new Dragging());
            ui.AddElement(new Hovering());
            ui.AddElement(new ClickingToDebug());
            ui.AddElement(new UIDisplayTooltips());
            ui.AddElement(new UINodeClicking());
            ui.AddElement(new UISpecialOps());
            ui.AddElement(new UIMouseCursors());
            ui.AddElement(new DraggedObjectHandlerSource());
            ui.AddElement(new RaycastHandlerSource(UIContext.InGame));
            ui.AddElement(new GlobalKeyHandlers());
            // Gamepad support is configured on the same UISystem once all elements above have been
            // added.
            GamepadInputs.ConfigureGamepadSupport(ui);
            return ui;
        }

        protected override void OnEndFrame()
        {
            // Autosaving happens per frame only in FullAuto mode. The generation queue advances
            // every frame regardless.
            if (Configuration.AutosaveMode == AutosaveMode.FullAuto)
            {
                World.Only<AutoSaver>().SaveIfGameStateChanged();
            }
            World.Only<GenerationQueue>().MakeProgress();
        }

        protected override Persister CreatePersister()
        {
            var persister = PersistenceHelpers.GetPersister();
            return persister;
        }
    }
}
