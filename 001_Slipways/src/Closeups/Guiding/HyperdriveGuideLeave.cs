/*
 * Adds a hyperdrive ramp on top of waypoint steering when leaving. The sound plays and the
 * starting distance is fixed on the first Update. Extra force along the base thrust then grows
 * from HyperAtStart to HyperAtEnd as the ship covers the first part of the way to the target.
 */
using System.Runtime.CompilerServices;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class HyperdriveGuideLeave : WaypointGuide
  {
    public float HyperAtStart { get; private set; }
    public float HyperAtEnd { get; private set; }
    public float HyperAccelerationLength { get; private set; }

    public HyperdriveGuideLeave(
      Vector3 target, float goalDistance, float maxSpeed,
      float overshootPrevention, float blendingRange = 0.001f, Vector3? up = null,
      float hyperStart = 0f, float hyperEnd = 1f, float hyperAccelerationLength = 1f
    )
      : base(
        target, goalDistance, maxSpeed,
        overshootPrevention, blendingRange, up
      )
    {
      HyperAtStart = hyperStart;
      HyperAtEnd = hyperEnd;
      HyperAccelerationLength = hyperAccelerationLength;
    }

    public override ShipGuidance Update(Rigidbody ship, float weight)
    {
      if (!_soundMade)
      {
        SoundCue.HyperdriveOn.Trigger().Exclude("hyper_on").EmitFrom(ship.transform).Play();
        _soundMade = true;
      }

      var result = base.Update(ship, weight);

      float d = (ship.position - _target).magnitude;
      FirstDistance ??= d;
      // 0 at the first distance and 1 once the fraction HyperAccelerationLength of it is covered:
      // first distance 100 and length 0.25 reach 1 at d = 75.
      float gg = Mathf.InverseLerp(
        FirstDistance.Value, FirstDistance.Value * (1f - HyperAccelerationLength), d);
      float hyper = Mathf.Lerp(HyperAtStart, HyperAtEnd, gg);

      if (result.idealThrust.sqrMagnitude > 0.1f)
      {
        ship.AddForce(hyper * (Vector3) result.idealThrust.normalized, ForceMode.Force);
      }

      result.idealOrientation = Quaternion.LookRotation(_target - ship.position, _upVector);

      // Becomes 1 when the ramp is complete, since hyper then equals HyperAtEnd.
      result.hyperDrive = hyper / HyperAtEnd;

      return result;
    }

    private bool _soundMade;
    private float? FirstDistance { get; set; }
  }
}
