/*
 * Pooled explosion effect made of a glow mesh and a smoke mesh, both driven through one material
 * property block. Setup resets sizes and alphas, then precomputes per-frame growth and fade
 * factors from evolutionSpeed. Each frame, Update grows both sizes and fades the alphas once the
 * glow passes half its target size. When the smoke is nearly invisible, it returns itself to the
 * pool.
 */
using Meve.Randomizing;
using Meve.Worlds.Models;
using Slipways.General.ViewPools;
using UnityEngine;

namespace Slipways.Boids.Projectiles
{
	public class DVShipExplosion : MonoBehaviour, IPoolable
	{
		public ViewPool Pool { get; set; }
		GameObject IPoolable.gameObject => gameObject;

		public MeshRenderer glowR;
		public MeshRenderer smokeR;
		private MaterialPropertyBlock _props;

		float _size;
		float _glowSize, _glowAlpha, _glowPinch, _glowRot;
		float _smokeSize, _smokeAlpha, _smokeRot;
		
		float _glowSizeLerp, _smokeSizeLerp;
		float _glowSizeGrowth, _smokeSizeGrowth;
		float _glowAlphaMul, _smokeAlphaMul;

		public void Setup(Vector3 location,
		                  Color color,
		                  float size,
		                  float evolutionSpeed)
		{
			transform.position = location;
			// A fresh block per Setup, so tint and values from an earlier loan do not leak in.
			_props = new MaterialPropertyBlock();
			_props.SetColor("_Tint", color);

			_size = size;
			
			// Random starting rotations between 0 and about 2π radians.
			_glowRot = Randomness.Float(0, 6.28f);
			_smokeRot = Randomness.Float(0, 6.28f);
			_glowSize = _smokeSize = 0;
			_glowAlpha = 3;
			_smokeAlpha = 2.75f;
			_glowPinch = 1;
			// Smoke sits slightly in front of the glow, with up to 0.1 units of random jitter.
			smokeR.transform.localPosition = Vector3.forward * 0.2f + Random.insideUnitSphere * 0.1f;
			
			PrecalculateFactors(evolutionSpeed);
			UpdateView();
		}

		/// <summary>
		/// Per-frame factors, not scaled by frame time. Higher evolutionSpeed means faster change.
		/// For example, at speed 2, glowSizeLerp = 1 − 0.91² ≈ 0.172 and glowAlphaMul = 0.94² ≈
		/// 0.884.
		/// </summary>
		private void PrecalculateFactors(float evolutionSpeed)
		{
			_glowSizeLerp = 1 - Mathf.Pow(0.91f, evolutionSpeed);
			_smokeSizeLerp = 1 - Mathf.Pow(0.94f, evolutionSpeed);
			
			_glowSizeGrowth = 0.01f * evolutionSpeed;
			_smokeSizeGrowth = 0.011f * evolutionSpeed;
			_glowAlphaMul = Mathf.Pow(0.94f, evolutionSpeed);
			_smokeAlphaMul = Mathf.Pow(0.96f, evolutionSpeed);
		}
		
		
		void Update()
		{
			// The glow eases toward _size and also grows linearly by a small amount each frame, so
			// it keeps expanding past _size.
			_glowSize += Mathf.Max(0, _size - _glowSize) * _glowSizeLerp;
			_glowSize += _glowSizeGrowth;
			_smokeSize += Mathf.Max(0, _size - _glowSize) * _smokeSizeLerp;
			_smokeSize += _smokeSizeGrowth;

			// Fading starts only once the glow exceeds half of _size.
			if (_glowSize > _size * 0.5f)
			{
				_glowAlpha *= _glowAlphaMul;
				_smokeAlpha *= _smokeAlphaMul;
			}

			// At speed 1, smoke alpha falls from 2.75 below 0.001 after about 194 fading frames,
			// since 2.75 × 0.96^194 < 0.001.
			if (_smokeAlpha < 0.001f)
			{
				this.Return();
				return;
			}

			// Pinch grows 0.5% per frame.
			_glowPinch *= 1.005f;

			UpdateView();
		}

		/// <summary>
		/// The one block is filled with glow values and applied to the glow renderer, then
		/// thickness, alpha and rotation are overwritten and it is applied to the smoke; tint and
		/// pinch carry over unchanged.
		/// </summary>
		private void UpdateView()
		{
			_props.SetFloat("_Thickness", _glowSize);
			_props.SetFloat("_AlphaFactor", _glowAlpha);
			_props.SetFloat("_Pinch", _glowPinch);
			_props.SetFloat("_Rotation", _glowRot);
			glowR.SetPropertyBlock(_props);
			
			_props.SetFloat("_Thickness", _smokeSize);
			_props.SetFloat("_AlphaFactor", _smokeAlpha);
			_props.SetFloat("_Rotation", _smokeRot);
			smokeR.SetPropertyBlock(_props);
		}
	}
}
