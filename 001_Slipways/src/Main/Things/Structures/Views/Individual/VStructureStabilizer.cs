/*
 * Lights a stabilizer's glow ring once the structure has any level and darkens it at level zero.
 * The target glow is read from the shared material's emission at mount, and the ring starts dark
 * through a property block. Each crossing of level zero tweens the emission over 0.6 seconds.
 */
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.Main.Things.Structures;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual
{
	public class VStructureStabilizer : View<Structure>
	{
		static readonly int EmissionP = Shader.PropertyToID("_EmissionColor");
		
		public MeshRenderer glowRingRenderer;

		private Vector4 _referenceGlow;
		private Latch<bool> _glowing;
		private MaterialPropertyBlock _props;

		protected override void OnMount()
		{
			_referenceGlow = glowRingRenderer.sharedMaterial.GetVector(EmissionP);
			_props = new MaterialPropertyBlock();
			_props.SetVector(EmissionP, Vector4.zero);
			glowRingRenderer.SetPropertyBlock(_props);
			Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
			UpdateView();
		}

		private void UpdateView()
		{
			bool hasLevels = Target.Level > 0;
			if (_glowing.WasNot(hasLevels))
			{
				// The power-up sound is skipped while a saved world is being restored.
				if (hasLevels && !World.IsRestoring) SoundCue.StructurePowerUp.Play();
				glowRingRenderer.DoPropertyBlock(_props, EmissionP, _referenceGlow * (hasLevels ? 1 : 0), 0.6f);
			}
		}
	}
}
