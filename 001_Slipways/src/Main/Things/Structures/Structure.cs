/*
 * Represents a structure that has been placed in the world as a node, saving its kind, rotation,
 * seed and built flag. On creation it adds its obstruction and keeps or generates a seed. It then
 * sets up an industry from the kind's rule or the kind's default and finally runs the kind's
 * whenPlaced hook. On restore from a save, only the obstruction is rebuilt, since it is not a
 * saved field. Display names, affected nodes and slipway radius come from the kind's rule hooks
 * where these exist, and otherwise fall back to Node defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Scripts;
using Slipways.Main.States;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Structures.Views;
using Slipways.Main.Zooms.Structures;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Things.Structures {

[SpawnsView(typeof(VStructure), spawnForExistingModels: true)]
public class Structure : Node, IRotatedModel {
   /// <summary>
   /// The seed is nullable so that OnCreate can tell a supplied seed from one it must generate.
   /// Seed reports 0 until one is assigned.
   /// </summary>
   [Saved] int? _seed;

   [Saved] public StructureKind Kind { get; private set; }

   [Saved] public float Rotation { get; set; }

   public override int Seed => _seed ?? 0;

   [Saved] public bool WasBuilt { get; set; }

   public AdditionalSettings Settings { get; private set; } = new AdditionalSettings();

   #region Loading
   /// <summary>
   /// Parameterless constructor used when loading saved structures.
   /// </summary>
   Structure() { }
   #endregion

   public Structure(Vector2 position, StructureKind kind, int? seed = null,
   IDictionary<object, object> settingsDict = null) : base(position) {
      Kind = kind;
      _seed = seed;
      Settings = settingsDict != null
         ? AdditionalSettings.From(settingsDict)
         : new AdditionalSettings();
   }

   protected override void OnCreate() {
      RecreateObstructions();
      _seed = _seed ?? GenerateStructureSeed();
      if (Kind.Rules.industry != null) {
         var indSettings = Kind.Rules.industry(this);
         // An industry rule that returns null means no industry at all, and the kind's default
         // industry is not used in that case either.
         if (indSettings != null) EstablishIndustry(indSettings);
      } else if (Kind.Industry != null) {
         EstablishIndustry(Kind.Industry);
      }
      Kind.Rules.whenPlaced(this);
   }

   protected override void OnRestore() {
      RecreateObstructions();
   }

   void RecreateObstructions() {
      if (Kind.Rules.obstruction != null) {
         AddElement(Kind.Rules.obstruction(this));
      } else {
         AddElement(CircularObstruction.Transient(Kind.ObstructionRadius));
      }
   }

   int GenerateStructureSeed() {
      // Hashes the kind's typed ID, XORs it with the game seed and adds the number of structures
      // of the same kind found in the world, so structures of one kind get different seeds. The
      // sum is computed as a long and then cast to int.
      return (int) (((long) Randomness.StringToSeed(Kind.TypedID) ^ World.Only<IGameGovernor>().GameSeed)
            + World.All<Structure>().Count(s => s.Kind == Kind));
   }

   public override IEnumerable<INode> GetNodesAffectedByChanges() {
      return Kind.Rules.affects != null ? Kind.Rules.affects(this).Cast<INode>() : Enumerable.Empty<INode>();
   }

   public override float EffectiveSlipwayRadius {
      get {
         if (Kind.Rules.effectiveSlipwayRadius != null) {
            var eff = Kind.Rules.effectiveSlipwayRadius(this);
            // A rule that returns null falls back to the base radius.
            if (eff != null) return eff.Value;
         }

         return base.EffectiveSlipwayRadius;
      }
   }

   public bool IsEligibleForPickup {
      get {
         // Pickup is allowed only right after the last explicit command built this very structure.
         // No planned operation or structure zoom may be active, and the game state must permit
         // "pickup/" plus the kind ID.
         var lastCommand = World.Only<CommandIssuer>().LastExplicitCommand as BuildStructure;
         return
            lastCommand != null &&
            lastCommand.BuiltStructure == this &&
            World.Any<IPlannedOperation>() == null &&
            World.Any<StructureZoom>() == null &&
            GameState.Current.ActionTypeAllowed("pickup/" + Kind.ID);
      }
   }

   // Finalizing overrides.

   public override string LDisplayName {
      get { return Kind.LName; }
   }

   public override string LHeaderName {
      get { return Kind.LName; }
   }

   /// <summary>
   /// Built from the kind ID and seed, so it stays stable across saves because both are saved.
   /// </summary>
   public override string NodeIdentifier => $"structure:{Kind.ID}:{Seed}";

   public override string NodeType => "structure." + Kind.ID;

   public override string ToString() {
      string indName = Industry?.Kind.TypedID ?? "<no industry>";
      return $"[{Kind.LName}/{ID}]({indName})";
   }

   // Additional settings / model extension.

   public class AdditionalSettings {
      /// <summary>
      /// Delay the appearance of the view, for aesthetic reasons.
      /// </summary>
      public float DelayViewAppearance { get; set; }

      public static AdditionalSettings From(IDictionary<object, object> dict) {
         // The helper fills the settings object's fields from the dictionary entries.
         return ScriptHelpers.FillFieldsFromPythonDict(new AdditionalSettings(), dict);
      }
   }

}
}
