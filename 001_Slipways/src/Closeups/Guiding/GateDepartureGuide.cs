/*
 * Sends a departing ship through a destination gate along the gate's -forward axis. The ship's
 * depth along that axis, read in the gate's local frame, drives three things: turning the ship to
 * face -forward, a force along -forward that grows as the ship passes the plane, and its stretch.
 * When depth falls to 0.15 the sound plays, the gate is punched and an impulse is added, once,
 * guarded by the flag.
 */
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.General.Audio;
using Meve.Utilities;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class GateDepartureGuide : IShipGuide
  {
    public GateDepartureGuide(
      CloseupGate destination,
      DVStretchingShip shipVisuals)
    {
      _shipVisuals = shipVisuals;
      _destination = destination;
    }

    public ShipGuidance Update(Rigidbody ship, float weight)
    {
      var destination = _destination.Transform;
      if (destination == null)
      {
        return new ShipGuidance
        {
          idealThrust = Vector3.zero,
          idealOrientation = Quaternion.identity,
          enginePower = 0f,
          goalValue = 1f
        };
      }

      float departingDistance = destination.InverseTransformPoint(ship.position).z;
      float departing01 = Mathf.Max(0f, 0.3f - departingDistance) / 0.3f * weight;
      Vector3 direction = -destination.forward;
      Quaternion upsidedown = Quaternions.SafeLook(-destination.forward, destination.up);

      // 0 at depth 2.75 or more and 1 at 0.25 or less, so the ship turns to face -forward over
      // that last stretch.
      float fading = Mathf.Clamp01(Mathf.InverseLerp(2.75f, 0.25f, departingDistance));
      ship.rotation = Quaternion.Slerp(ship.rotation, upsidedown, fading);
      ship.AddForce(
        direction * (Mathf.Pow(departing01, 1.6f) * 1.2f + weight * 5f),
        ForceMode.Force);

      float speedUpFactor = weight * 3f;

      _shipVisuals.stretch = Mathf.Pow(departing01, 1.5f) * 0.5f * weight + speedUpFactor;

      if (!_punched)
      {
        if (departingDistance <= 0.15f)
        {
          SoundCue.SlipgateDeparture.Trigger().EmitFrom(ship.transform).Play();
          _destination.Punch();
          ship.AddForce(direction * 1.5f, ForceMode.Impulse);
          _punched = true;
        }
      }

      // Goal reaches 1 only when departing01 hits 40: with weight 1 that is at depth 0.3 - 12 =
      // -11.7, well past the gate.
      return new ShipGuidance
      {
        idealThrust = Vector3.zero,
        idealOrientation = upsidedown,
        enginePower = 0f,
        goalValue = Mathf.Clamp01(departing01 / 40f)
      };
    }

    private DVStretchingShip _shipVisuals;
    private CloseupGate _destination;
    private bool _punched;
  }
}
