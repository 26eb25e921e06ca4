/*
 * Builds and manages the game's data setup. Package ids, variant strings and rule classes are
 * collected through chained calls before Setup. Setup then creates or restores a Python scripting
 * engine, registers globals, and loads each package's bundles, scripts and data into a fixed list
 * of data-driven types. After setup, packages can be loaded or unloaded at runtime in stack order,
 * and each change rebuilds the merged data source and asks every IReloadableData in the World to
 * reload. Named snapshots in a static dictionary let a later Setup reuse a prepared engine and
 * scope, skipping the prelude, rule feeding and package scripts. LoadLanguage swaps localization
 * sources and feeds translations and locale rules.
 */
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Utilities;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Empires;
using Slipways.Main.Things;
using Slipways.Main.Technologies;
using Slipways.Main.Things.Connections;
using Slipways.Main.Scripts;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.General.Features;
using Slipways.General.GameData.Files;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Holes;
using Slipways.Main.Things.Regions;
using Slipways.Main.States;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.GameActions;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Commands;
using Slipways.Main.Dialogs;
using Slipways.Campaigns.Selections;
using Slipways.Main.Tutorials;
using Slipways.Main.Things.GameCameras;
using Slipways.General.Animations;
using System.Collections.Generic;
using Slipways.General.Modding.Mods;
using System.Runtime.CompilerServices;
using Slipways.General.Modding;
using Dorsadex;
using Slipways.Main.Empires.Messages;
using Slipways.Main.Things.Indicators;
using Slipways.Main.Indexing;
using System;
using System.Linq;
using Microsoft.Scripting.Hosting;
using Dorsadex.DataDrivens;
using Slipways.Toplevel.Governing;
using Slipways.Main.Zooms.Planets;
using Slipways.Main.Zooms.Information;
using Slipways.Main.Things.Nodes.Progresses;
using Slipways.Main.RunResults;
using Slipways.Main.Things.Rips.N;
using Slipways.Main.Things.Nodes.Views.Chromes;
using Slipways.Main.Stats;
using Dorsadex.Stacking;
using Dorsadex.Excel;
using Slipways.General.Audio;
using Slipways.General.Maths;
using Slipways.General.Platforms;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.Strings;
using Slipways.General.UI.Paged;
using Slipways.General.UI.Tooltips;
using Slipways.General.UI;
using Slipways.Main.Costs;
using Slipways.Main.Persistence;
using Slipways.Main.Empires.Mutators;
using Slipways.Main.Events;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Conds.Effects;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Things.Structures.Placing;
using Slipways.Main.Things.Structures.Placing.Decorations;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;
using Time = UnityEngine.Time;

namespace Slipways.General.GameData;

/// <summary>
/// State moves Uninitialized, then Initializing inside Setup, then Initialized; configuration calls
/// demand the first state and queries or runtime loading the last, and nothing here moves it back.
/// </summary>
public class GameSetupService : Service
{
    public SetupState State { get; private set; }
    /// <summary>
    /// Entries set through SetRuntimeVariant take the form "type:value"; other entries are whatever
    /// strings callers passed to EnableVariants.
    /// </summary>
    public IReadOnlyList<string> EnabledVariants => _enabledVariants;
    /// <summary>
    /// Holds an empty stacked source from the start of Setup, then is rebuilt over the data sources
    /// of every package in the tracked list after each package is added or removed.
    /// </summary>
    public IDataSource MergedData { get; private set; }
    /// <summary>
    /// Only ids loaded through LoadPackageNow without the untracked flag appear here;
    /// UnloadPackageNow removes them again.
    /// </summary>
    public IReadOnlyList<string> RuntimeLoadedPackages => _runtimeLoadedPackages;

    public static class Events
    {
        /// <summary>
        /// Triggered at the very end of LoadLanguage, after translations and locale rules have been
        /// fed, with this service as both sender and payload.
        /// </summary>
        public static readonly Event<object> LanguageLoaded = new Event<object>("LanguageLoaded");
        public static readonly Event<GameSetupService> ScriptVersionChangeCompleted = new Event<GameSetupService>("ScriptVersionChangeCompleted");
    }
        
    public enum SetupState
    {
        Uninitialized,
        Initializing,
        Initialized,
    }
    
    private List<string> _enabledVariants = new();
    /// <summary>
    /// Package ids in load order; HandleMods inserts the active mod ids right after "core", so
    /// order here decides the order packages are created and read.
    /// </summary>
    private List<string> _enabledPackageIds = new();
    /// <summary>
    /// Fed to the scripting engine only when Setup builds a fresh engine; a restored snapshot skips
    /// them.
    /// </summary>
    private List<Type> _rulesClasses = new();
    /// <summary>
    /// Tracked packages in load order; UnloadPackageNow treats this as a stack and only pops the
    /// last entry.
    /// </summary>
    private List<GamePackage> _packages = new();
    private List<string> _runtimeLoadedPackages = new();
    
    /// <summary>
    /// May be replaced by a mod-aware wrapper in HandleMods, so every package and engine created
    /// afterwards reads files through the wrapped resolver.
    /// </summary>
    private IFileResolver _resolver;
    
    /// <summary>
    /// Assigned in Setup, either fresh or restored from a snapshot, and then registered into
    /// Services, replacing any earlier scripting service.
    /// </summary>
    private ScriptingService _scripting;
    
    private bool _supportMods;
    
    /// <summary>
    /// Static, so snapshots outlive any single service instance and are shared by all of them until
    /// InvalidateSnapshots clears the dictionary.
    /// </summary>
    private static Dictionary<string, GameSetupSnapshot> s_snapshots = new();
    
    /// <summary>
    /// Incremented on each GenerateUniqueID call and mixed into its value.
    /// </summary>
    private static int s_idSeq = 0;
    
    /// <summary>
    /// Each type here must expose public static ReadFrom(packageId, source, services), ClearData()
    /// and UnloadData(packageId), found by reflection; a missing method throws at setup time. The
    /// array order is the order data is cleared, read per package and unloaded.
    /// </summary>
    private static readonly Type[] ReadableDataTypes = new[]
    {
        typeof(Resource),
        typeof(PlanetKind),
        typeof(PlanetName),
        typeof(IndustryKind),
        typeof(ScriptedActionSpec),
        typeof(StructureKind),
        typeof(ProjectKind),
        typeof(Race),
        typeof(TechKind),
        typeof(PerkKind),
        typeof(QuestKind),
    };
    
    public GameSetupService(IFileResolver resolver)
        => _resolver = resolver;

    public override void OnInitialize()
    {
    }
        
    /// <summary>
    /// Has no state check, but Setup reads the flag only once, so calling it after Setup changes
    /// nothing.
    /// </summary>
    public GameSetupService EnableModding()
    {
        _supportMods = true;
        return this;
    }
        
    public GameSetupService EnableVariants(params string[] variants)
    {
        // Variants must be complete before packages exist, because each GamePackage is constructed
        // with the enabled variant list.
        EnsureState(nameof(EnableVariants), SetupState.Uninitialized);
        if (_packages.Count > 0)
            throw new InvalidOperationException("Cannot enable more variants after a package was added.");

        _enabledVariants.AddRange(variants);
        return this;
    }

    public GameSetupService EnablePackages(params string[] packageIds)
        => EnablePackages(packageIds.AsEnumerable());
        
    /// <summary>
    /// Duplicate ids are harmless: SetupConfiguredData skips an id whose package is already in the
    /// list.
    /// </summary>
    public GameSetupService EnablePackages(IEnumerable<string> packageIds)
    {
        EnsureState(nameof(EnablePackages), SetupState.Uninitialized);
        _enabledPackageIds.AddRange(packageIds);
        return this;
    }

    public GameSetupService FeedRules(params Type[] builtinRuleClasses)
    {
        EnsureState(nameof(FeedRules), SetupState.Uninitialized);
        _rulesClasses.AddRange(builtinRuleClasses);
        return this;
    }

    public bool IsVariantEnabled(string variant)
        => _enabledVariants.Contains(variant);
        
    /// <summary>
    /// Replaces any variant sharing the "type:" prefix. Example: with "mode:a" enabled,
    /// SetRuntimeVariant("mode", "b") removes "mode:a" and adds "mode:b". "mode2:a" stays, since
    /// the prefix includes the colon. There is no state check, so this works before or after Setup.
    /// </summary>
    public void SetRuntimeVariant(string type, string value)
    {
        var prefix = type + ":";
        _enabledVariants.RemoveAll(v => v.StartsWith(prefix));
        _enabledVariants.Add(type + ":" + value);
    }

    public void Setup(string usingSnapshot = null)
    {
        EnsureState(nameof(Setup), SetupState.Uninitialized);
        State = SetupState.Initializing;
        
        // Mod ids must be spliced into the configured ids before SetupConfiguredData creates
        // packages from them.
        if (_supportMods)
            HandleMods();

        GameSetupSnapshot snapshot = null;
        // A snapshot is used only when a name is given and already stored; a name with no stored
        // snapshot builds from scratch and stores the result under that name at the end.
        if (usingSnapshot != null && s_snapshots.GetOrDefault(usingSnapshot) is {} existingSnapshot)
        {
            Debug.Log("Restoring scripting engine from snapshot.");
            _scripting = existingSnapshot.RestoreScripting(_resolver);
            snapshot = existingSnapshot;
        }
        else
        {
            Debug.Log("Creating a new scripting engine from scratch.");
            _scripting = new ScriptingService(_resolver);
            SetupScripting();
        }
        // This runs on both paths, so the globals always reach the current World rather than
        // the one that was live when the snapshot was taken.
        _scripting.RegisterGlobal("world", Services.Get<World>());
        _scripting.RegisterGlobal("find_with_class", new Func<string, IModel>(FindWithClass));
        
        // Registered before any package is created or run, so package scripts and later Services
        // lookups reach this engine.
        Services.Replace(_scripting);

        // Resetting MergedData and clearing every data-driven type first keeps entries from an
        // earlier setup out of the new data.
        MergedData = new StackedDataSource(Enumerable.Empty<IDataSource>());
        foreach (var readableDataType in ReadableDataTypes)
            ClearData(readableDataType);
        
        // Rules are fed only into a fresh engine; on the snapshot path the stored engine and scope
        // are reused instead.
        SetupConfiguredData(feedRules: snapshot == null);
        Debug.Log("Packages:\n" + _packages.Select(p => p.PackageID).JoinToString("\n"));
        // On the snapshot path package scripts are not rerun, but bundles and data are still
        // loaded for every package.
        foreach (var package in _packages)
            AddPackageData(package, loadCode: snapshot == null);
        
        State = SetupState.Initialized;
        // StoreSnapshot keeps an existing entry, so restoring from a snapshot leaves the stored
        // one unchanged.
        if (usingSnapshot != null)
            StoreSnapshot(usingSnapshot);
    }

    private void HandleMods()
    {
        _resolver = ModList.WrapResolverWithModSources(_resolver);
        var modIds = ModList.LoadOrCreate(Services.Get<World>(), _resolver).ActiveIdsInOrder;
        
        // IndexOf returns -1 when "core" is absent, making insertAt 0 and placing mods first.
        // Example: ids ["core","extra"] with mods ["m1"] become ["core","m1","extra"].
        var insertAt = _enabledPackageIds.IndexOf("core") + 1;
        _enabledPackageIds.InsertRange(insertAt, modIds);
    }

    /// <summary>
    /// Creates packages in configured-id order using the current engine and resolver, so it must
    /// run after _scripting is set.
    /// </summary>
    private void SetupConfiguredData(bool feedRules = true){
        foreach (var id in _enabledPackageIds)
        {
            if (!_packages.Any(p => p.PackageID == id))
            {
                var package = new GamePackage(_scripting, _resolver, id, _enabledVariants);
                _packages.Add(package);
            }
        }
        if (feedRules)
        {
            foreach (var builtinClass in _rulesClasses)
                _scripting.FeedRules(builtinClass);
        }
    }

    /// <summary>
    /// Static and global: every service instance loses its stored snapshots and its next Setup
    /// builds a new engine.
    /// </summary>
    public static void InvalidateSnapshots()
    {
        s_snapshots.Clear();
        Debug.Log("Game setup snapshots invalidated.");
    }

    /// <summary>
    /// Setup calls this without replaceExisting, so the first snapshot stored under a name is kept.
    /// </summary>
    private void StoreSnapshot(string snapshotName, bool replaceExisting = false)
    {
        if (s_snapshots.ContainsKey(snapshotName) && !replaceExisting)
            return;
        
        s_snapshots[snapshotName] = new GameSetupSnapshot(_scripting);
        Debug.Log($"Stored game setup snapshot '{snapshotName}'.");
    }

    /// <summary>
    /// Order per package: bundles, then scripts when loadCode is set, then each data type reads
    /// from a stack of the package's data sources. A script failure in a mod is reported and
    /// loading continues to the data step; other failures propagate.
    /// </summary>
    private void AddPackageData(GamePackage package, bool loadCode = true)
    {
        try
        {
            LoadPackageBundles(package);
            
            if (loadCode)
            {
                try
                {
                    foreach (var script in package.Scripts)
                        _scripting.RunScript(script);
                }
                catch (Exception e) { DisableModOrRethrow(package, e); }
            }

            var source = new StackedDataSource(package.DataSources);
            foreach (var readableDataType in ReadableDataTypes) 
                ReadData(readableDataType, source, package);
        }
        catch (Exception e) { DisableModOrRethrow(package, e); }

        // Runs even after a reported mod error. MergedData is rebuilt from the tracked list only,
        // so a package loaded untracked adds to the data-driven types but not to MergedData.
        DataDrivenSerialization.ClearCache();
        MergedData = new StackedDataSource(_packages.SelectMany(pkg => pkg.DataSources));

        Services.Get<World>().All<IReloadableData>().ForEach(d => d.ReloadData());
    }

    /// <summary>
    /// Only ids starting with "mods/" are handed to the World's ModList; any other package's
    /// exception is rethrown to the caller.
    /// </summary>
    private void DisableModOrRethrow(GamePackage pkg, Exception e)
    {
        if (pkg.PackageID.StartsWith("mods/"))
            Services.Get<World>().Only<ModList>().ReportLoadingErrorAndReload(pkg.PackageID, e);
        else
            throw e;
    }

    /// <summary>
    /// Called after the package is popped from the tracked list, so the MergedData rebuild already
    /// excludes it before each type drops entries owned by that package id.
    /// </summary>
    private void RemovePackageData(GamePackage package)
    {
        UnloadPackageBundles(package);

        MergedData = new StackedDataSource(_packages.SelectMany(pkg => pkg.DataSources));
        foreach (var readableDataType in ReadableDataTypes) 
            UnloadData(readableDataType, package);

        DataDrivenSerialization.ClearCache();
        
        Services.Get<World>().All<IReloadableData>().ForEach(d => d.ReloadData());
    }

    /// <summary>
    /// FlattenHierarchy lets a public static ReadFrom inherited from a base class be found; the
    /// call passes the owning package id, the stacked source and this service's Services.
    /// </summary>
    private void ReadData(Type dataDrivenType, IDataSource source, GamePackage owningPackage) 
    {
        var readMethod = dataDrivenType.GetMethod("ReadFrom",
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
                
        if (readMethod == null)
            throw new InvalidOperationException($"Cannot read data into type: {dataDrivenType.Name} - no ReadFrom() method.");

        readMethod.Invoke(null, new object[] { owningPackage.PackageID, source, Services });
    }
        
    /// <summary>
    /// Invoked with no arguments; Setup calls it for every data type before any package reads data.
    /// </summary>
    private void ClearData(Type dataDrivenType)
    {
        var readMethod = dataDrivenType.GetMethod("ClearData",
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
                
        if (readMethod == null)
            throw new InvalidOperationException($"Cannot clear type: {dataDrivenType.Name} - no ClearData() method.");
                
        readMethod.Invoke(null, Array.Empty<object>());
    }

    /// <summary>
    /// Removes only the entries tagged with the given package id, leaving data from other packages
    /// in place.
    /// </summary>
    private void UnloadData(Type dataDrivenType, GamePackage owningPackage)
    {
        var packageName = owningPackage.PackageID;
        var method = dataDrivenType.GetMethod("UnloadData",
            System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);
                
        if (method == null)
            throw new InvalidOperationException($"Cannot unload from type: {dataDrivenType.Name} - no UnloadData() method.");
        
        method.Invoke(null, new object[] { packageName });
    }

    /// <summary>
    /// Loads the assemblies containing these types so the prelude's imports resolve, then runs the
    /// prelude. Its helper functions look up the "world" global when they are called, not when they
    /// are defined, so registering "world" later in Setup is enough.
    /// </summary>
    private void SetupScripting()
    {
        _scripting.LoadAssembly(typeof(UnityEngine.Vector3));
        _scripting.LoadAssembly(typeof(IModel));
        _scripting.LoadAssembly(typeof(Planet));
        _scripting.LoadAssembly(typeof(Enumerable));

        _scripting.RunCommand($"""
        
        from UnityEngine import Vector2, Vector3, Color, Debug, Mathf, Quaternion, Rect
        from System.Collections.Generic import List
        from System import DateTime, DateTimeKind
        from Meve.Worlds.Models import IModel, Model
        from Meve.Randomizing import Randomness
        from Meve.Utilities import RichText
        from Slipways.General.Platforms import PlatformDependent
        from Slipways.General.Localizations import Localization, LocalizedString
        from Slipways.General.Permissions import Permission, Reason
        from Slipways.General.Data import IntRange
        from Slipways.General.UI import UIColors
        from Slipways.General.UI.Paged import BreadcrumbResult, PageBarButton
        from Slipways.Main.Costs import *
        from Slipways.Main.Things.Planets import Planet, PlanetKind, PlanetName
        from Slipways.Main.Things.Connections import IConnection, PlannedConnection
        from Slipways.Main.Things.Connections.Kinds import Slipway, Shiplane, InvisibleLink
        from Slipways.Main.Things.Nodes import NodeConnectivity, Node, INode
        from Slipways.Main.Things.Nodes.Products import Resource
        from Slipways.Main.Things.Nodes.Needs import NeedSpec, NeedTriggerResult
        from Slipways.Main.Things.Nodes.Qualities import QualitySentiment
        from Slipways.Main.Things.Industries import IndustryKind
        from Slipways.Main.Things.Structures import Structure, StructureKind
        from Slipways.Main.Things.Probes import ProbePulse
        from Slipways.Main.Things.Routes import PossibleRoute, TradeRoute, RouteOffer
        from Slipways.Main.Things.GameCameras import GameCamera 
        from Slipways.Main.Things.Indicators import *
        from Slipways.Main.Technologies import TechKind, TechStatus, UnlockSource, Inventability, InventabilityConditions, KnownTech
        from Slipways.Main.Empires.Races.Perks import PerkKind
        from Slipways.Main.Zooms.Planets import PlanetZoom
        from Slipways.Main.Empires.Races import Race
        from Slipways.Main.Empires.Quests import QuestKind
        from Slipways.Main.Empires.Dates import GameDate
        from Slipways.Main.Empires.Messages import Messaging, MessageContent, MessageAction
        from Slipways.Main.Empires.Conds import CondInfo
        from Slipways.Main.Empires.WinLose import ScenarioResult
        from Slipways.Main.Empires.Flows import ResourceFlow, FlowCategory
        from Slipways.Main.Things.Obstructions import *
        from Slipways.Main.GameActions import NodeAction, NodeInfluence, InfluenceType, InfluenceSentiment
        from Slipways.Main.States import GameStateOverrides, GameStateLimiter
        from Slipways.Main.Commands import CommandReaction, DelayedAction
        from Slipways.Main.Dialogs import SpokenLine
        from Slipways.General.Features import FeatureFlags
        from Slipways.Main.Commands.Explicit import *
        from Slipways.Main.Commands.Implicit import *
        from Slipways.Main.Things.Structures.Placing import *
        from Slipways.Main.Things.Structures.Placing.Decorations import *
        from Slipways.Main.Things.Nodes.Effects import *
        from Slipways.Main.Empires.Conds.Effects import *
        from Slipways.Main.Things.Nodes.Projects import ProjectKind
        from Slipways.Main.Things.ModalOps.Specific import *
        from Slipways.Campaigns.Selections import *
        from Slipways.Main.Empires.Triggers import Trigger
        from Slipways.Main.Events import ScriptedEvent, ScriptedEventOp
        from Slipways.Main.Zooms.Information import InfoBlock
        from Slipways.Main.Empires.Scores import Score, ScoreKind, ScoreRanks 
        from Slipways.Main.Empires.Scores.Views import BMissionCard
        from Slipways.Main.Things.Potentials import Potential, PotentialSize
        from Slipways.Main.Things.Maps import MapSignal 
        from Slipways.Main.Things.Maps.Generation import ZoneSpec
        from Slipways.General.Strings import IdentifierStyles
        from Slipways.Main.Things.Nodes.Markers import AreaMarker, TutorialLineMarker
        from Slipways.Main.Tutorials import UIMUIHighlight
        from Slipways.Main.Persistence import AutosaveMode
        from Slipways.General.Maths import Intersecting, CatmullRom
        from Slipways.Main.Things.Nodes.Progresses import NumericProgress
        from Slipways.Toplevel.Governing import GameContext
        from Slipways.Main.Things.Nodes.Views.Chromes import NodeChrome, ChromeDisplay
        from Slipways.Main.Stats import StatSource, StatSources, CampaignStatSources
        from Slipways.Main.Empires.Messages import Message
        from Slipways.Toplevel.Ranked import GameResult
        from Slipways.Main.RunResults.Odo import OdoStat, OdoKey
        from Slipways.General.UI.Tooltips import TooltipResolving, LazyTooltip, Tooltip
        from Slipways.Main.Things.Rips.N import RipManager, RipSide
        from Slipways.Main.Things.Holes import GrowingHole
        from Slipways.Main.Things.Regions import TextureBasedRegions
        from Slipways.Main.Things.Fogs import FogOfWar, CircularFogRemover
        from Slipways.Main.Indexing import CollidingCircle, CollidingSegment, CollidingPolygon, SpatialIndex, SpatialAABBIndex
        from Slipways.General.Animations import AnimationEvents
        from Slipways.Main.Empires.Mutators import MutatorActivation
        from Slipways.Main.States import GameState
        from Slipways.General.Audio import SoundCue

        import math

        def everything():
          return world.All()

        def only(of_type):
          return world.Only[of_type]()

        def every(of_type):
          return world.All[of_type]()

        def count_every(of_type):
          return world.Count[of_type]()

        def count(iterator):
          return sum(1 for _ in iterator)

        def obj(id):
          return world.ByID[IModel](id)

        def nodes_of_type(node_type):
          root_type = Node
          if node_type.StartsWith('structure.'): root_type = Structure
          if node_type.StartsWith('planet.'): root_type = Planet
          return (n for n in every(root_type) if n.NodeType == node_type)

        def find(id_prefix):
          lst = [e for e in everything() if e.ID.startswith(id_prefix)]
          return lst[0] if len(lst) > 0 else None

        def find_all(id_prefix):
          lst = [e for e in everything() if e.ID.startswith(id_prefix)]
          return lst

        def find_cond(expr):
          lst = [c for c in game.Conditions.AllActive if expr in c.Expression]
          return lst[0].PythonObject if len(lst) > 0 else None

        def LS(id, string = None, *args):
          return LocalizedString(id, string, *args)

        def LStr(id, *args):
          return LocalizedString(id, None, *args)

        def LPlainStr(id, *args):
          return Localization.L(id, None, *args)

        def L(*args):
          return Localization.L(*args)

        def log(str):
          Debug.Log(str)

        def lerp(a, b, t):
          return Mathf.Lerp(a, b, t)

        def coerce_list(python_list, element_type):
          return List[element_type](python_list)

        def instantiate(cls, positional_args, kw_args):
          return cls(*positional_args, **kw_args)

        def restart():
          game.Mods.ReloadEnvironment()

        """);
        _scripting.DisableImport();

        var world = Services.Get<World>();
        _scripting.RegisterGlobal("log", new Action<object>(Debug.Log));
        _scripting.RegisterGlobal("log_warn", new Action<object>(Debug.LogWarning));
        // Converts a Python number, which arrives as a double, to the float that Unity APIs
        // expect.
        _scripting.RegisterGlobal("f", new Func<double, float>(ForceFloat));
        // Quaternion.Euler takes degrees, so rotating (1,0) by 90 yields about (0,1).
        _scripting.RegisterGlobal("rotate_vector", new Func<Vector2, float, Vector2>(RotateVector));
        _scripting.RegisterGlobal("unique_id", new Func<string>(GenerateUniqueID));
        _scripting.RegisterGlobal("styled", new Func<string, string, string>(TextStyle.Styled));
    }

    /// <summary>
    /// Concatenates each package's list in load order. Example: core ["a"] and a mod ["b"] give
    /// ["a","b"].
    /// </summary>
    public List<T> GetMergedList<T>(string variableName)
    {
        EnsureState(nameof(GetMergedList), SetupState.Initialized);
        return _packages.Aggregate(new List<T>(), 
            (list, pkg) =>
            {
                list.AddRange(pkg.GetListVariable<T>(variableName));
                return list;
            });
    }
    
    /// <summary>
    /// Later packages override earlier ones; a package without the variable keeps the previous
    /// value. Example: core sets 3 and a later package sets 5, giving 5; if no package sets it,
    /// defaultValue is returned.
    /// </summary>
    public T GetMergedValueOr<T>(string variableName, T defaultValue = default)
    {
        EnsureState(nameof(GetMergedValueOr), SetupState.Initialized);
        return _packages.Aggregate(defaultValue,
            (oldValue, pkg) => pkg.GetVariable<T>(variableName) is var (value, got) && got ? value : oldValue);
    }

    /// <summary>
    /// Has no state check; reads "starting_conditions" across packages filtered by the enabled
    /// variants with default flags.
    /// </summary>
    public List<string> GetStartingConditions()
    {
        return PackageFiltering
            .ReadMergedList(_packages, _enabledVariants,
                "starting_conditions", PackageFiltering.Flags.Defaults)
            .ToList();
    }

    /// <summary>
    /// Lazy: packages and variants are read when the sequence is enumerated, not when this is
    /// called.
    /// </summary>
    public IEnumerable<MutatorSpec> GetPackageMutators()
    {
        foreach (var package in _packages)
            foreach (var mut in package.GetMutators(_enabledVariants))
                yield return mut;
    }

    /// <summary>
    /// Only tracked packages are found as already loaded, so each untracked load builds and loads a
    /// new instance. Hooks are set before data loads and FinishLoading runs afterwards. An
    /// untracked package is left out of the tracked list and MergedData and cannot be popped by
    /// UnloadPackageNow.
    /// </summary>
    public GamePackage LoadPackageNow(string packageID, PackageHooks hooks = null, bool untracked = false)
    {
        
        EnsureState(nameof(LoadPackageNow), SetupState.Initialized);

        var alreadyLoaded = _packages.FirstOrDefault(pkg => pkg.PackageID == packageID);
        if (alreadyLoaded != null)
            return alreadyLoaded;

        var package = new GamePackage(_scripting, _resolver, packageID, _enabledVariants);
        package.Hooks = hooks;

        if (!untracked)
        {
            _packages.Add(package);
            _runtimeLoadedPackages.Add(packageID);
        }

        AddPackageData(package);
        package.Hooks?.FinishLoading(package);
        return package;
    }

    public bool IsLoaded(string packageID)
        => _packages.Any(pkg => pkg.PackageID == packageID);

    public void LoadLanguage(string packageID)
    {
        Localization.ClearTranslations();
        
        // ToArray copies the matches first because UnloadPackageNow removes from the list being
        // filtered.
        foreach (var pkg in _packages.Where(pkg => pkg.Name.StartsWith("localization/")).ToArray())
            UnloadPackageNow(pkg.Name);

        var allSources = new List<IDataSource>();
        
        // For any other language, English sources are added ahead of the target language's
        // sources; English itself loads only once.
        if (packageID != "localization/english")
        {
            var englishPkg = LoadPackageNow("localization/english", untracked: true);
            // Only in editor test runs are English sources wrapped in FallbackTranslationsSource.
            if (FeatureFlags.Testing && FeatureFlags.InEditor)
                allSources.AddRange(englishPkg.DataSources.Select(src => new FallbackTranslationsSource(src)));
            else
                allSources.AddRange(englishPkg.DataSources);
        }
            
        var translationPkg = LoadPackageNow(packageID, untracked: true);
        allSources.AddRange(translationPkg.DataSources);
            
        // Example: "localization/xx" gives locale "xx", so only "contents" entries under the exact
        // filter "lang:xx" are kept, and then only those ending in ".xls".
        var locale = packageID.Replace("localization/", "");
        var localeFilesToLoad = PackageFiltering
            .ReadMergedList(
                _packages,
                new []{ $"lang:{locale}" },
                "contents",
                PackageFiltering.Flags.MustExactlyMatchFilters | PackageFiltering.Flags.ResolveAsPackagePaths)
            .ToList()
            .Where(f => f.EndsWith(".xls"));
            
        foreach (var file in localeFilesToLoad)
            allSources.Add(new ExcelDataSource(file, _resolver.OpenForReading(file)));

        Localization.FeedTranslations(new StackedDataSource(allSources));
        
        // "locale_rules" is a script expression taken from the translation package; without it,
        // the expression "EnglishLocaleRules()" is used.
        var localeRules = translationPkg.GetVariable<string>("locale_rules") is var(cpy, got) && got
            ? cpy
            : "EnglishLocaleRules()";
        Localization.FeedLocaleRules(_scripting, localeRules);
        
        Services.Get<EventSystem>().Trigger(this, Events.LanguageLoaded, this);
    }

    public void UnloadPackageNow(string packageID)
    {
        
        EnsureState(nameof(UnloadPackageNow), SetupState.Initialized);
        
        // Packages unload as a stack: only the most recently loaded tracked package can go. With
        // an empty list LastOrDefault yields null, which never matches, so the call throws.
        if (_packages.LastOrDefault()?.PackageID != packageID)
        {
            var packageList = _packages.Select(pkg => pkg.PackageID).JoinToString("\n");
            throw new InvalidOperationException(
                $"To be safely unloaded, '{packageID}' must be that last package that was loaded - it is not. Currently loaded:\n{packageList}");
        }

        var package = _packages.PopLast();
        // BeforeUnloading runs while the package's bundles and data are still loaded, before
        // RemovePackageData removes them.
        _runtimeLoadedPackages.Remove(packageID);
        package.Hooks?.BeforeUnloading(package);
        
        RemovePackageData(package);
    }
        
    private void LoadPackageBundles(GamePackage package)
    {
        var assetService = Services.Get<AssetService>();
        package.Bundles.ForEach(assetService.LoadBundle);
    }

    private void UnloadPackageBundles(GamePackage package)
    {
        var assetService = Services.Get<AssetService>();
        package.Bundles.ForEach(assetService.UnloadBundle);
    }

    /// <summary>
    /// Draws a cross 0.6 units wide and tall at pos for 0.05 seconds, ignoring depth so it shows
    /// through geometry.
    /// </summary>
    static private void MarkDebugPoint(Vector3 pos, Color color)
    {
        Debug.DrawLine(pos - Vector3.up * 0.3f, pos + Vector3.up * 0.3f, color, 0.05f, false);
        Debug.DrawLine(pos - Vector3.right * 0.3f, pos + Vector3.right * 0.3f, color, 0.05f, false);
    }
        
    private static Vector2 RotateVector(Vector2 vec, float angle)
        => Quaternion.Euler(0, 0, angle) * vec;

    private static float ForceFloat(double pythonNumber)
        => (float) pythonNumber;

    private static string GenerateUniqueID()
    {
        // XORs the current tick count, the hash of Time.time and the post-incremented counter; the
        // counter term differs between calls made within the same tick and frame.
        var rand = DateTime.Now.Ticks ^ Time.time.GetHashCode() ^ (s_idSeq++);
        // X16 formats the 64-bit value as 16 uppercase hex digits, zero-padded.
        return $"{rand:X16}";
    }

    /// <summary>
    /// Resolves the name through TypeNameCache, throws TypeAccessException when no type is found,
    /// and otherwise asks the World for a model of that type.
    /// </summary>
    private IModel FindWithClass(string className)
    {
        var allClasses = TypeNameCache.Grab();
        var type = allClasses.TypeForName(className);
        if (type == null)
            throw new TypeAccessException($"Type '{className}' not found or not accessible.");
        return Services.Get<World>().Any<IModel>(type);
    }

    /// <summary>
    /// Throws unless State equals the required state, so calls made in the wrong setup phase fail
    /// immediately.
    /// </summary>
    private void EnsureState(string method, SetupState state)
    {
        if (State != state)
            throw new InvalidOperationException($"Method '{method}' cannot be called in state: {state}.");
    }
    
}

/// <summary>
/// Holds the Python engine and scope taken from a ScriptingService; RestoreScripting wraps those
/// same stored objects in a new ScriptingService that uses the given resolver.
/// </summary>
public class GameSetupSnapshot
{
    private ScriptEngine _pythonEngineState;
    private ScriptScope _pythonStoredScope;
        
    public GameSetupSnapshot(ScriptingService scripting)
    {
        _pythonEngineState = scripting.Engine;
        _pythonStoredScope = scripting.Scope;
    }

    public ScriptingService RestoreScripting(IFileResolver resolver)
        => new ScriptingService(_pythonEngineState, _pythonStoredScope, resolver);
}
