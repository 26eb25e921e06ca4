/*
 * Acts as the root model of a running game: it creates its per-game elements, exposes them and
 * world-wide singletons and services as shortcuts, and registers itself with scripting under two
 * global names. Node changes flow into React, which runs ForwardUpdate and, once the command queue
 * has drained, raises StateChanged and the action and world-state triggers. Reverts take the
 * shorter BackUpdate path through ReactToReversion. While a save is being restored React does
 * nothing, and FinishLoading clears that flag and replays React over every node.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.Main.Achievements;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Dialogs;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Conds.Views;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Reachables;
using Slipways.Main.Empires.Scores;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Empires.Views;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Events;
using Slipways.Main.Gamelogs;
using Slipways.Main.Persistence;
using Slipways.Main.RunResults.Odo;
using Slipways.Main.Scripts;
using Slipways.Main.Stats;
using Slipways.Main.Technologies;
using Slipways.Main.Things;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Tutorials;
using Slipways.Toplevel.Ranked.API;
using UnityEngine;

namespace Slipways.Main.Empires
{
    /// <summary>
    /// The main model for a game in progress. It gives access to the game settings
    /// selected by the player, to RNG and other stuff that is
    /// common across the rest of the system.
    /// </summary>
    public class Empire :
        Model,
        Toplevel.Governing.IGameGovernor
    {
        /// <summary>
        /// Properties using Element&lt;T&gt; resolve elements this model adds in OnCreate; those
        /// using World.Only&lt;T&gt; resolve single instances held by the world, and those using
        /// Services.Get resolve services.
        /// </summary>
        public Trade Trade => Element<Trade>();

        public Levels Levels => Element<Levels>();

        public Reachability Reachability => Element<Reachability>();
        
        public Time Time => Element<Time>();
        
        public TechSystem Technology => World.Only<TechSystem>();

        public Stock Stock => Element<Stock>();

        public Scoring Scoring => Element<Scoring>();

        public WinningLosing WinningLosing => Element<WinningLosing>();

        public NewStyleQuests Quests => Element<NewStyleQuests>();

        public Messaging Messages => Element<Messaging>();

        public GameEvents GameEvents => Element<GameEvents>();

        public NodeIndexer Nodes => Element<NodeIndexer>();

        public GameDialogs Dialogs => Element<GameDialogs>();

        public CollisionIndexer Collisions => Element<CollisionIndexer>();

        public Statistics Stats => Element<Statistics>();

        public Council Council => World.Only<Council>();

        public Triggering Triggers => World.Only<Triggering>();
        
        public GlobalConditions Conditions => World.Only<GlobalConditions>();
        
        public QualityRegistry Qualities => World.Only<QualityRegistry>();

        public AutoSaver Autosave => World.Only<AutoSaver>();

        public TutorialManager Tutorials => World.Only<TutorialManager>();

        public Map Map => World.Only<Map>();

        public FogOfWar FOW => World.Only<FogOfWar>();

        public GameCamera Camera => World.Only<GameCamera>();
        
        public APIService SlipwaysAPI => Services.Get<APIService>();

        public General.Noises.NoiseService Noise => Services.Get<General.Noises.NoiseService>();

        public GameLog GameLog => World.Only<GameLog>();

        public Odometer Odo => World.Only<Odometer>();

        public AchievementList Achievements => World.Only<AchievementList>();
        public Slipways.General.Modding.Mods.ModList Mods => World.Only<Slipways.General.Modding.Mods.ModList>();

        
        /// <summary>
        /// The cast requires the scene root to be a MainScene; any other scene root throws
        /// InvalidCastException when this property is read.
        /// </summary>
        public General.GameData.GameConfig GameConfig => ((MainScene)G.SceneRoot).Configuration;
        
        public Toplevel.Governing.GameContext GameContext => Toplevel.Governing.GameContext.PlayingScenario;
        
        public long GameSeed => GameConfig.Seed;

        protected override void OnCreate()
        {
            AddElement(new Reachability());
            AddElement(new Trade());
            AddElement(new Levels());
            AddElement(new Time());
            AddElement(new Stock());
            // Scoring is the only element built from the game config, so the config must be
            // readable when OnCreate runs.
            AddElement(new Scoring(GameConfig.GameMode));
            AddElement(new WinningLosing());
            AddElement(new NewStyleQuests());
            AddElement(new Messaging());
            AddElement(new GameEvents());
            AddElement(new GameDialogs());
            AddElement(new NodeIndexer());
            AddElement(new CollisionIndexer());
            AddElement(new Statistics());
        }

        protected override void OnInitialize()
        {
            // Captured once here and checked by React, so changes during a restore are ignored
            // until FinishLoading clears the flag.
            RestoringInProgress = World.IsRestoring;
            // The same model is exposed to scripts as both empire and game.
            Services.Get<ScriptingService>().RegisterPersistentGlobal("empire", this, this);
            Services.Get<ScriptingService>().RegisterPersistentGlobal("game", this, this);
        }

        /// <summary>
        /// Runs React over all nodes once so that effects apply at start; during a restore that
        /// call returns early, and FinishLoading repeats it.
        /// </summary>
        protected override void OnFullyInitialized()
        {
            // Initial app of effects
            React(World.All<INode>().ToSet());
            SpawnHUD();
        }

        private void SpawnHUD()
        {
            // Spawns the resources HUD bound to this empire and the condition bar bound to the
            // global conditions, then adds the tab HUD to the world.
            var vs = Services.Get<Meve.Worlds.Views.ViewSystem>();
            vs.SpawnView<VResourcesHUD>(this);
            vs.SpawnView<VConditionBar>(World.Only<GlobalConditions>());
            World.Add(new UIMTabHUD());
        }

        public void React(HashSet<INode> changedNodes)
        {
            // Skipped entirely while restoring; FinishLoading replays React for every node
            // afterwards.
            if (RestoringInProgress)
                return;
            
            ForwardUpdate(changedNodes);
            
            // StateChanged and the triggers fire only when no commands are queued. ActionTaken
            // receives the last explicit command's string, or the placeholder when there is no
            // such command.
            if (World.Only<CommandIssuer>().IsCommandQueueEmpty)
            {
                Trigger(Events.StateChanged, this);
                Triggers.Activate(Empires.Triggers.Trigger.ActionTaken, 
                    "command_string", World.Only<CommandIssuer>().LastExplicitCommand?.CommandString 
                                      ?? "<no command>");
                Triggers.Activate(Empires.Triggers.Trigger.WorldStateChanged);
            }
        }

        /// <summary>
        /// Unlike React, this ignores both the restore flag and the command queue, and always
        /// raises StateChanged plus ActionReverted and WorldStateChanged.
        /// </summary>
        public void ReactToReversion(HashSet<INode> changedNodes)
        {
            BackUpdate(changedNodes);
            Trigger(Events.StateChanged, this);
            Triggers.Activate(Empires.Triggers.Trigger.ActionReverted);
            Triggers.Activate(Empires.Triggers.Trigger.WorldStateChanged);
        }

        /// <summary>
        /// Routes are refreshed and eligible industries get upgrade commands before each node
        /// refreshes its own state. Stock influences are recomputed after that, and messages are
        /// checked for expiry last.
        /// </summary>
        public void ForwardUpdate(HashSet<INode> changedNodes)
        {
            Trade.RefreshRoutes(changedNodes);
            Levels.UpgradeEligibleNodes(changedNodes);
            RefreshNodeState(changedNodes);

            Stock.UpdateInfluences(changedNodes);
            Messages.CheckMessagesForExpiry();
        }

        /// <summary>
        /// On the reversion path, routes are cleaned rather than refreshed, and upgrades and
        /// message expiry do not run.
        /// </summary>
        public void BackUpdate(HashSet<INode> changedNodes)
        {
            Trade.CleanAfterReversion(changedNodes);
            RefreshNodeState(changedNodes);
            Stock.UpdateInfluences(changedNodes);
        }

        /// <summary>
        /// Calls RefreshState on each node in enumeration order; any enumerable works, including
        /// the sets passed by both update paths.
        /// </summary>
        public void RefreshNodeState(IEnumerable<INode> changedNodes)
        {
            foreach (var node in changedNodes)
                node.RefreshState();
        }
        
        /// <summary> Create a random number generator. </summary>
        public IRNG RNG(params object[] tags) => Randomness.SeededRNG(tags.Append(GameSeed).ToArray());
        
        public static class Events
        {
            /// <summary>
            /// Raised by React and ReactToReversion, with this empire as the payload.
            /// </summary>
            public static readonly Event<Empire> StateChanged = new Event<Empire>(nameof(StateChanged));
        }

        public bool RestoringInProgress { get; private set; }

        public void FinishLoading()
        {
            // Must be cleared before React runs, because React returns early while the flag is
            // set.
            RestoringInProgress = false;
            // After restoring, re-trigger effects once to make sure everything is wired up correctly after restoring.
            React(World.All<INode>().ToSet());
        }
    }
}
