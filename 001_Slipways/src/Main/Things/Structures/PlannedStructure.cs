/*
 * Represents a structure the player is still placing, before it is built, and decides whether it
 * may be built at its current spot. OnInitialize gathers the kind's placement rules and global
 * ones, adds them to the world and adds obstruction and decoration elements. It then creates the
 * BuildStructure command that holds position, rotation and cost. OnFullyInitialized runs MoveTo
 * once, so the rules adjust the initial position. Each MoveTo recomputes position, rotation,
 * obstruction relations, the fog marker and any dynamic cost, then raises the Moved and change
 * events. Build runs the command if possible, and OperationValid reports the first reason it would
 * fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Structures.Placing;
using Slipways.Main.Things.Structures.Views;
using UnityEngine;
using Positioned = Slipways.Main.Things.Nodes.Positioned;

namespace Slipways.Main.Things.Structures {

[Transient]
[SpawnsView(typeof(VPlannedStructure), spawnForExistingModels: true)]
public class PlannedStructure : Model, IPositionedModel, IRotatedModel, IPlannedOperation, Slipways.Main.States.IStateSource, Slipways.Main.Costs.IReportsCost {
   StructureKind _kind;
   Vector2 _initialPosition;
   FogOfWar _fow;
   /// <summary>
   /// When fog covers a checkpoint, MoveTo links this element into the model's own IsObstructedBy
   /// list. IsFogged and IsObstructed compare against it to tell fog apart from real obstructions.
   /// </summary>
   DummyObstruction _fowObstruction;
   GlobalCostModifiers _globalCostModifiers;

   public BuildStructure Command { get; private set; }

   ICommand IPlannedOperation.PlannedCommand => Command;

   public IEnumerable<Costs.ISingleCost> GetReportedCosts() {
      return Command.Costs();
   }

   public StructureKind Kind => _kind;

   public Vector2 Position => Command.Position;

   public float Rotation => Command.Rotation;

   public IList<IStructurePlacement> PlacementRules { get; private set; }
   public IList<Element<PlannedStructure>> Decorations { get; private set; }

   public PlannedStructure(StructureKind kind, Vector2 position) {
      _kind = kind;
      _initialPosition = position;
   }

   /// <summary>
   /// MoveTo later takes the first obstruction element that isn't the fog marker as the shape to
   /// test, so this one must be added first.
   /// </summary>
   protected override void OnInitialize() {
      if (_kind.Rules.plannedObstruction != null) {
         AddElement(_kind.Rules.plannedObstruction(this));
      } else {
         AddElement(CircularObstruction.Transient(Kind.ObstructionRadius));
      }

      _fow = World.Only<FogOfWar>();
      _fowObstruction = AddElement(new DummyObstruction());

      var kindRules = Kind.PlacementRules;
      // Every global condition that supports the named method is called with this kind. The
      // untyped list it returns is cast to placement rules.
      var globalRules = World.Only<GlobalConditions>()
         .Supporting("global_structure_placement_rules")
         .SelectMany(gc => gc.GetMethod<Func<StructureKind, System.Collections.IList>>("global_structure_placement_rules")(Kind).Cast<IStructurePlacement>());
      var allRules = kindRules.Concat(globalRules).ToList();

      // These rules are added to the world here and discarded in OnDiscard, so this planned
      // structure owns their lifetime.
      allRules.ForEach(pr => {
         World.Add(pr);
      });
      PlacementRules = allRules;

      Decorations = _kind.Rules.decorations?.Invoke().OfType<Element<PlannedStructure>>().ToList() ?? new List<Element<PlannedStructure>>();
      Decorations.ForEach(d => AddElement(d));

      // The command starts at the raw initial position. The placement rules only adjust it once
      // OnFullyInitialized calls MoveTo.
      Command = new BuildStructure(World, _initialPosition, _kind);
      _globalCostModifiers = GlobalCostModifiers.For(this);
   }

   protected override void OnFullyInitialized() {
      MoveTo(Position);
   }

   protected override void OnDiscard() {
      PlacementRules.ForEach(pr => pr.Discard());
   }

   /// <summary>
   /// Every rule must allow the current position. With no rules, All yields true.
   /// </summary>
   public bool ArePlacementRulesFulfilled {
      get { return PlacementRules.Select(pr => pr.IsLocationPermitted(Position, this)).All(perm => perm.Allowed); }
   }

   public bool IsFogged => RelatedList(Obstruction.Relations.IsObstructedBy).Any(o => o == _fowObstruction);

   public bool IsObstructed => RelatedList(Obstruction.Relations.IsObstructedBy).Any(o => o != _fowObstruction);

   public bool IsAffordable => Command.Costs().All(c => c.IsAffordable(World.Only<Empire>()));

   public IReadOnlyList<IObstruction> ObstructedBy => RelatedList(Obstruction.Relations.IsObstructedBy);

   public Permission OperationValid() {
      if (!ArePlacementRulesFulfilled) {
         // Evaluates the rules again and returns the first denial in list order, so the kind's own
         // rules are reported before global ones.
         return PlacementRules.Select(pr => pr.IsLocationPermitted(Position, this)).First(perm => !perm.Allowed);
      }
      // The order of these checks decides which reason the player sees: rules, then obstruction,
      // then fog, then cost.
      if (IsObstructed) return Permission.No(Localization.LS("problem.obstructed", "obstructed"));
      if (IsFogged) return Permission.No(Localization.LS("problem.fogged", "uncharted"));
      if (!IsAffordable) return Permission.No(Cost.LSCantAfford);
      return Permission.Yes();
   }

   public string GetAdditionalDisplayInfo() {
      return (string) LocalizedString.Empty;
   }

   public LocalizedString GetWarning() {
      return null;
   }

   #region Operations

   public void MoveTo(Vector2 newPosition) {
      // Special rules.
      newPosition = PlacementRules.Aggregate(newPosition, (pos, placement) => placement.MouseToActualPosition(pos, this));
      Command.Position = newPosition;
      // The last rule that returns a non-null rotation wins. If none does, the rotation is 0.
      Command.Rotation = PlacementRules.Aggregate(0f, (rot, placement) => placement.RotationAt(Command.Position, this) ?? rot);
      var tempObstruction = this.Elements<IObstruction>().FirstOrDefault(o => o != _fowObstruction);
      var shape = tempObstruction?.Shape;
      if (shape != null) {
         // The structure's own obstructions are ignored. So are owners that the kind's
         // canBeObstructedBy rejects explicitly; a null result or a missing rule still counts as
         // obstructing.
         Obstruction.UpdateObstructions(this, shape, o => {
            if (o.Owner == this) return false;
            if (o.Owner != null && Kind.Rules.canBeObstructedBy?.Invoke(this, o.Owner) == false) return false;
            return true;
         });
      }

      // Checkpoints defined by the kind take precedence over the obstruction's own. If neither
      // exists, no fog check happens.
      IEnumerable<Vector2> fowCheckpoints =
         (_kind.Rules.fowCheckPoints != null ? _kind.Rules.fowCheckPoints(this).Cast<Vector2>() : null)
         ?? tempObstruction?.FOWCheckPoints();
      if (fowCheckpoints?.Any(p => _fow.PresentAt(p)) == true) {
         RelatedList(Obstruction.Relations.IsObstructedBy).Add(_fowObstruction);
      }

      // Cost.
      if (Kind.Rules.dynamicCost != null) {
         var costUpdate = Kind.Rules.dynamicCost(this);
         // Global modifiers apply only to the dynamic cost. Kinds without a dynamicCost rule keep
         // whatever cost the command already has.
         costUpdate = _globalCostModifiers?.Apply(costUpdate) ?? costUpdate;
         Command.UpdateCost(costUpdate);
      }

      Trigger(Positioned.Events.Moved, (IPositionedModel) this);
      TriggerChange();
   }

   public void Build() {
      // The planned structure is discarded whether or not the command could run.
      PlannedOperation.ExecuteIfPossible(this);
      Discard();
   }

   public void Cancel() {
      // A cancel that arrives while the model is still initializing does nothing.
      if (ModelState > ModelState.Initializing) {
         Discard();
      }
   }

   public Slipways.Main.States.GameStateOverrides DesiredGameState() {
      return PlannedOperation.OperationGameState();
   }

   #endregion
}

}
