/*
 * Supplies Python source text that imports engine, .NET and game types into a script's scope and
 * defines shortcut functions for scripts. The helpers use two names, world and game, that the text
 * itself never defines, so the scope it runs in must provide them before any helper is called.
 * Object queries go through world (everything, by type, counts, by ID), active conditions and
 * environment reloading go through game, and text and logging go through Localization,
 * LocalizedString and Debug.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.GameData
{
    /// <summary>
    /// The class has no state; callers read the Contents constant directly. Among the query
    /// helpers, count consumes the iterator it is given, nodes_of_type searches Structure when the
    /// type string starts with "structure.", Planet when it starts with "planet." and Node
    /// otherwise, then filters lazily by NodeType, and find and find_all scan every object for IDs
    /// starting with the prefix, find returning the first match or None and find_all a possibly
    /// empty list.
    /// </summary>
    public class PythonPreamble
    {
        /// <summary>
        /// find_cond returns the PythonObject of the first active condition whose expression
        /// contains the given text, or None. LS passes an optional string and extra arguments to
        /// LocalizedString, while LStr always passes None for that string; LPlainStr and L call
        /// Localization.L directly, so they produce text rather than a LocalizedString. coerce_list
        /// copies a Python list into a typed .NET List, for example coerce_list([1, 2], int) gives
        /// a List of int; instantiate spreads positional and keyword arguments into a call on the
        /// given class; restart asks game.Mods to reload the environment.
        /// </summary>
        public const string Contents = @"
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
";
    }
}
