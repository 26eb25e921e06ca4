/*
 * Shows a camera blend on a canvas layer using a full-screen RawImage backed by a render texture
 * that matches the screen size. UpdateBlend renders the primary camera straight to the screen. It
 * sends the secondary camera into the texture and shows that texture on top with an opacity equal
 * to its share of the blend, tinted by bBrightness.
 */
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.GameCameras.Blending
{
		[ViewImplementsModel(typeof(CameraBlender))]
		public class VCameraBlender : View<CameraBlender>
		{
				public RawImage image;

				private RenderTexture? _renderTexture;

				public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.CameraBlending);

				protected override void OnMount()
				{
						RecreateTexture();
						
						// The texture is rebuilt whenever the screen size changes, so it keeps
						// matching the screen.
						Services.Get<CameraService>().ListenTo<Vector2>(CameraService.Events.ScreenSizeChanged, RecreateTexture, this);
						UpdateBlend();
				}

				protected override Meve.Async.Pollable? OnDiscard()
				{
						Destroy(_renderTexture);
						return null;
				}
				
				private void RecreateTexture()
				{
						var previous = _renderTexture;
						// The new texture is created and assigned before the old one is destroyed,
						// so the image never points at a destroyed texture.
						_renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
						_renderTexture.Create();
						image.texture = _renderTexture;
						if (previous != null)
								Destroy(previous);
				}
				
				// Note: The old camera should be shut down (disabled) at the end of the blend!
				public void UpdateBlend()
				{
						var blendState = Target!.BlendState;
						
						// For example, factor 0.3 makes a the primary and b the secondary, shown
						// at opacity 0.3. Factor 1 makes b the primary and a the secondary at
						// opacity 0, so a is disabled and the image is hidden.
						var primaryCamera = blendState.blendFactor >= 1f ? blendState.b : blendState.a; // note that blendState.a can be null
						var secondaryCamera = primaryCamera == blendState.a ? blendState.b : blendState.a;
						
						var factor = primaryCamera == blendState.a ? blendState.blendFactor : 1f - blendState.blendFactor;
						
						// A null target texture makes the primary camera draw to the screen.
						primaryCamera.targetTexture = null;
						primaryCamera.enabled = true;
						if (secondaryCamera != null)
						{
								if (factor > 0f)
								{
										secondaryCamera.enabled = true;
										secondaryCamera.targetTexture = _renderTexture;
								}
								else
								{
										secondaryCamera.enabled = false;
								}
						}

						var renderImage = secondaryCamera != null && factor > 0f;
						image.gameObject.SetActive(renderImage);
						image.color = new Color(blendState.bBrightness, blendState.bBrightness, blendState.bBrightness, factor);
				}
		}
}
