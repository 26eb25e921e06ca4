/*
 * Flies a ship in through an arrival gate. InitializeShip places it behind the gate on the gate's
 * forward axis, already moving along that axis. Each Update then reads the ship's depth along the
 * axis in the gate's local frame. Before the ship reaches the gate plane, a force steers its speed
 * toward a target and the ship is stretched. Near the plane the gate is punched once, the velocity
 * is flung out in a slightly random direction, and goal 1 ends the guidance.
 */
using Slipways.Closeups.Scenes.PlanetCloseup.Models;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.General.Audio;
using Meve.Randomizing;
using Meve.Utilities;
using UnityEngine;

namespace Slipways.Closeups.Guiding
{
  public class GateArrivalGuide : IShipGuide
  {
    public GateArrivalGuide(
      CloseupGate arrivalGate,
      DVStretchingShip shipVisuals, float shipMaxSpeed,
      float speedFactor = 1f
    )
    {
      _shipVisuals = shipVisuals;
      _gate = arrivalGate;
      _speedLimit = shipMaxSpeed;
      _speedFactor = speedFactor;
    }

    public ShipGuidance Update(Rigidbody ship, float weight)
    {
      var punchPoint = _gate.Transform;
      // Without a gate transform the guide reports goal 1 and no thrust, so it counts as finished
      // at once.
      if (punchPoint == null)
      {
        return new ShipGuidance
        {
          idealThrust = Vector3.zero,
          idealOrientation = Quaternion.identity,
          enginePower = 0f,
          goalValue = 1f
        };
      }

      float entering = punchPoint.InverseTransformPoint(ship.position).z;
      // Zero from depth 0.3 beyond the plane, 1 at the plane, and above 1 behind it: at depth -0.6
      // and weight 1 it is 0.9 / 0.3 = 3.
      float entering01 = Mathf.Max(0f, 0.3f - entering) / 0.3f * weight;

      Vector3 direction = -punchPoint.forward;
      Quaternion upsidedown = Quaternions.SafeLook(punchPoint.forward, punchPoint.up);

      if (!_punched && entering >= -0.07f)
      {
        _gate.Punch();
        Quaternion away = Quaternion.Euler(Randomness.Float(-15f, 15f), Randomness.Float(-15f, 15f), 0f);
        // Speed becomes 6 times the limit, tilted up to 15 degrees on two axes.
        ship.velocity = away * ship.velocity.normalized * _speedLimit * 6f;
        _punched = true;
      }

      float targetSpeed = _speedLimit * 8f;
      float distance = Mathf.Abs(entering);

      float r = distance / ship.velocity.magnitude;
      if (r < 0.55f && !_sounded)
      {
        SoundCue.SlipgateArrival.Trigger().EmitFrom(ship.transform).Play();
        _sounded = true;
      }

      // Positive when the ship is faster than the target, so the force along -forward brakes;
      // negative when it is slower, so the force speeds it up. Dividing by the estimated time to
      // the plane strengthens the correction as the plane nears.
      float accel = (ship.velocity.magnitude - targetSpeed) / r;

      if (!_punched)
      {
        ship.AddForce(direction * accel, ForceMode.Acceleration);
      }

      _shipVisuals.stretch = _punched ? 0f : Mathf.Pow(entering01, 1.5f) * 1f * weight;

      return new ShipGuidance
      {
        idealThrust = Vector3.zero,
        idealOrientation = upsidedown,
        enginePower = 0f,
        goalValue = _punched ? 1f : 0f
      };
    }

    public void InitializeShip(CloseupShip ship)
    {
      Quaternion rot = StartingOrientation(_gate);
      ship.SetupAt(
        StartingPoint(_gate), rot,
        rot * Vector3.forward * (_speedLimit * 150f * _speedFactor)
      );
    }

    private Vector3 StartingPoint(CloseupGate gate)
    {
      return gate.Position - gate.Transform.forward * (20f * _speedLimit);
    }

    private Quaternion StartingOrientation(CloseupGate gate)
    {
      var t = gate.Transform;
      return Quaternions.SafeLook(t.forward, t.up);
    }

    private DVStretchingShip _shipVisuals;
    private CloseupGate _gate;
    private float _speedLimit;
    private bool _punched;
    private bool _sounded;
    private float _speedFactor;
  }
}
