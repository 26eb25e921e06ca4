/*
 * Pooled view for a PulseExplosion. It places a glow at the model's location and shrinks it by 25%
 * per frame. Below 0.001 it discards the model, whose OnDiscard returns this view to the pool. At
 * size 5 that takes about 30 frames.
 */
using Meve.Randomizing;
using Meve.Worlds.Views;
using Slipways.General.ViewPools;
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class VPulseExplosion : View<PulseExplosion>, IPoolable
	{
		public ViewPool Pool { get; set; }
		GameObject IPoolable.gameObject => gameObject;

		public MeshRenderer glowR;
		private MaterialPropertyBlock _glowProps;
		private float _glowSize;
		
		protected override void OnInitialize()
		{
			transform.position = Target.Location;
			_glowProps = new MaterialPropertyBlock();
			_glowProps.SetColor("_Tint", Target.Color);
			_glowSize = Target.Size;
			UpdateView();
		}

		void Update()
		{
			_glowSize *= 0.75f;
			if (_glowSize < 0.001f)
			{
				Target.Discard();
			}
			UpdateView();
		}

		private void UpdateView()
		{
			_glowProps.SetFloat("_Thickness", _glowSize);
			glowR.SetPropertyBlock(_glowProps);
		}
	}
}
