/*
 * Spins a pylon about its local Y axis and colours its glow rings by whether the structure's
 * custom data has a "host" entry. OnMount sets the glow directly and primes the _hosted latch, so
 * the first UpdateView sees no change. Later changes in host status tween the emission colour over
 * 0.15 seconds.
 */
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructurePylon : View<Structure>
	{
		static readonly int EmissionP = Shader.PropertyToID("_EmissionColor");
		
		public Transform rotator;
		public float spinSpeed = 15;
		public MeshRenderer[] glowRingRenderers;
		[ColorUsage(hdr: true, showAlpha: false)]
		public Color hostedGlowColor;
		[ColorUsage(hdr: true, showAlpha: false)]
		public Color unhostedGlowColor;

		private float _rotation;
		private Latch<bool> _hosted = false;
		private MaterialPropertyBlock _props;

		protected override void OnMount()
		{
			// A random starting angle keeps neighbouring pylons from turning in step.
			_rotation = Randomness.Float(0, 360);
			rotator.localRotation = Quaternion.Euler(0, _rotation, 0);
			_props = new MaterialPropertyBlock();
			_hosted = IsHosted();
			_props.SetVector(EmissionP, IsHosted() ? hostedGlowColor : unhostedGlowColor);
			foreach (MeshRenderer r in glowRingRenderers)
			{
				r.SetPropertyBlock(_props);
			}
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			UpdateView();
		}

		private bool IsHosted() => Target.CustomData.Has("host");

		private void UpdateView()
		{
			if (_hosted.WasNot(IsHosted()))
			{
				Vector4 glowColor = IsHosted() ? hostedGlowColor : unhostedGlowColor;
				foreach (MeshRenderer r in glowRingRenderers)
				{
					r.DoPropertyBlock(_props, EmissionP, glowColor, 0.15f);
				}
			}
		}

		private void Update()
		{
			// spinSpeed is in degrees per second; at the default of 15, a full turn takes 24
			// seconds.
			_rotation += Time.deltaTime * spinSpeed;
			rotator.localRotation = Quaternion.Euler(0, _rotation, 0);
		}
	}
}
