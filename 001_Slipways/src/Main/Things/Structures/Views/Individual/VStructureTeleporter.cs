/*
 * Turns a teleporter on when its custom data names a paired structure: it aims the orienter at the
 * partner and spins up rings, particles and the gate nexus. Without a partner, it turns back to
 * face up and powers down. UpdateView starts a transition only when the latched on state changes.
 * AnimateTransition slerps the orientation over 0.8 seconds and tweens power over 0.8 seconds
 * after a 0.2-second delay. ApplyPower is the single place where power reaches the visuals.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureTeleporter : View<Structure>
	{
		public Transform orienter;
		public Transform[] rings;
		public ParticleSystem particles;
		public DVGateNexus nexus;
		public float ringSpeed = 120;

		private Latch<bool> _turnedOn = false;
		private float _power;
		private float _rotation;
		private Quaternion _previousLook;
		private Quaternion _targetLook;
		private float _referenceEmission;

		protected override void OnMount()
		{
			var emission = particles.emission;
			// The particles' authored emission rate is saved before it is zeroed, so ApplyPower
			// can scale it back up.
			_referenceEmission = emission.rateOverTimeMultiplier;
			emission.rateOverTimeMultiplier = 0;
			ApplyPower(0);
			UpdateView();
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
		}

		private void UpdateView()
		{
			Structure paired = PairedTeleporter(Target);
			bool turnedOn = paired != null;
			if (_turnedOn.WasNot(turnedOn))
			{
				_previousLook = orienter.localRotation;
				// The turn restarts from the current orientation, so a reversal mid-animation does
				// not jump.
				_rotation = 0;
				_targetLook = turnedOn
					? Quaternions.SafeLook(paired.Position - Target.Position, Vector3.back)
					: Quaternions.SafeLook(Vector2.up, Vector3.back);
				AnimateTransition(turnedOn ? 1 : 0);
			}
		}

		private void Update()
		{
			float deg = _power * ringSpeed * Time.deltaTime;
			foreach (Transform transform in rings)
			{
				transform.Rotate(Vector3.back, deg, Space.Self);
				// Flipping the sign makes alternating rings spin in opposite directions.
				deg = -deg;
			}
		}

		private void AnimateTransition(float targetPower)
		{
			// Tweens are tagged with this view as their id, so killing them lets a new transition
			// take over from the current values.
			DOTween.Kill(this, complete: false);
			DOTween.To(() => _rotation, ApplyRotation, 1, 0.8f).SetEase(Ease.InOutQuad).SetId(this);
			DOTween.To(() => _power, ApplyPower, targetPower, 0.8f).SetEase(Ease.InOutSine).SetDelay(0.2f).SetId(this);
		}

		private void ApplyRotation(float rotation)
		{
			_rotation = rotation;
			orienter.localRotation = Quaternion.Slerp(_previousLook, _targetLook, _rotation);
		}

		private void ApplyPower(float power)
		{
			_power = power;
			bool toggle = power > 0;
			if (toggle != particles.gameObject.activeSelf)
			{
				particles.gameObject.SetActive(toggle);
			}
			var emission = particles.emission;
			emission.rateOverTimeMultiplier = _power * _referenceEmission;
			// Nexus size runs from 0.25 at no power to 1 at full power; at 0.5 power it is 0.625.
			nexus.sizeFactor = Mathf.Lerp(0.25f, 1f, _power);
		}

		private Structure PairedTeleporter(Structure teleporter) => teleporter.CustomData.GetAsOrDefault<Structure>("paired");
	}
}
