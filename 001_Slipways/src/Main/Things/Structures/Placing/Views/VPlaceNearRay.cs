/*
 * Each frame, draws a planning ray from the node currently in range to the placement position.
 * With no node in range, the ray is given a zero origin and its flag is set false.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing.Views {
  [NoPrefab]
  public class VPlaceNearRay : View<PlaceNear> {
    private HVPlanningRay _ray;

    protected override void OnMount() {
      _ray = Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnHeadless<HVPlanningRay>();
      _ray.Setup(this, 0.04f);
    }

    private void Update() {
      var allowed = Target.CurrentInRange;
      var placement = Target.PlacementPosition;
      if (allowed != null) {
        _ray.Reconfigure(allowed.Position, placement, true);
      } else {
        _ray.Reconfigure(Vector2.zero, placement, false);
      }
    }
  }
}
