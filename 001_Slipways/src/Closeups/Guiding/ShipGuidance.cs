/*
 * Carries one step of steering output from a guide to the ship, with a goal of 1 or more meaning
 * done.
 */
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public struct ShipGuidance
  {
    public Vector3 idealThrust;
    public Quaternion idealOrientation;
    public float enginePower;
    public float goalValue;
    public bool ignoreLimits;
    public float hyperDrive;

    public bool IsDone => goalValue >= 1f;

    /// <summary>
    /// Zero thrust, the current rotation and goal 1, so a ship given this stops steering and counts
    /// as done.
    /// </summary>
    public static ShipGuidance NullGuidance(Rigidbody ship)
    {
      return new ShipGuidance
      {
        idealThrust = Vector3.zero,
        idealOrientation = ship.rotation,
        enginePower = 0f,
        goalValue = 1f,
        hyperDrive = 0f,
      };
    }

    /// <summary>
    /// Values go from g1 at factor 0 to g2 at factor 1, except goal, which takes the larger of the
    /// two so a finished input stays finished.
    /// </summary>
    public static ShipGuidance Lerp(ShipGuidance g1, ShipGuidance g2, float factor)
    {
      return new ShipGuidance
      {
        idealThrust = Vector3.Lerp(g1.idealThrust, g2.idealThrust, factor),
        idealOrientation = Quaternion.Slerp(g1.idealOrientation, g2.idealOrientation, factor),
        enginePower = Mathf.Lerp(g1.enginePower, g2.enginePower, factor),
        goalValue = Mathf.Max(g1.goalValue, g2.goalValue),
        hyperDrive = Mathf.Lerp(g1.hyperDrive, g2.hyperDrive, factor),
      };
    }
  }
}
