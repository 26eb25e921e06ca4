/*
 * Renders the zoomed planet. On initialization it starts at the map planet view's position and
 * spin angle, spawns the generated closeup meshes under planetTransform, and then spins them each
 * frame. SyncTo hands the spin angle back to the map view. A ProjectBuilt animation plays a sound,
 * a blue glow that fades on every renderer, and particles. Discarding passes the renderers' shared
 * materials to the collector.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using NaughtyAttributes;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Generation;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Planets.Views;
using UnityEngine;

namespace Slipways.Main.Zooms.Planets.Views
{
	public class VZoomedPlanet : View<ZoomedPlanet>
	{
		private static readonly int
			GlowP = Shader.PropertyToID("_Glow");
            
		public Transform planetTransform;
		public DVGenerationSupport generationSupport;
		public float spinSpeed = 5f;
		public ParticleSystem changeParticles;
		public float SpinAngle { get; set; }

		private MeshRenderer[] _renderers;
		private MaterialPropertyBlock _props;
		
		protected override void OnInitialize()
		{
			var planetView = Target.Planet.View<VPlanet>();
			transform.position = planetView.transform.position;
			SpinAngle = planetView.SpinAngle;

			ApplyGenerated();
			AnimationEvents.Animate(this, "ProjectBuilt", AnimateProjectBuilt);
		}

		public void ApplyGenerated()
		{
			IEnumerable<MeshRenderer> spawned;
			
			// Earlier visuals are destroyed first, so calling ApplyGenerated again replaces the
			// meshes rather than duplicating them.
			if (_renderers != null)
			{
				foreach (var s in _renderers)
					Destroy(s.gameObject);
				_renderers = null;
			}
			
			spawned = Target.Planet.GenerationInfo.data
				.SpawnCloseupVisuals(generationSupport, planetTransform);
			
			_renderers = spawned.ToArray();
		}

		protected override Pollable OnDiscard()
		{
			foreach (var r in _renderers)
				G.Collector.Collect(r.sharedMaterial, 300);
			return null;
		}

		public void SyncTo(VPlanet planet)
		{
			planet.SpinAngle = SpinAngle;
		}

		private void Update()
		{
			SpinAngle += spinSpeed * Time.deltaTime;
			// The angle grows by spinSpeed per second, 5 by default, and is turned into a rotation
			// by PlanetViews.
			planetTransform.rotation = PlanetViews.RotationFromAngle(SpinAngle);
		}

		/// <summary>
		/// NaughtyAttributes' Button lets the effect be played from the inspector.
		/// </summary>
		[Button]
		private void AnimateProjectBuilt()
		{
			G.Audio.Play(SoundCue.ProjectBuilt);
			AnimateChange();
		}

		private void AnimateChange()
		{
			// One property block is created lazily and shared by all renderers and their tweens.
			_props = _props ?? new MaterialPropertyBlock();

			foreach (var r in _renderers)
			{
				// The glow colour is (0.3, 0.75, 1.95), applied at full strength before the tween
				// starts.
				Vector3 glowColor = new Vector3(0.2f, 0.5f, 1.3f) * 1.5f;
				_props.SetVector(GlowP, glowColor);
				r.SetPropertyBlock(_props);
				
				var glow = 2f;
				// The value eases from 2 to 0 over one second, and Min(1, v) holds full glow until
				// it drops below 1; at v 0.5 the glow is half the colour.
				DOTween.To(
					() => glow,
					v =>
					{
						glow = v;
						_props.SetVector(GlowP, Mathf.Min(1, v) * glowColor);
						r.SetPropertyBlock(_props);
					},
					0,
					1
				).SetEase(Ease.OutSine);
			}

			changeParticles.Play();
		}
	}
}
