/*
 * Holds the blend between an old camera a and a new camera b as a CameraBlendState, and every
 * change goes through SetBlendState so the view updates at once. FadeTo tweens the blend factor
 * from 0 to 1, MotionSafeCutTo fades b in over a darkened start and brightens it at the end, and
 * CutTo switches at once. Each of them first kills and completes any tween tagged with this
 * blender.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Blending
{
		/// <summary>
		/// This class handles blending between cameras. It is mainly relevant when zooming.
		/// </summary>
		[SpawnsView(typeof(VCameraBlender), fromPersistence: true)]
		[Transient]
		public class CameraBlender : Model
		{
				public CameraBlendState BlendState { get; private set; }
				
				public CameraBlender(Camera primaryCamera)
				{
						BlendState = new CameraBlendState()
						{
								a = null, b = primaryCamera, blendFactor = 1f
						};
				}

				public Tween FadeTo(Camera newCamera, float duration)
				{
						// We don't really want to have multiple blends running anyway.

						DOTween.Kill(this, true);
						
						// The current camera becomes the old one, and the blend restarts from 0.
						SetBlendState(new CameraBlendState()
						{
								a = BlendState.b, 
								b = newCamera, 
								blendFactor = 0f, 
								bBrightness = 1f
						});

						return DOTween.To(() => BlendState.blendFactor, v => SetBlendState(BlendState.WithFactorChanged(v)), 1f, duration).SetId(this);
						
				}
				
				public Tween MotionSafeCutTo(Camera newCamera, float duration)
				{
						DOTween.Kill(this, true);
						
						SetBlendState(new CameraBlendState()
						{
								a = BlendState.b, 
								b = newCamera, 
								blendFactor = 0f, 
								bBrightness = 1f
						});

						var transition = 0f;
						return DOTween.To(() => transition, v =>
						{
								transition = v;
								
								var newState = BlendState;
								// Over the first 20% the factor rises to 0.999 while b stays
								// black; over the last 20% b brightens. For example, transition
								// 0.1 gives factor 0.4995 and brightness 0, transition 0.9 gives
								// 0.999 and 0.5, and only transition 1 gives factor 1 and
								// brightness 1.
								newState.bBrightness = Mathf.Clamp01(1f - (1f - transition) / 0.2f);
								// The 0.999 cap keeps the factor below 1 until the end, so the
								// view keeps a as the on-screen camera and shows b through the
								// overlay.
								newState.blendFactor = Mathf.Clamp01(transition / 0.2f) * 0.999f;
								if (transition == 1f)
										newState.blendFactor = 1f;
								
								SetBlendState(newState);
						}, 1f, duration);
								
				}
				
				public void CutTo(Camera newCamera)
				{
						// We don't really want to have multiple blends running anyway.
						DOTween.Kill(this, true);
						
						SetBlendState(new CameraBlendState()
						{
								a = BlendState.b, 
								b = newCamera, 
								blendFactor = 1f
						});
				}

				private VCameraBlender View => (VCameraBlender)MainView!;

				private void SetBlendState(CameraBlendState bs)
				{
						BlendState = bs;
						View.UpdateBlend();
				}
		}

		public struct CameraBlendState
		{
				/// <summary>
				/// The old camera. Can be null.
				/// </summary>
				public Camera a;
				
				/// <summary>
				/// The new camera. May not be null.
				/// </summary>
				public Camera b;
				
				/// <summary>
				/// Gray level multiplied into the overlay image that shows the secondary camera.
				/// </summary>
				public float bBrightness;

				/// <summary>
				/// Runs from 0 to 1; at 1, b becomes the camera drawn directly to the screen.
				/// </summary>
				public float blendFactor;

				public CameraBlendState WithFactorChanged(float to)
				{
						return new CameraBlendState() { a = a, b = b, bBrightness = bBrightness, blendFactor = to };
				}
		}
}
