/*
 * Drives a guided ship's Rigidbody from its model's guide. Every FixedUpdate asks the guide for
 * guidance at weight 1, rotates toward the ideal orientation at a capped rate and applies thrust
 * limited by speed. It also publishes the thrust volume as an event and updates the engine and
 * hyperdrive visuals. When the guidance is done the model is discarded once, and discarding waits
 * for a shrink-out tween.
 */
using Meve.BuiltinServices;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.Closeups.Guiding;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Maths;
using DG.Tweening;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models
{
  public class VGuidedShip
    : View<IGuidedShip>
  {
    public DVStretchingShip visuals;

    public float rotationPerSecond = 240f;

    [SerializeField] float speedLimit = 1.5f;
    [SerializeField] float thrustPower = 5f;
    private bool _first = true;

    public Rigidbody Rigidbody => _rigidbody;

    public float SpeedLimit { get; private set; }
    public float ThrustPower { get; private set; }

    protected override void OnInitialize()
    {
      Target.SetupView(this);
      // Both limits scale with the ship's maxSpeed: 1.5 with a max speed of 2 gives a speed limit
      // of 3.
      SpeedLimit = speedLimit * Target.ShipParameters.maxSpeed;
      ThrustPower = thrustPower * Target.ShipParameters.maxSpeed;

      visuals.ScaleVisuals(Target.ShipParameters.scaling);
      _rigidbody = GetComponent<Rigidbody>();
      _camera = Services.Get<CameraService>().Camera;
    }

    protected override Pollable OnDiscard()
    {
      return General.Animations.Tweening.WaitFor(AnimateOut());
    }

    private void FixedUpdate()
    {
      if (Target.Guide == null)
        return;
      ShipGuidance guidance = Target.Guide.Update(_rigidbody, 1f);
      RotateTowardsTarget(guidance.idealOrientation);
      float power = ApplyThrustIfPossible(guidance.idealThrust);

      ReportSound(power);
      ApplyVisuals(guidance.enginePower, guidance.hyperDrive);

      // The WasDiscarded check keeps Discard from running again on later steps while the
      // shrink-out plays.
      if (guidance.IsDone && !Target.WasDiscarded)
      {
        Target.Discard();
      }
    }

    private void ReportSound(float thrustStrength)
    {
      // Volume is the square root of the applied thrust, so 0.25 reports 0.5.
      Trigger(Events.ReportThrustVolume, new ShipSoundData
      {
        thrustVolume = Mathf.Sqrt(thrustStrength),
        source = _rigidbody
      });
    }

    private void RotateTowardsTarget(Quaternion towards)
    {
      _targetOrientation = Lerps.DtSlerp(_targetOrientation, towards, 0.9f);
      // Turns at most rotationPerSecond times the step length: 240 with a 0.02 s step allows 4.8
      // degrees.
      var degs = rotationPerSecond * Time.fixedDeltaTime;
      _rigidbody.rotation = Quaternion.RotateTowards(_rigidbody.rotation, _targetOrientation, degs);
    }

    private float ApplyThrustIfPossible(Vector3 thrust)
    {
      // No thrust means no force and zero reported volume.
      if (thrust.magnitude <= 0f)
        return 0f;

      Vector3 thrustDir = thrust.normalized;
      float thrustMag = thrust.magnitude;

      // Drops as velocity along the thrust nears SpeedLimit. With limit 3 and a speed of 1.5 along
      // the thrust the factor is 0.5, so thrust 0.8 is cut to 0.5. Moving against the thrust lifts
      // the factor above 1. At or past the limit it reaches 0 or below, so the force vanishes or
      // reverses.
      float speedFactor = 1f - Vector3.Dot(_rigidbody.velocity, thrustDir) / SpeedLimit;
      float allowedMag = Mathf.Min(thrustMag, speedFactor);

      _rigidbody.AddForce(thrustPower * allowedMag * thrustDir, ForceMode.Force);

      return allowedMag;
    }

    private void ApplyVisuals(float thrust, float hyperdrive)
    {
      thrust = Mathf.Clamp01(thrust);

      // The first step snaps the shown thrust instead of smoothing from its default.
      if (_first)
      {
        visuals.shownThrust = thrust;
        _first = false;
      }
      else
      {
        visuals.shownThrust = Lerps.DtLerp(visuals.shownThrust, thrust, 0.9f);
      }

      if (hyperdrive > 0f)
      {
        visuals.ActivePreset = "hyperdrive";
        visuals.PresetStrength = Mathf.Clamp(hyperdrive, 0f, 1f);
      }
      else
      {
        visuals.ActivePreset = null;
      }
    }

    private Tween AnimateOut()
    {
      float scale = 1f;

      float initialScale = visuals.transform.localScale.x;
      // The first exhaust's start size is the reference for all of them, so at least one exhaust
      // is required.
      float exhaustReference = visuals.exhausts[0].main.startSize.constant;

      // Scale goes from 1 to 0 over 0.7 seconds, easing in, and shrinks the model and its exhaust
      // start sizes together.
      return DOTween.To(
          () => scale,
          v =>
          {
            scale = v;
            visuals.transform.localScale = Vector3.one * (initialScale * scale);

            foreach (var exhaust in visuals.exhausts)
            {
              var main = exhaust.main;
              main.startSize = exhaustReference * scale;
            }
          },
          0f,
          0.7f
        )
        .SetEase(Ease.InCubic);
    }

    public static class Events
    {
      public static readonly Event<ShipSoundData> ReportThrustVolume =
        new Event<ShipSoundData>(nameof(ReportThrustVolume));
    }

    public struct ShipSoundData
    {
      public Rigidbody source;
      public float thrustVolume;
    }

    private Camera _camera;
    private Rigidbody _rigidbody;
    private Quaternion _targetOrientation;
  }
}
