/*
 * Steers a ship to a fixed point through a ShipPidControl set to reach and hold that target. The
 * PID output is reported as thrust and engine power, and the distance to the point as progress.
 * Hyperdrive guides extend it through the protected fields.
 */
using Meve.Utilities;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class WaypointGuide : IShipGuide
  {
    public WaypointGuide(
      Vector3 target, float goalDistance, float maxSpeed,
      float overshootPrevention, float blendingRange = 0.001f, Vector3? up = null)
    {
      _target = target;
      _goalDistance = goalDistance;
      _blendingRange = blendingRange;
      _upVector = up.HasValue ? up.Value.normalized : Vector3.back;
      _control = new ShipPidControl(2.5f, 0.5f, 0.5f);
      _control.ResetTarget(
        ShipPidControl.TgtReachAndHold(target, overshootPrevention, maxSpeed)
      );
    }

    public virtual ShipGuidance Update(Rigidbody ship, float weight)
    {
      // Weight is squared before reaching the controller, so weight 0.5 becomes 0.25.
      Vector3 thrust = _control.UpdateStateAndReturnOutput(ship, weight * weight);
      Vector3 toTarget = _target - ship.position;
      // Faces the target when thrust is weak and faces the thrust direction once its magnitude
      // reaches 1.
      Quaternion rot = Quaternions.SafeLook(Vector3.Lerp(toTarget.normalized, thrust.normalized, Mathf.Clamp01(thrust.magnitude)), _upVector);
      float distance = (ship.position - _target).magnitude;
      // With the default blending range of 0.001 this is close to a step: goal distance 1 gives 0
      // at 1.001 and 1 at 1.
      float goalProximity = Mathf.Clamp01(
        Mathf.InverseLerp(_goalDistance * (1f + _blendingRange), _goalDistance, distance)
      );
      return new ShipGuidance
      {
        idealThrust = thrust,
        idealOrientation = rot,
        enginePower = thrust.magnitude,
        goalValue = goalProximity
      };
    }

    protected Vector3 _target;
    protected float _goalDistance;
    protected float _blendingRange;
    protected ShipPidControl _control;
    protected Vector3 _upVector;
  }
}
