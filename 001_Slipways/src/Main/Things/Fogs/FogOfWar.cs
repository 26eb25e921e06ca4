/*
 * Keeps a 2048×2048 one-byte GPU mask of where fog remains, with high values meaning fog, and a
 * CPU copy of it that answers point and line queries. Fog removers are drawn into the mask by
 * DiscoverRegion in three ways: at once, as one growing animated circle with a DiscoveryRing, or
 * by AnimateAll, which regrows every remover together when probe constants change. Each drawing
 * pass ends with an asynchronous readback into the CPU texture, and IsUpToDate compares the time
 * of the last finished readback with the last operation time. Animations are stored with the
 * command that caused them, so undoing that command kills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Slipways.General.Timing;
using Slipways.Main.Commands;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using Slipways.Rendering.Generators;
using Slipways.Rendering.Meshes;
using UnityEngine;
using UnityEngine.Rendering;
using Task = System.Threading.Tasks.Task;

namespace Slipways.Main.Things.Fogs
{
		/// <summary>
		/// This controller controls the fog of war and the information system that is based on it. 
		/// </summary>
		[SpawnsView(typeof(VFogOfWar), fromPersistence:true)]
		public class FogOfWar : Model
		{
				/// <summary>
				/// Rebuild and AnimateAll skip these removers. ForceRebuild and direct
				/// ImmediateDiscover calls do not check this set.
				/// </summary>
				private HashSet<IFogRemover> _suppressed = new();
				
				/// <summary>
				/// World units covered by the mask: a world point p maps to uv 0.5 + p/238, so each
				/// axis spans -119 to 119.
				/// </summary>
				public const float MaskScale = 238f;
		
				public Texture Mask => _maskTexture;
				
				public float Size => MaskScale;
				
				private RenderTexture _maskTexture;
				/// <summary>
				/// CPU copy of the mask, sampled by LevelAt; it only changes when a readback
				/// completes.
				/// </summary>
				private Texture2D _cpuTexture;
				/// <summary>
				/// Half a texel in UV (1/4096 for the 2048-wide mask), subtracted in LevelAt before
				/// bilinear sampling.
				/// </summary>
				private Vector2 _uvCorrection;

				private Mesh _circleMesh;

				/// <summary>
				/// AnimatedDiscover can set this into the future, so IsUpToDate stays false until
				/// the readback that follows the animation.
				/// </summary>
				private volatile float _lastOperationTime;
				private volatile float _lastCompletedReadbackTime;

				/// <summary>
				/// Divided by the drawn radius in DiscoverRegion, so small circles get relatively
				/// softer edges within the clamp.
				/// </summary>
				private const float BaseSmoothing = 0.6f;
				private const float BaseAngularSmoothing = 0.55f;

				private const float AnimationDuration = 0.9f;

				/// <summary>
				/// Holds running discovery tweens and their rings, so StopAnimations can find the
				/// ones belonging to an undone command.
				/// </summary>
				private List<OngoingAnimation> _ongoingAnimations = new();

				public bool IsUpToDate => _lastCompletedReadbackTime >= _lastOperationTime;

				protected override void OnInitialize()
				{
						_maskTexture = CreateAndClearMask();
		
						var outerRadiusUV = 2f / MaskScale;
						
						// One shared quad is used for every circle that DiscoverRegion draws.
						_circleMesh = MeshGeneration.GenerateXYQuad(MeshGeneration.BorrowMesh("DiscoveryCircle", this), outerRadiusUV, outerRadiusUV, true);
		
						var programConstants = World!.Only<ConstantRegistry>();
						var commandIssuer = World!.Only<CommandIssuer>();
						
						// A change to either probe constant regrows all removers from zero.
						programConstants.ListenTo<ConstantRegistry>(ConstantRegistry.Events.ConstantChanged("probe.range"), AnimateAll, this);
						programConstants.ListenTo<ConstantRegistry>(ConstantRegistry.Events.ConstantChanged("probe.radius"), AnimateAll, this);
						// An undo kills only the animations tied to the command being undone.
						commandIssuer.ListenTo<CommandIssuer.UndoData>(CommandIssuer.Events.UndoStarted, StopAnimations, this);
				}

				private unsafe RenderTexture CreateAndClearMask()
				{
						_maskTexture = new RenderTexture(2048, 2048, 0, RenderTextureFormat.R8);
						_maskTexture.Create();

						var format = TextureGeneration.MatchingTextureFormat(RenderTextureFormat.R8);
						_cpuTexture = new Texture2D(2048, 2048, format, false);
						// The CPU copy starts filled with 0xff, full fog, so queries made before
						// the first readback report fog everywhere.
						var initialArray = new NativeArray<byte>(2048 * 2048, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
						UnsafeUtility.MemSet(initialArray.GetUnsafePtr(), 0xff, 2048 * 2048);
						_cpuTexture.SetPixelData(initialArray, 0);
						_cpuTexture.Apply();

						_uvCorrection = Vector2.one / (2 * _maskTexture.width);
						
						// The GPU mask is cleared to white to match the CPU copy.
						ClearMask();
						return _maskTexture;
				}
				
				private void ClearMask()
				{
						RenderTexture.active = _maskTexture;
						GL.Clear(false, true, Color.white);
						RenderTexture.active = null;
				}

				public static float GetDefaultRange(World world)
				{
						var programConstants = world.Only<ConstantRegistry>();
						// For example, probe.range 10 and probe.radius 5 give 10 + 5 × 1.17 =
						// 15.85; with fog.discovery 1.2 the range is 19.02.
						var baseRange = programConstants.Distance("probe.range") + programConstants.Distance("probe.radius") * 1.17f;
						
						return programConstants.Float("fog.discovery") * baseRange;
				}

				/// <summary>
				/// Rebuilds the fog of war based on all the fog removers. This is an expensive operation.
				/// </summary>
				public void Rebuild()
				{
						// Clearing first and redrawing every non-suppressed remover is the only
						// way a suppressed remover's area turns back into fog, because drawing
						// only ever removes fog. The draws skip their own readbacks, so only one
						// readback is done at the end.
						ClearMask();
						foreach (var fogRemover in World!.All<IFogRemover>())
						{
								if (_suppressed.Contains(fogRemover))
										continue;
								
								ImmediateDiscover(fogRemover, true);
						}
						
						PerformReadback();
				}

				/// <summary>
				/// Unlike Rebuild it ignores suppression, and it returns the readback as a tracked
				/// task that does not pass the dodge flag.
				/// </summary>
				public TaskInProgress ForceRebuild()
				{
						ClearMask();
						foreach (var fogRemover in World!.All<IFogRemover>())
								ImmediateDiscover(fogRemover, true);							
						return this.AddElement(new TaskInProgress(PerformHardReadback()));
				}

				/// <summary>
				/// When changes to the fog controllers occur, this function will animate all of them at once.
				/// </summary>
				public void AnimateAll()
				{
						var causedBy = World!.Only<CommandIssuer>().LastExplicitCommand;
						var size = 0f;
						var removers = World!.All<IFogRemover>().ToList();

						// Any earlier AnimateAll tween, tagged with this id, is killed so only one
						// group growth runs at a time.
						DOTween.Kill(this);
						// Each tween step redraws every remover at its full radius times the eased
						// size, using the list taken when the call began. For example, at size 0.5
						// a remover of radius 10 is drawn at 5.
						var tween = DOTween.To(() => size, v =>
						{
								size = v;
								foreach (var remover in removers)
								{
										if (_suppressed.Contains(remover))
												continue;
										
										if (remover.DiscoveryRadius > 0f)
												DiscoverRegion(remover, remover.Position, remover.DiscoveryRadius * size, causedBy);
								}
						}, 1f, AnimationDuration).SetEase(Ease.OutCubic).SetId(this);

						tween.OnComplete(() =>
						{
								CompleteAnimation(tween);
								PerformReadback();
						});
						
						_lastOperationTime = Mathf.Max(_lastOperationTime, Time.time);
						
						_ongoingAnimations.Add(new OngoingAnimation
						{
								tween = tween,
								tiedToCommand = causedBy
						});
				}
				
				/// <summary>
				/// Reveals fog caused by this fog remover, immediately. After that, it will read the mask back to the CPU.
				/// </summary>
				/// <param name="skipReadback">If true, the mask is not read back to the CPU.</param>
				public void ImmediateDiscover(IFogRemover remover, bool skipReadback = false) 
				{
						// With radius 0 or less nothing is drawn, the operation time is not
						// changed, and no readback is done.
						var causedBy = World!.Only<CommandIssuer>().LastExplicitCommand;
						var radius = remover.DiscoveryRadius;
						if (radius <= 0.0)
								return;
				
						DiscoverRegion(remover, remover.Position, radius, causedBy);
				
						_lastOperationTime = Mathf.Max(Time.time, _lastOperationTime);

						if (!skipReadback)
								PerformReadback();
				}

				/// <summary>
				/// Reveals fog caused by this fog remover, animated.
				/// </summary>
				public void AnimatedDiscover(IFogRemover remover)
				{
						var causedBy = World!.Only<CommandIssuer>().LastExplicitCommand;
						var center = remover.Position;
						var radius = remover.DiscoveryRadius;
						if (radius <= 0.0)
								return;
						
						var size = 0f;

						var ring = World!.Add(new DiscoveryRing(center, radius));
						
						// The circle and the ring's radius grow together from 0 to the full radius
						// with an OutCubic ease over 0.9 s.
						var tween = DOTween.To(() => size, v =>
						{
								size = v;
								DiscoverRegion(remover, center, radius * size, causedBy);

								ring.CurrentRadius = radius * size;
						}, 1f, AnimationDuration).SetEase(Ease.OutCubic);

						// The end time is pushed past the growth. For example, a start at t=10
						// sets 11.3, and the readback only starts after the growth and the 0.8 s
						// interval, at about 11.7, so IsUpToDate stays false until then.
						_lastOperationTime = Mathf.Max(Time.time + AnimationDuration + 0.4f, _lastOperationTime);

						// The ring stays alive for 0.8 s after the circle reaches full size. Only
						// then is it discarded and the mask read back.
						var finalTween = DOTween.Sequence().Append(tween).AppendInterval(0.8f);
						
						finalTween.OnComplete(() =>
						{
								ring.Discard();
								PerformReadback();
								CompleteAnimation(finalTween);
						});
						
						_ongoingAnimations.Add(new OngoingAnimation
						{
								ring = ring,
								tween = finalTween,
								tiedToCommand = causedBy
						});
				}

				public void Suppress(IFogRemover remover)
				{
						_suppressed.Add(remover);
						// A full rebuild is needed, because the mask cannot give back fog for a
						// single remover.
						Rebuild();
				}
				
				public void Unsuppress(IFogRemover remover)
				{
						_suppressed.Remove(remover);
						AnimatedDiscover(remover);
				}

				private void StopAnimations(CommandIssuer.UndoData undoData)
				{
						// This pulls back an operation time that AnimatedDiscover set into the
						// future, so killed animations do not keep IsUpToDate false.
						_lastOperationTime = Mathf.Min(Time.time, _lastOperationTime);
						
						// The matches are copied to an array because entries are removed from the
						// list inside the loop.
						foreach (var animation in _ongoingAnimations.Where(a => a.tiedToCommand == undoData.command).ToArray())
						{
								if (animation.ring != null && !animation.ring.WasDiscarded)
										animation.ring.Discard();
								// Killing a tween this way does not run its OnComplete, so the
								// ring is discarded here and no readback is queued.
								animation.tween?.Kill();
								_ongoingAnimations.Remove(animation);
						}
				}

				private void CompleteAnimation(Tween tween)
				{
						_ongoingAnimations.RemoveAll(a => a.tween == tween);
				}

				public float LevelAt(Vector2 point)
				{
						// The world origin maps to uv (0.5, 0.5). A point at x = 119 maps to uv.x
						// = 1.0 and falls in the edge band below, which always reports full fog.
						var uv = Vector2.one / 2f + point / MaskScale;

						if (uv.x <= 0.005f || uv.y <= 0.005f || uv.x >= 0.995f || uv.y >= 0.995f)
								return 1f;
						
						uv -= _uvCorrection;
						return _cpuTexture.GetPixelBilinear(uv.x, uv.y).r;
				}

				public bool PresentAt(Vector2 point)
				{
						return LevelAt(point) > 0.9f;
				}

				private const float SamplingStep = 0.1f;

				public bool CrossedByLine(Vector2 startPoint, Vector2 endPoint)
				{
						// Only interior points are tested, not the endpoints. For a length of 2.55
						// there are 25 samples with a step of 0.102, and 24 points are tested. A
						// line shorter than 0.1 gives 0 samples, so the loop does not run and the
						// result is false.
						var samples = Mathf.FloorToInt((endPoint - startPoint).magnitude / SamplingStep);
						var step = (endPoint - startPoint) / samples;
						var testPoint = startPoint + step;
						for (var i = 1; i <= samples - 1; i++)
						{
								if (PresentAt(testPoint))
										return true;

								testPoint += step;
						}
						return false;
				}

				private void DiscoverRegion(IFogRemover remover, Vector2 center, float radius, ICommand? responsibleCommand)
				{
						var uv = Vector2.one / 2f + center / MaskScale;

						var view = (VFogOfWar)MainView!;
						var material = remover.ConfigureAndReturnShapingMaterial() ?? view.discoveryCircleMaterial;
						// Radius 3 gives smoothing 0.2 and angular smoothing about 0.183. Radius 1
						// gives 0.6 and 0.55, which the clamps cut to 0.5 and 0.4.
						var smoothing = Mathf.Clamp(BaseSmoothing / radius, 0f, 0.5f);
						var angularSmoothing = Mathf.Clamp(BaseAngularSmoothing / radius, 0f, 0.4f);
						// These values are written to the material before the draw, so each circle
						// is drawn with the settings for its own radius.
						material.SetFloat("_Smoothing", smoothing);
						material.SetFloat("_AngularSmoothing", angularSmoothing);
						
						var rectangle = new TextureSprite()
						{
								center = uv, size = Vector2.one * radius
						};
				
						TextureDrawing.RenderSpriteToTexture(_maskTexture, _circleMesh, material, rectangle);
						
						// Each drawn radius, including every step of an animation, is also passed
						// to the Map together with the command that caused it.
						World!.Only<Map>().DiscoverSignals(remover, center, radius, responsibleCommand);
				}

				/// <summary>
				/// This runs without being awaited by its callers, so the finish time is only
				/// recorded when the copy completes.
				/// </summary>
				private async void PerformReadback()
				{
						await TextureGeneration.CopyToCPUTexture(_maskTexture, _cpuTexture, dodgeIfCopyAlreadyThere:true);
						_lastCompletedReadbackTime = Time.time;
				}

				private async Task PerformHardReadback()
				{
						await TextureGeneration.CopyToCPUTexture(_maskTexture, _cpuTexture);
						_lastCompletedReadbackTime = Time.time;
				}


				/// <summary>
				/// Links a tween, and its ring if there is one, to the command that was last issued
				/// when the tween started.
				/// </summary>
				private class OngoingAnimation
				{
						public Tween tween;
						public DiscoveryRing? ring;
						public ICommand? tiedToCommand;
				}
		}
}
