/*
 * A modal operation that moves a node (and rotates it, if it is a structure) and then commits or
 * rolls back that placement. Initialisation records the node's starting position and rotation. If
 * the node removes fog itself, its fog effect is suppressed while it is being moved. Finish
 * rebuilds the fog at the new spot, lifts the suppression, and completes with a revert that
 * restores the recorded pose. Cancel restores the pose directly. Settings, given as an object or
 * built from a key/value map, carry an optional after-move callback and other movement options.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures;
using static Slipways.General.Localizations.Localization;
using UnityEngine;
using Meve.Worlds.Models;

namespace Slipways.Main.Things.ModalOps.Specific {
  [Transient]
  [SpawnsView(typeof(VTowModalOp), true)]
  public class TowModalOp : ModalOperation {
    public Settings CurrentSettings { get; }

    public INode Node { get; }
    public Vector2 OriginalPosition { get; private set; }
    public float OriginalRotation { get; private set; }

    public TowModalOp(Command startingCommand, INode node, Settings settings = null) : base(startingCommand) {
      CurrentSettings = settings ?? new Settings();
      if (CurrentSettings.AfterMove != null) {
        // The script callback is wrapped with the scripting system's guard before it is stored, so
        // later calls go through the wrapper.
        CurrentSettings.AfterMove = G.Scripting.WrapWithGuard(CurrentSettings.AfterMove);
      }
      Node = node;
    }

    public TowModalOp(Command startingCommand, INode node, IDictionary<object, object> data) : this(startingCommand, node, Settings.From(data)) {
    }

    protected override void OnInitialize() {
      base.OnInitialize();
      OriginalPosition = Node.Position;
      // Non-structures record a rotation of 0, and it is never applied back to them.
      OriginalRotation = (Node as Structure)?.Rotation ?? 0f;
      // While the node moves, its own fog reveal is suppressed, so fog does not open along the
      // path.
      if (Node is IFogRemover fr) World.Only<FogOfWar>().Suppress(fr);
    }

    public void Finish() {
      if (IsCompleted) return;

      var completion = new Completion {
        changedNodes = new[] { Node },
        revertFn = () => {
          // Restores rotation before position, then rebuilds the fog for the original spot.
          if (Node is Structure sr) sr.Rotation = OriginalRotation;
          Node.MoveTo(OriginalPosition);

          World.Only<FogOfWar>().Rebuild();
          return new[] { Node };
        }
      };

      if (Node is IFogRemover fr) {
        // The fog is rebuilt first, then the suppression is lifted, so the node's reveal comes
        // back at its final position.
        World.Only<FogOfWar>().Rebuild();
        World.Only<FogOfWar>().Unsuppress(fr);
      }

      Complete(completion);
    }

    protected override bool WhenCancelled() {
      // The node is restored but the fog is not rebuilt. The suppression is lifted so the node's
      // reveal applies again at its original spot.
      if (Node is Structure sr) sr.Rotation = OriginalRotation;
      Node.MoveTo(OriginalPosition);

      if (Node is IFogRemover fr) {
        World.Only<FogOfWar>().Unsuppress(fr);
      }
      return true;
    }

    protected override LocalizedString UIExplanationText => LS("action.tow.ui_explanation", "Click and hold to move the planet towards your mouse cursor.\nClick the planet to finalize its position.");

    /// <summary>
    /// Outcome an after-move callback can return: null or Continue keeps the tow going, while the
    /// other values end it.
    /// </summary>
    public enum Result {
      Continue,
      Cancel,
      Complete,
    }

    public class Settings {
      public float? MaxDistance { get; set; } = null;
      public Func<IModel, bool> ObstructionFilter { get; set; } = null;
      public Func<TowModalOp, Vector2, float, Result?> AfterMove { get; set; } = null;
      public bool ShowTugModel { get; set; } = true;

      public static Settings From(IDictionary<object, object> data) {
        return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), data);
      }
    }
  }
}
