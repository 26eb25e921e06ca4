/*
 * A modal operation in which a structure is rotated by angle updates and then committed. Either a
 * Settings object or a key/value map supplies the completion callback. Each UpdateRotation writes
 * the angle at once and fires move and change notifications, so listeners follow the live
 * rotation. Finish runs the callback and then completes the operation, reporting the structure as
 * the changed node.
 */
using System;
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Things.ModalOps.Specific {
  [Transient]
  [SpawnsView(typeof(VRotateStructureOp), true)]
  public class RotateStructureOp : ModalOperation {
    public Settings CurrentSettings { get; }

    public Structure Structure { get; }

    public RotateStructureOp(Command startingCommand, Structure structure, Settings settings) : base(startingCommand) {
      Structure = structure;
      CurrentSettings = settings;
    }

    public RotateStructureOp(Command startingCommand, Structure structure, IDictionary<object, object> settingKeys) : base(startingCommand) {
      Structure = structure;
      // Builds the settings by filling Settings fields from the script-supplied key/value map.
      CurrentSettings = Settings.From(settingKeys);
    }

    public void UpdateRotation(float rotationAngle) {
      Structure.Rotation = rotationAngle;
      // Fires the move event as well as the general change, so listeners that track position also
      // react to a rotation.
      Structure.Trigger(Positioned.Events.Moved, Structure);
      Structure.TriggerChange();
    }

    public void Finish() {
      // The callback runs before Complete, so it sees the operation while it is still open.
      CurrentSettings.WhenCompleted?.Invoke(this);

      // Copied to a local so the completion and revert lambdas capture this structure.
      var s = Structure;
      Complete(new Completion {
        changedNodes = new[] { s },
        revertFn = () => new[] { s }
      });
    }

    public override bool IsCancellable => true;
    protected override LocalizedString UIExplanationText => LS("action.rotate_structure.explanation");

    public class Settings {
      public Action<RotateStructureOp> WhenCompleted { get; set; }

      public static Settings From(IDictionary<object, object> data) {
        return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), data);
      }
    }
  }
}
