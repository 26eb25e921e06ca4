/*
 * Keeps one planning ray per target reported by its PlaceShowRays, all starting at the model's
 * recorded position, and resizes the pool each LateUpdate. While placement is not currently valid
 * the target list is empty, so every ray is discarded.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Things.Connections.Views;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing.Views {
  [NoPrefab]
  public class VPlacementCustomRays : View<PlaceShowRays> {
    private List<HVPlanningRay> _rays = new List<HVPlanningRay>();

    private void LateUpdate() {
      var origin = Target.Position;
      var targets = (Target.CurrentlyValid ? Target.GetRayTargets() : Enumerable.Empty<Vector2>()).ToList();

      // Surplus rays are discarded from the end and missing ones spawned, so the counts match
      // before rays[i] is paired with targets[i].
      while (targets.Count < _rays.Count) {
        _rays.PopLast().Discard();
      }

      while (targets.Count > _rays.Count) {
        var ray = Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnHeadless<HVPlanningRay>();
        ray.Setup(this, 0.04f, null);
        _rays.Add(ray);
      }

      for (var i = 0; i < targets.Count; i++) {
        var ray = _rays[i];
        var target = targets[i];
        ray.Reconfigure(origin, target);
      }
    }
  }
}
