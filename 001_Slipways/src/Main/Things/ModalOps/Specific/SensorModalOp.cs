/*
 * A modal operation that lets the player aim a planetary sensor on a node and commit it. Fire
 * stores the chosen direction, establishes the sensor industry and attaches a wedge-shaped fog
 * remover. It then completes with an emergency revert that undoes those steps. Cancelling needs no
 * cleanup, because nothing is changed before Fire.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Things.Nodes;
using static Slipways.General.Localizations.Localization;
using Slipways.Main.Things.ModalOps.Views;
using Slipways.General.GameData;
using Slipways.Main.Things.Industries;
using UnityEngine;

namespace Slipways.Main.Things.ModalOps.Specific {
  [Transient]
  [SpawnsView(typeof(VSensorModalOp), true)]
  public class SensorModalOp : ModalOperation {
    public INode Node { get; }
    public float SensingAngle { get; }
    public float RangeInProbeRadii { get; }

    public SensorModalOp(Command startingCommand, INode node, float sensingAngle, float rangeInProbeRadii) : base(startingCommand) {
      Node = node;
      SensingAngle = sensingAngle;
      RangeInProbeRadii = rangeInProbeRadii;
    }

    protected override void OnInitialize() {
      base.OnInitialize();
    }

    public void Fire(float targetAngle) {
      // Guards against a second Fire, which would add a second industry and fog remover.
      if (IsCompleted) return;

      // The direction is stored in degrees: a target of π/2 radians is saved as 90. The fog
      // remover below takes radians.
      Node.CustomData.Set("direction", targetAngle * Mathf.Rad2Deg);
      Node.EstablishIndustry(StackedDataDriven<IndustryKind>.All["planetary_sensor"]);
      // The sensing angle arrives in degrees and is converted for the remover. For example, 60
      // becomes about 1.05 rad.
      var fogRemover = Node.AddElement(new SensorArcFogRemover(RangeInProbeRadii, targetAngle, SensingAngle * Mathf.Deg2Rad));
      var completion = new Completion {
        changedNodes = new[] {Node},
        emergencyRevertFn = () => {
          // Undoes the steps of Fire in reverse order, then rebuilds the fog so the revealed wedge
          // closes again.
          fogRemover.Discard();
          Node.AbandonIndustry();
          Node.CustomData.Clear("direction");
          World.Only<Fogs.FogOfWar>().Rebuild();
          return new[] {Node};
        },
      };

      Complete(completion);
    }

    protected override bool WhenCancelled() {
      return true;
    }

    protected override LocalizedString UIExplanationText => LS("action.setup_sensor.ui_explanation", "Point the sensor in a desired direction and click to set it up.");
  }
}
