/*
 * Draws a tug model that orbits a node view, points along a direction it is given, and glows
 * harder as its power rises. Setup parents it to the node view and scales it in. PointInDirection
 * and SetPower are then fed from outside. Each Update eases the container's orientation and
 * distance toward those targets. Remove stops the Update steering, hands control to fly-away
 * tweens and destroys the object once they finish. Setup must run before the first Update, because
 * Update reads the node view's radius.
 */
using DG.Tweening;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Maths;
using Slipways.Main.Projectiles;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;
using static Meve.Randomizing.Randomness;
using static Slipways.General.Audio.SoundCue;
using static Slipways.General.C;
using static Slipways.Main.AssetStorage;

#nullable enable

namespace Slipways.Main.Things.ModalOps.Specific {
  public class DVTugVisual : MonoBehaviour {
    public Transform container = null!;
    public MeshRenderer nozzleGlow = null!;
    public ParticleSystem particles = null!;
    public Transform scaler = null!;

    /// <summary>
    /// Turn speed passed to DtSlerpAndSnap for easing the current orientation toward the target.
    /// </summary>
    public float slerpSpeed = 900f / 1000;
    public float squish = 0.8f;
    /// <summary>
    /// Extra gap between the node's surface and the tug. It starts at 0.15 and is eased toward a
    /// power-dependent value each frame.
    /// </summary>
    float _distance = 0.15f;
    INodeView _nodeView = null!;
    bool _started;
    bool _removed;
    Quaternion _currentOrientation;
    Quaternion _targetOrientation;
    float _power;
    MaterialPropertyBlock _nozzleProps = null!;

    public void Setup(INodeView parentView) {
      _nodeView = parentView;
      _nozzleProps = new MaterialPropertyBlock();
      transform.SetParent(parentView.transform, false);
      AnimateIn();
    }

    /// <summary>
    /// Calling this more than once is harmless: later calls return null and start no second
    /// animation. The returned tween lasts only for the exit delay, so a caller waiting on it
    /// resumes before the tug is gone. The tug is destroyed when the scale-out tween completes.
    /// </summary>
    public Tween? Remove() {
      if (!_removed) {
        _removed = true;
        var (tween, duration) = AnimateOut();
        tween.OnComplete(() => Destroy(gameObject));
        return Tweening.Noop(duration);
      } else {
        return null;
      }
    }

    public void PointInDirection(Vector3 direction) {
      // The tug faces away from the direction it is given, with the backward axis as its up
      // reference.
      _targetOrientation = Quaternions.SafeLook(-direction, Vector3.back);
      // The first call snaps the current orientation to the target, so the tug does not swing in
      // from its default rotation.
      if (!_started) {
        _currentOrientation = _targetOrientation;
        _started = true;
      }
    }

    public void SetPower(float power) {
      // The stored power has no jitter and drives distance, squish and the exit delay. Only the
      // glow and the particles get the random 0.85–1 flicker below.
      _power = power;
      power *= Randomness.Float(0.85f, 1f);
      _nozzleProps.SetFloat(ShP._SizeFactor, power);
      _nozzleProps.SetFloat(ShP._Glow, power);
      nozzleGlow.SetPropertyBlock(_nozzleProps);
      var em = particles.emission;
      em.rateOverDistanceMultiplier = power * 100;
      // Stretches the model along z from 1 down to squish: at power 1 with squish 0.8 the depth is
      // 0.8.
      scaler.localScale = new Vector3(1, 1, Mathf.Lerp(1, squish, _power));
    }

    void Update() {
      // Once Remove has run, the exit tweens own the container. Writing its position and rotation
      // here would fight them.
      if (!_removed) {
        // More power pulls the tug closer to the node. At power 0 it settles at a gap of 0.15, at
        // power 1 at 0.07.
        _distance = _distance.DtLerp(Mathf.Lerp(0.15f, 0.07f, _power), 0.9f);
        _currentOrientation = _currentOrientation.DtSlerpAndSnap(_targetOrientation, slerpSpeed);
        var pos = _currentOrientation * Vector3.forward * (_nodeView.ObjectRadius + _distance);
        container.localRotation = _currentOrientation;
        container.localPosition = pos;
      }
    }

    Tween AnimateIn() {
      var scale = 0.6f * _nodeView.ObjectRadius;
      return container.DoScaleIn(scale).SetEase(Tweening.OutOvershoot(0.2f));
    }

    (Tween, float) AnimateOut() {
      // A stronger tug waits longer before leaving. At power 1 the delay is 0.5 s, at power 0 it
      // leaves at once.
      var delay = _power * 0.5f;
      // Flies out to 1.9 node radii along the current facing, nudged by up to 0.1 in a random
      // direction.
      var pos = _currentOrientation * Vector3.forward * _nodeView.ObjectRadius * 1.9f;
      pos += Randomness.PointOnUnitSphere() * 0.1f;

      container.DOLocalMove(pos, 1.2f, false).SetEase(Ease.OutCirc).SetDelay(delay);
      container.DOBlendableRotateBy(new Vector3(
        Float(15, 30),
        Float(15, 30),
        Float(15, 30)
        ), 1.2f, RotateMode.Fast).SetDelay(delay);
      // The scale-out starts 0.2 s after the move and tumble and lasts 1 s. The tuple carries the
      // delay so Remove can size its wait tween.
      return (container.DoScale(0, 1).SetEase(Ease.OutSine).SetDelay(0.2f + delay), delay);
    }
  }
}
