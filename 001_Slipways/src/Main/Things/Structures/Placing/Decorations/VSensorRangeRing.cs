/*
 * Draws the sensor range as a thin outer ring plus an inner disc, both hosted under the planned
 * structure's main view. Both meshes are built at unit size and then scaled by Radius, so the ring
 * covers 0.99 to 1.0 of the range and the disc 0 to 0.98.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.Rendering.Meshes;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing.Decorations {
  [UsesPrefab("Chrome/VSensorRangeRing")]
  public class VSensorRangeRing : View<SensorRangeRing> {
    public Material ringMaterial;
    public Material discMaterial;
    private Transform _ring;
    private Transform _disc;

    public override Transform DetermineHost() {
      return Target.ParentModel.MainView.transform;
    }

    protected override void OnMount() {
      (_ring, _disc) = GenerateDisc();
      UpdateView();
    }

    private (Transform, Transform) GenerateDisc() {
      var ringMesh = MeshGeneration.BorrowMesh("Ring", this);
      // The third argument is divided by Radius, so it comes out as 0.1 in world units after the
      // mesh is scaled by Radius. A radius of 5, for example, passes 0.02.
      MeshGeneration.GenerateRing(ringMesh, 0.99f, 1.00f, 0.1f / Target.Radius, 72f, true);

      var ring = MeshGeneration.CreateGameObjectForRendering(ringMesh, ringMaterial, transform).transform;
      var discMesh = MeshGeneration.BorrowMesh("Disc", this);
      MeshGeneration.GenerateRing(discMesh, 0.0f, 0.98f, 0.1f / Target.Radius, 1f, true);

      var disc = MeshGeneration.CreateGameObjectForRendering(discMesh, discMaterial, transform).transform;
      return (ring, disc);
    }

    private void UpdateView() {
      // Ring and disc scale together, which keeps the gap between 0.98 and 0.99 of the range at
      // any radius.
      _ring.localScale = Vector3.one * Target.Radius;
      _disc.localScale = Vector3.one * Target.Radius;
    }
  }
}
