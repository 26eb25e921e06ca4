/*
 * Keeps the main camera's intended state: target position, zoom level, base offset and field of
 * view. DesiredPosition turns that state into a CameraPosition each time it is asked. Moves, jumps
 * and zoom steps only change this state. A non-silent undo jumps the target to the undone
 * command's location. Zoom levels index a static table of zoom factors built once.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.Main.Commands;
using Slipways.General.Maths;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Control
{
		/// <summary>
		/// This class handles the position and attributes of the main camera *state*.
		/// It does not move the camera itself. So be aware that the CameraService also does not reflect the actual state of the camera.
		/// </summary>
		public class MainCameraController : Element<GameCamera>, ICameraController
		{
				[Saved] public Vector3 BaseOffset { get; private set; }
				[Saved] public float FOV { get; private set; }
				
				[Saved] public int ZoomLevel { get; private set; }
				
				/// <summary>
				/// ZoomLevel is always a key of ZoomFactors, because ZoomBy only steps onto
				/// existing keys.
				/// </summary>
				public float ZoomFactor => ZoomFactors[ZoomLevel];
				
				[Saved] public Vector3 TargetPosition { get; private set; } = Vector3.zero;
				
				/// <summary>
				/// JumpTo sets this to 1.4 and DesiredPosition takes away the elapsed frame time
				/// from it. It is then clamped to 0..1, which lowers the focus resistance for a
				/// short time after a jump.
				/// </summary>
				private float JumpFactor { get; set; }

				private MainCameraController() {}
				
				public MainCameraController(Vector3 baseOffset, float fov)
				{
						BaseOffset = baseOffset;
						FOV = fov;
				}
				
				protected override void OnInitialize()
				{
						World.EventSystem.ListenTo<CommandIssuer.UndoData>(EventSelector.AllThings(), CommandIssuer.Events.UndoStarted, this, WhenUndone);
				}

				public CameraPosition DesiredPosition()
				{
						// Maps the ratio of EffectiveZoom to ZoomFactor from 0.99–1 onto 0–1. For
						// example, a ratio of 0.995 gives 0.5, and any ratio below 0.99 gives 0.
						var closeupness = Mathf.Clamp01(Mathf.InverseLerp(0.99f, 1f, ParentModel!.EffectiveZoom / ZoomFactor));
						
						JumpFactor = Mathf.Clamp01(JumpFactor - Time.deltaTime);
						
						// The focus resistance goes from 0.88 toward 0.5 as closeupness rises and
						// falls back as JumpFactor rises.
						return new CameraPosition
						{
								focusOn = TargetPosition,
								offset = BaseOffset * ZoomFactor,
								fov = new LerpTarget<float>(FOV, 0.9f),
								focusResistance = Mathf.Lerp(0.88f, 0.5f, closeupness - JumpFactor),
								offsetResistance = 0.85f
						};
				}

				public int Priority => 0;

				public void WhenUndone(CommandIssuer.UndoData undo)
				{
						// Silent undos leave the camera where it is.
						if (undo.type == UndoType.Silent)
								return;

						if (undo.command.RelevantLocation is { } position)
								JumpTo(position);
				}
				
				public void JumpTo(Vector3 position)
				{
						TargetPosition = position;
						JumpFactor = 1.4f;
				}

				public void MoveBy(Vector3 delta)
				{
						TargetPosition += delta;
				}
				
				public void ZoomBy(int zoom)
				{
						var sign = (int) Mathf.Sign(zoom);
						// Zoom moves one level at a time and stops at the first missing level, so
						// requests past the table's end stop at its edge. TriggerChange runs even
						// when the level did not change.
						while (zoom != 0)
						{
								if (!ZoomFactors.ContainsKey(ZoomLevel + sign))
										break;

								ZoomLevel += sign;
								zoom -= sign;
						}

						TriggerChange();
				}
				
				public void ZoomTo(int zoom)
				{
						ZoomBy(zoom - ZoomLevel);
				}

				public void EnterFocus(View owner, IPositionedModel focused) 
				{
						// The focus target lies only 8% of the way from the current target to the
						// focused model.
						var target = Vector3.Lerp(TargetPosition, focused.Position, 0.08f);
						World!.Add(new CameraFocus(target, this, owner));
				}

				/// <summary>
				/// Keeps the camera target within the scrolling limits for the current zoom.
				/// </summary>
				public void KeepInBounds()
				{
						var possibleLimits = World.Any<ScrollingLimits>()?.GetLimits(ZoomFactor);
						
						if (possibleLimits is {} limits)
						{
								var target = TargetPosition;
								target.x = Mathf.Clamp(target.x, limits.xMin, limits.xMax);
								target.y = Mathf.Clamp(target.y, limits.yMin, limits.yMax);
								// The target moves only when it lies outside the limits, and then
								// only part of the way per call, snapping once it is close enough.
								if (target != TargetPosition)
										TargetPosition = Lerps.DtLerpAndSnap(TargetPosition, target, 0.75f, 0.0001f);
						}
				}
				
				/// <summary>
				/// Level 0 is 1.0. Positive levels run up to at most 2.95 and negative levels down
				/// to at least 0.75.
				/// </summary>
				public static readonly Dictionary<int, float> ZoomFactors = GenerateZoomFactors(0.75f, 2.95f, 0.075f);
				
				
				private static Dictionary<int, float> GenerateZoomFactors(float minZoom, float maxZoom, float baseStep)
				{
						var levels = new Dictionary<int, float>();
						levels[0] = 1f;
			
						var zoomFactor = 1f;
						var currentLevel = 0;
						while (true)
						{
								// The step is 0.075 × 2^(0.1·level), so steps grow going up. Level
								// 1 is 1.075, and level 2 is about 1.075 + 0.0804 = 1.155.
								var step = baseStep * Mathf.Pow(0.5f, -currentLevel * 0.1f);
								currentLevel += 1;
								zoomFactor += step;
								if (zoomFactor > maxZoom)
										break;
				
								levels[currentLevel] = zoomFactor;
						}
			
			
						currentLevel = 0;
						zoomFactor = 1f;
						while (true)
						{
								// Here the level is 0 or negative, so the steps shrink going down.
								// Level -1 is 0.925, and level -2 is about 0.925 − 0.070 = 0.855.
								var step = baseStep * Mathf.Pow(0.5f, -currentLevel * 0.1f);
								currentLevel -= 1;
								zoomFactor -= step;
								if (zoomFactor < minZoom)
										break;
				
								levels[currentLevel] = zoomFactor;
						}

						return levels;
				}	
		}	
}
