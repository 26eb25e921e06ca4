/*
 * Computes where the end-screen camera should look and how far back it should sit, then answers
 * the camera system's per-frame DesiredPosition queries while the player pans and zooms.
 * CalculateParameters runs once at initialization and seeds FocusPoint and RequiredDistance.
 * MoveBy and ZoomBy change those two values and set _modified, which switches DesiredPosition to
 * lower resistance values. On every query, KeepInBounds first eases FocusPoint back inside the
 * ScrollingLimits for the current zoom.
 */
using Meve.Worlds.Elements;
using Slipways.General.Maths;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.GameCameras.Control;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.Nodes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Endgame {
	/// <summary>
	/// Frames the whole starmap (or the ending's focus point) for the end screen,
	/// while still letting the player pan and zoom.
	/// </summary>
	public class EmpireOverviewCameraController : Element<GameEnd>, ICameraController {
		private static readonly Vector2 CenteringOffset = Vector2.down * 2;

		private const float MinimumZoom = 1;
		private const float MinimumGeneratedZoom = 2;
		private const float MaximumZoom = 14;
		private const float VerticalSpanBase = 7;
		private const float HorizontalSpanBase = 5.625f;
		private bool _modified = false;
		private MainCameraController ParentController { get; set; }
		private Vector3 FocusPoint { get; set; }
		private float RequiredDistance { get; set; }

		protected override void OnInitialize() {
			ParentController = World.Only<MainCameraController>();
			(FocusPoint, RequiredDistance) = CalculateParameters(ParentModel.Result);
		}

		/// <summary>
		/// Uses the ending's FocusOn position at minimum zoom if one is set. Otherwise it frames
		/// every node with Level &gt;= 0 around their average position, with a margin of 2 on each
		/// side. Example: node x values from -10 to 30 give an average of 10 and a half-width of
		/// 22. On a 1920x1080 screen the horizontal span is 1.78 x 5.625 = 10, so the distance is
		/// 2.2. The vertical half-width divided by 7 can raise this, and it never drops below 2.
		/// </summary>
		private (Vector2 focusPoint, float requiredDistance) CalculateParameters(ScenarioEnd endParameters) {
			if (endParameters.FocusOn != null) {
				return (endParameters.FocusOn.Position, MinimumZoom);
			}

			List<INode> nodes = World.All<INode>().Where(n => n.Level >= 0).ToList();
			if (nodes.Count == 0) return (Vector2.zero, MinimumGeneratedZoom);
			Vector2 avg = nodes.Aggregate(Vector2.zero, (sum, n) => sum + n.Position) / nodes.Count;
			// Add the margin
			float mergedMaxDistanceRight = nodes.Max(n => n.Position.x) - avg.x + 2;
			float mergedMaxDistanceLeft = nodes.Min(n => n.Position.x) - avg.x - 2;
			float mergedMaxDistanceUp = nodes.Max(n => n.Position.y) - avg.y + 2;
			float mergedMaxDistanceDown = nodes.Min(n => n.Position.y) - avg.y - 2;
			// Uses the larger side from the average, so the average stays centred and still covers
			// the farther edge.
			float maxDistanceX = Mathf.Max(-mergedMaxDistanceLeft, mergedMaxDistanceRight);
			float maxDistanceY = Mathf.Max(-mergedMaxDistanceDown, mergedMaxDistanceUp);

			float verticalSpan = VerticalSpanBase;
			float horizontalSpan = (float)Screen.width / Screen.height * HorizontalSpanBase;
			float distanceByAvailableV = maxDistanceY / verticalSpan;
			float neededDistanceForOneDimension = Mathf.Max(maxDistanceX / horizontalSpan, distanceByAvailableV);
			neededDistanceForOneDimension = Mathf.Max(neededDistanceForOneDimension, MinimumGeneratedZoom);
			// The returned Vector2 becomes a Vector3 FocusPoint with z = 0, shifted down by
			// CenteringOffset.
			return (avg + CenteringOffset, neededDistanceForOneDimension);
		}

		/// <summary>
		/// KeepInBounds runs before the position is built, so each query can nudge FocusPoint
		/// toward the scroll limits.
		/// </summary>
		public CameraPosition DesiredPosition() {
			KeepInBounds();
			return new() {
				focusOn = FocusPoint,
				focusResistance = _modified ? .5f : .92f,
				offset = ParentController.BaseOffset * RequiredDistance,
				offsetResistance = _modified ? .85f : .92f,
				fov = new(ParentController.FOV, .9f),
			};
		}

		public int Priority => 4;

		public void MoveBy(Vector3 delta) {
			// Ignores near-zero deltas, so idle input does not set _modified.
			if (delta.magnitude < .001f) return;
			FocusPoint += delta;
			_modified = true;
		}

		public void ZoomBy(int zoom) {
			if (zoom == 0) return;
			// Each step scales by 1.1, so zoom = 2 turns a distance of 2 into 2.42. The result is
			// then clamped to the 1–14 range.
			RequiredDistance *= Mathf.Pow(1.1f, zoom);
			RequiredDistance = Mathf.Clamp(RequiredDistance, MinimumZoom, MaximumZoom);
			_modified = true;
		}

		private void KeepInBounds() {
			// Returns with no change if there is no GameCamera. If there are no limits, the point
			// is also left as is.
			float? zoom = World?.Any<GameCamera>()?.EffectiveZoom;
			if (zoom == null) return;
			Rect? limits = World?.Any<ScrollingLimits>()?.GetLimits((float)zoom);
			if (limits.HasValue) {
				(Rect l, Vector3 f) = (limits.Value, FocusPoint);
				f.x = Mathf.Clamp(f.x, l.xMin, l.xMax);
				f.y = Mathf.Clamp(f.y, l.yMin, l.yMax);
				// The point only eases toward the clamped target when it is actually out of
				// bounds; it does not jump there.
				if (f != FocusPoint) {
					FocusPoint = Lerps.DtLerpAndSnap(FocusPoint, f, 0.75f);
				}
			}
		}
	}
}
