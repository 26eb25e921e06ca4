/*
 * A node element that reveals fog inside a wedge around its parent node. The wedge is defined by a
 * central angle, a width and a range in probe radii, all saved with the element. On creation it
 * plays a cue and asks the fog of war to discover its area with animation. The fog system then
 * either takes the configured shaping material or calls the point test. The point test caches the
 * material's bulge the first time it is needed.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Rendering;
using UnityEngine;

#nullable enable

namespace Slipways.Main.Things.ModalOps.Specific {
  public class SensorArcFogRemover : Element<INode>, IFogRemover {
    [Saved] public float CentralAngle { get; private set; }
    [Saved] public float AngularWidth { get; private set; }
    [Saved] public float RangeInProbeRadii { get; private set; }
    /// <summary>
    /// Converts the saved range into world distance. For example, 3 probe radii with a probe radius
    /// of 0.5 gives 1.5.
    /// </summary>
    public float DiscoveryRadius => RangeInProbeRadii * G.Constants.Distance("probe.radius");

    /// <summary>
    /// Parameterless constructor used when the element is created without arguments. All three
    /// values are filled with 0.
    /// </summary>
    SensorArcFogRemover() : this(0, 0, 0) {
    }

    public SensorArcFogRemover(float range, float centralAngle, float angularWidth) : base() {
      RangeInProbeRadii = range;
      CentralAngle = centralAngle;
      AngularWidth = angularWidth;
    }

    protected override void OnCreate() {
      SoundCue.PlanetColonized.Play();
      World.Only<FogOfWar>().AnimatedDiscover(this);
    }

    public Vector2 Position => ParentModel.Position;

    public Material ConfigureAndReturnShapingMaterial() {
      // Writes this sensor's angles into the shared discovery-arc material and returns that shared
      // material, so the values hold until the next call sets them.
      var mat = Services.Get<CommonAssetsService>().discoveryArc;
      mat.SetFloat("_AngularWidth", AngularWidth);
      mat.SetFloat("_CentralAngle", CentralAngle);
      return mat;
    }

    MaterialSetup? _settings;

    public bool IsPointDiscovered(Vector2 point, float radius) {
      // Reads the material's shaping values only once, on the first test.
      if (_settings == null) {
        var mat = Services.Get<CommonAssetsService>().discoveryArc;
        _settings = new MaterialSetup {
          bulge = mat.GetFloat("_Bulge"),
          smooth = mat.GetFloat("_Smoothing"),
          angularSmooth = mat.GetFloat("_AngularSmoothing"),
        };
      }

      var f = _settings.bulge;

      var dif = point - Position;
      // The distance is normalised so that a point at the given radius comes out as 0.5.
      var normalDistance = dif.magnitude * 0.5f / radius;

      // Angle between the point's direction and the central angle, in radians. A difference beyond
      // π is folded back: atan2 of -3.0 against a central angle of 3.0 gives 6.0, which becomes
      // |2π − 6.0| ≈ 0.28.
      var angle = Mathf.Abs(Mathf.Atan2(dif.y, dif.x) - CentralAngle);
      if (angle > Mathf.PI) angle = Mathf.Abs(2 * Mathf.PI - angle);

      // The wedge bulges near the centre: allowed = AngularWidth·(1 + f·(1 − distance/radius)).
      // With width 0.5, bulge 0.2 and a point at half the radius, this gives 0.5·1.1 = 0.55. At
      // the full radius it is just 0.5.
      var allowedAngle = AngularWidth * (1f + f - normalDistance * 2 * f);

      return angle <= allowedAngle;
    }

    class MaterialSetup {
      public float bulge;
      public float smooth;
      public float angularSmooth;
    }
  }
}
