/*
 * Brakes a ship with thrust against its velocity until its speed falls to the target speed.
 */
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class HardBrakingGuide : IShipGuide
  {
    public HardBrakingGuide(float targetSpeed, float brakingPower)
    {
      _targetSpeed = targetSpeed;
      _brakingPower = brakingPower;
    }

    public ShipGuidance Update(Rigidbody ship, float weight)
    {
      float speedRatio = ship.velocity.magnitude / _targetSpeed;
      // 1 at or below the target speed and 0 at three times it. It both reports progress and cuts
      // braking to 20% near the target, while ignoreLimits skips segment thrust caps.
      float artificialIS = Mathf.Clamp01(Mathf.InverseLerp(3f, 1f, speedRatio));
      return new ShipGuidance
      {
        idealThrust = -ship.velocity.normalized * _brakingPower * (1f - artificialIS * 0.8f),
        idealOrientation = ship.rotation,
        goalValue = artificialIS,
        enginePower = 1f,
        ignoreLimits = true
      };
    }

    private float _targetSpeed;
    private float _brakingPower;
  }
}
