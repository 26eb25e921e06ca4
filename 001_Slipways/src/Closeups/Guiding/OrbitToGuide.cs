/*
 * Moves a ship around a center toward a target point instead of straight at it. Each Update adds
 * two thrusts: one that rotates the ship's offset from the center toward the target's offset, and
 * one that damps radial motion. The ship faces along their sum with its up pointing away from the
 * center. Progress comes from the distance to the target, and weight is ignored.
 */
using UnityEngine;
using Meve.Utilities;

namespace Slipways.Closeups.Guiding
{
  public class OrbitToGuide : IShipGuide
  {
    public OrbitToGuide(
      Vector3 center, Vector3 target, float goalDistance,
      float blendRange = 1f, bool strictHeight = false)
    {
      _center = center;
      _target = target;
      _goalDistance = goalDistance;
      _blendRange = blendRange;
      _strictHeight = strictHeight;
    }

    /// <summary>
    /// Each call turns the offset by at most 0.2 radians and changes its length by at most 1. The
    /// thrust is the step to that nearer point, capped at length 0.5.
    /// </summary>
    private Vector3 OrbitThrust(Rigidbody ship)
    {
      Vector3 shipRelativePosition = ship.position - _center;
      Vector3 targetRelativePosition = _target - _center;

      // We want the ship to move its relative position towards the target position.
      Vector3 newRelativePosition = Vector3.RotateTowards(
        shipRelativePosition, targetRelativePosition, 0.2f, 1f);

      // That way it will end up in the new relative position
      Vector3 thrust = _center + newRelativePosition - ship.position;

      float m = thrust.magnitude;
      if (m > 0.5f)
      {
        thrust *= 0.5f / m;
      }
      return thrust;
    }

    public ShipGuidance Update(Rigidbody ship, float _)
    {
      Vector3 orbitThrust = OrbitThrust(ship);
      orbitThrust += HeightKeepingThrust(ship);
      Quaternion rot =
        Quaternions.SafeLook(orbitThrust.normalized, ship.position - _center);
      float d = (ship.position - _target).magnitude;
      // 0 at goalDistance * (1 + blendRange) and 1 at goalDistance: a goal distance of 2 with
      // blend range 1 gives 0.5 at distance 3.
      float t = Mathf.Clamp01(
        Mathf.InverseLerp(_goalDistance * (1f + _blendRange), _goalDistance, d)
      );
      return new ShipGuidance
      {
        idealThrust = orbitThrust,
        idealOrientation = rot,
        enginePower = Mathf.Clamp01(orbitThrust.magnitude * 4f),
        goalValue = t
      };
    }

    public Vector3 HeightKeepingThrust(Rigidbody ship)
    {
      Vector3 shipRelative = (ship.position - _center).normalized;
      float angle = Vector3.Dot((_target - _center).normalized, shipRelative);
      // Radial damping is off while the ship's direction matches the target's and full once the
      // cosine falls to 0.85, about 32 degrees off; strictHeight keeps it always on.
      float angleImportance = Mathf.Clamp01(Mathf.InverseLerp(1f, 0.85f, angle));
      if (_strictHeight)
      {
        angleImportance = 1f;
      }

      float strength = HeightKeepingStrength * angleImportance;

      Vector3 radiusDir = (ship.position - _center).normalized;
      float radialVelocity = Vector3.Dot(radiusDir, ship.velocity);
      return radiusDir * (-radialVelocity * strength);
    }

    private Vector3 _center;
    private Vector3 _target;
    private float _goalDistance;
    private float _blendRange;
    private bool _strictHeight;

    private const float HeightKeepingStrength = 6f;
  }
}
