/*
 * Adds a hyperdrive phase on top of waypoint steering. The first Update fixes the starting
 * distance. As the ship closes in, extra force along the base thrust moves from HyperAtStart
 * toward HyperAtEnd, the orientation is forced to face the target, and a one-time sound marks the
 * start of deceleration.
 */
using System.Runtime.CompilerServices;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class HyperdriveGuideArrive : WaypointGuide
  {
    public float HyperAtStart { get; private set; }
    public float HyperAtEnd { get; private set; }
    public float HyperDecelerationLength { get; private set; }

    public HyperdriveGuideArrive(
      Vector3 target, float goalDistance, float maxSpeed,
      float overshootPrevention, float blendingRange = 0.001f, Vector3? up = null,
      float hyperStart = 0f, float hyperEnd = 1f, float hyperDecelerationLength = 1f
    )
      : base(
        target, goalDistance, maxSpeed,
        overshootPrevention, blendingRange, up
      )
    {
      HyperAtStart = hyperStart;
      HyperAtEnd = hyperEnd;
      HyperDecelerationLength = hyperDecelerationLength;
    }

    public override ShipGuidance Update(Rigidbody ship, float weight)
    {
      var result = base.Update(ship, weight);

      float d = (ship.position - _target).magnitude;
      FirstDistance ??= d;

      // 0 until the distance beyond goalDistance drops below FirstDistance *
      // HyperDecelerationLength, then rises to 1. For example, first distance 100, length 0.5 and
      // goal distance 2 give 0 down to d = 52 and 0.5 at d = 27.
      float gg = Mathf.InverseLerp(
        FirstDistance.Value * HyperDecelerationLength, 0f, d - _goalDistance);
      float hyper = Mathf.Lerp(HyperAtStart, HyperAtEnd, gg);

      if (result.idealThrust.sqrMagnitude > 0.1f)
      {
        ship.AddForce(hyper * (Vector3) result.idealThrust.normalized, ForceMode.Force);
      }

      result.idealOrientation = Quaternion.LookRotation(_target - ship.position, _upVector);

      // 1 while hyper stays at HyperAtStart, falling to 0 as hyper drops to half of it.
      result.hyperDrive = Mathf.InverseLerp(0.5f, 1f, hyper / HyperAtStart);
      result.enginePower = Mathf.Max(result.enginePower, result.hyperDrive);
      result.ignoreLimits = true;

      if (!_soundMade && gg > 0f)
      {
        SoundCue.HyperdriveOff.Trigger().Exclude("hyper_off").EmitFrom(ship.transform).Play();
        _soundMade = true;
      }

      return result;
    }

    private bool _soundMade;
    private float? FirstDistance { get; set; }
  }
}
