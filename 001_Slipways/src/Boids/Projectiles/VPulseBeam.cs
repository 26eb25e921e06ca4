/*
 * Pooled view that animates a PulseBeam model after Shoot places and aims it. Each frame it ticks
 * the model's timer and advances the beam head by Speed. The glow and shaft decay each frame. Once
 * the model is inactive, the color fades and the view discards the model and returns itself to the
 * pool. A trigger hit past the grace distance damages the ship and spawns a PulseExplosion. It
 * then ends the beam the same way.
 */
using Meve.Randomizing;
using Meve.Worlds.Views;
using Slipways.General.ViewPools;
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class VPulseBeam : View<PulseBeam>, IPoolable
	{
		public ViewPool Pool { get; set; }
		GameObject IPoolable.gameObject => gameObject;
		
		public MeshRenderer glowR;
		public MeshRenderer shaftR;
		public Transform shaftT;
		public SphereCollider beamCollider;
		
		private float _baseGlowThickness;
		private float _baseShaftLength;
		
		private float _glowThickness;
		private Color _shaftColor;
		private float _shaftOpacity;
		private float _shaftLength;

		private MaterialPropertyBlock _glowProps;
		private MaterialPropertyBlock _shaftProps;
		const float GraceDistance = 0.8f;
		private float _distance;
		
		/// <summary>
		/// Base values are read from the prefab only on the first initialize; later loans reuse
		/// them, since the shaft scale is changed while running.
		/// </summary>
		private bool _firstInitialization = true;
		
		protected override void OnInitialize()
		{
			if (_firstInitialization)
			{
				_baseGlowThickness = glowR.sharedMaterial.GetFloat(Thickness);
				_baseShaftLength = shaftT.localScale.z;
				_glowProps = new MaterialPropertyBlock();
				_shaftProps = new MaterialPropertyBlock();
				_firstInitialization = false;
			}

			// The beam starts with 8× glow thickness and 4× shaft length, and both shrink every
			// frame from there.
			_glowThickness = _baseGlowThickness * 8;
			
			_shaftColor = Target.Color;
			_shaftOpacity = 1;
			_shaftLength = _baseShaftLength * 4;
			_distance = 0;

			UpdateBlocks();
			MoveShaft();
		}
		
		/// <summary>
		/// Places the beam at the muzzle and turns it to face the target point.
		/// </summary>
		public void Shoot(Transform from, Vector3 target)
		{
			var pos = from.position;
			
			transform.position = pos;
			transform.rotation = VBoidShip.FacingFromHeading(target - pos);
		}

		private void Update()
		{
			Target.ElapseTime(Time.deltaTime);
			_distance += Time.deltaTime * Target.Speed;
			
			// Per-frame, not scaled by frame time: the glow halves and the shaft loses 10% each
			// frame.
			_glowThickness *= 0.5f;
			_shaftLength *= 0.9f;

			// After time runs out, the head keeps moving while opacity drops 20% per frame. From 1
			// it falls below 0.001 after 31 frames, since 0.8^31 ≈ 0.00099.
			if (!Target.IsActive)
			{
				_shaftOpacity *= 0.8f;
				if (_shaftOpacity <= 0.001f)
				{
					Target.Discard();
					this.Return();
				}
			}
			
			UpdateBlocks();
			MoveShaft();
		}

		/// <summary>
		/// The shaft trails behind the head. For example, at distance 2 with shaft length 5 it
		/// spans 0..2. At distance 10 it starts at 5 with length 5. The trigger collider sits at
		/// the head.
		/// </summary>
		private void MoveShaft()
		{
			var actualLength = Mathf.Min(_distance, _shaftLength);
			var actualStart = Mathf.Max(0, _distance - _shaftLength);
			
			shaftT.localScale = new Vector3(shaftT.localScale.x, shaftT.localScale.y, actualLength);
			shaftT.localPosition = new Vector3(0, 0, actualStart);
			
			beamCollider.center = new Vector3(0, 0, _distance);
		}
		
		static readonly int Thickness = Shader.PropertyToID("_Thickness");
		static readonly int Tint = Shader.PropertyToID("_Tint");

		private void UpdateBlocks()
		{
			var shaftColorWithAlpha = new Color(_shaftColor.r, _shaftColor.g, _shaftColor.b, _shaftOpacity);
			_glowProps.SetFloat(Thickness, _glowThickness);
			_glowProps.SetColor(Tint, shaftColorWithAlpha);
			_shaftProps.SetColor(Tint, shaftColorWithAlpha);
			glowR.SetPropertyBlock(_glowProps);
			shaftR.SetPropertyBlock(_shaftProps);
		}

		/// <summary>
		/// Hits before the head has traveled 0.8 units are ignored, as are hits after the model has
		/// expired or been discarded; otherwise it damages the ship, spawns an explosion at the
		/// point on the hit collider closest to the shaft, and ends the beam.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if (_distance < GraceDistance) return;
			if (!Target.IsActive || Target.WasDiscarded) return;
			var vship = other.GetComponent<VBoidShip>();
			var closestPoint = other.ClosestPoint(shaftT.position);
			vship.Target.TakeDamage(Target.Damage);
			World.Add(new PulseExplosion(closestPoint, vship, Target.Color, PulseExplosionSize));
			Target.Discard();
			this.Return();
		}

		const float PulseExplosionSize = 5;
	}
}
