/*
 * Makes the main camera follow a flock of ships. On initialize, the ActionCamera model binds a
 * VActionCamera view to the service camera and snaps it into place. After that, each frame the
 * view smooths the flock's average aim point and derives a pivot from it. The pivot's offset
 * depends on the current field of view. The camera aims from the pivot at the average and sits a
 * fixed offset behind it. It then widens or narrows the field of view so the outermost ships fit.
 * Because field of view feeds back into the pivot, the two settle together over several frames.
 */
using System.Linq;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using NaughtyAttributes;
using UnityEngine;

namespace Slipways.Boids.Cameras
{
	public class ActionCamera : Model
	{
		public float LerpHeaviness => 0.975f;	// Higher = smoother and a bit slower
		public float FOVStubbornness => 0.975f;	// Higher = smoother and a bit special-slower
		public float Widening => 4f;			// In degrees, how much more than the extreme ship to look at
		/// <summary>
		/// Width over height, captured once at initialize; DesiredFOV divides horizontal angles by
		/// it to turn them into vertical ones.
		/// </summary>
		public float Aspect { get; private set; }
		
		public Flock Flock { get; }

		public ActionCamera(Flock flock)
		{
			Flock = flock;
		}

		protected override void OnInitialize()
		{
			var cam = Services.Get<CameraService>().Camera.gameObject.GetComponent<VActionCamera>();
			Services.Get<ViewSystem>().BindView(this, cam);
			cam.JumpToDesired();
			Aspect = (float)Screen.width / Screen.height;
		}

		public Vector3 FlockCentroid()
		{
			// Sums every ship's Aim and divides by the ship count; the view returns early on an
			// empty flock, so this runs only with at least one ship.
			return Flock.Ships.Select(ship => ship.Aim).Aggregate(Vector3.zero, (a, p) => a + p) / Flock.Ships.Count;
		}
	}
	
	[NoPrefab]
	public class VActionCamera : View<ActionCamera>
	{
		public override Transform DetermineHost() => Services.Get<CameraService>().Camera.transform;
		
		private Camera _camera;

		/// <summary>
		/// Clamp range for the field of view, in degrees.
		/// </summary>
		[MinMaxSlider(0, 100)]
		public Vector2 fovRange;
		/// <summary>
		/// Field-of-view values mapped to nearPivot and farPivot respectively in Pivot.
		/// </summary>
		[MinMaxSlider(0, 100)]
		public Vector2 nearFarRanges;
		
		/// <summary>
		/// Pivot offsets relative to the flock centroid; the camera blends from nearPivot toward
		/// farPivot as the field of view widens.
		/// </summary>
		public Vector3 nearPivot = new Vector3(0, 0, -38);
		public Vector3 farPivot = new Vector3(0, -20, -20);
		public Vector3 offset = Vector3.back * 22;

		protected override void OnInitialize()
		{
			_camera = Services.Get<CameraService>().Camera;
		}

		/// <summary>
		/// Smoothed centroid and pivot carried between frames; JumpToDesired sets them directly and
		/// Update eases them.
		/// </summary>
		Vector3 _centroid;
		Vector3 _pivot;

		/// <summary>
		/// Sets position, rotation and field of view to their targets with no smoothing, so the
		/// first frame starts already framed.
		/// </summary>
		public void JumpToDesired()
		{
			if (Target.Flock.Ships.Count == 0) return;
			_centroid = Target.FlockCentroid();
			_pivot = Pivot(_centroid);
			var rotation = DesiredRotation(_centroid, _pivot);
			var pos = DesiredPosition(rotation, _pivot);
			var fov = DesiredFOV(_centroid);
			transform.position = pos;
			transform.rotation = rotation;
			_camera.fieldOfView = fov;
		}
		
		void Update()
		{
			if (Target.Flock.Ships.Count == 0) return;
			
			// Frame-rate independent blend weights for keeping the old value: at 60 fps the
			// exponent is 1, so lerpT = 0.975; at 30 fps it is 2, so lerpT ≈ 0.951.
			var lerpT = Mathf.Pow(Target.LerpHeaviness, Time.deltaTime * 60);
			var fovT = Mathf.Pow(Target.FOVStubbornness, Time.deltaTime * 60);
			
			// The centroid is smoothed first and the pivot is then computed from the smoothed
			// centroid, so the pivot trails smoothly as well.
			_centroid = Vector3.Lerp(Target.FlockCentroid(), _centroid, lerpT);
			_pivot = Vector3.Lerp(Pivot(_centroid), _pivot, lerpT);
			var rotation = DesiredRotation(_centroid, _pivot);
			
			var pos = Vector3.Lerp(DesiredPosition(rotation, _pivot), transform.position, lerpT);
			transform.position = pos;
			// Slerp from the desired rotation toward the current one with weight lerpT keeps about
			// 97.5% of the current rotation per 60 fps frame.
			transform.rotation = Quaternion.Slerp(rotation, transform.rotation, lerpT);

			var fov = Mathf.Lerp(DesiredFOV(_centroid), _camera.fieldOfView, fovT);
			_camera.fieldOfView = fov;
		}
		
		/// <summary>
		/// The up vector is built as (leveled × up) × toTarget. It lies in the vertical plane
		/// through toTarget, at right angles to it. This keeps the camera free of roll. For a level
		/// toTarget, it reduces to straight up.
		/// </summary>
		Quaternion DesiredRotation(Vector3 aimAt, Vector3 pivot)
		{
			var toTarget = aimAt - pivot;
			var leveled = toTarget;
			leveled.y = 0;
			var upish = Vector3.Cross(Vector3.Cross(leveled, Vector3.up), toTarget);
			return Quaternion.LookRotation(toTarget, upish);
		}
		
		/// <summary>
		/// offset points backward, so the camera sits on the line from the centroid through the
		/// pivot, beyond the pivot.
		/// </summary>
		Vector3 DesiredPosition(Quaternion desiredRotation, Vector3 pivot)
		{
			return pivot + desiredRotation * offset;
		}

		/// <summary>
		/// Maps the current field of view to 0..1 across nearFarRanges, and Vector3.Lerp clamps it.
		/// For example, with a range of (30, 60) and a field of view of 45, progress is 0.5. The
		/// pivot offset is then halfway, (0, -10, -29) with the defaults.
		/// </summary>
		Vector3 Pivot(Vector3 centroid)
		{
			var progress = (_camera.fieldOfView - nearFarRanges.x) / (nearFarRanges.y - nearFarRanges.x);
			return centroid + Vector3.Lerp(nearPivot, farPivot, progress);
		}
		
		/// <summary>
		/// Takes the four extreme ship points from FindCorners. It measures each one's angle from
		/// the view line to the centroid and adds Widening. The horizontal pair is divided by
		/// Aspect. The largest half-angle is doubled into a full vertical field of view and
		/// clamped. For example, at aspect 1.78 a 20° horizontal extreme gives (20 + 4) / 1.78 ≈
		/// 13.5. A 10° vertical extreme gives 14. The largest is 14, so the result is 28 before
		/// clamping.
		/// </summary>
		float DesiredFOV(Vector3 lookingAt)
		{
			// Dang this solution is a bit overfit
			
			var cornerWorldPoses = FindCorners();

			// Debug lines from the world origin to each extreme point, shown only in the editor's
			// scene view.
			Debug.DrawLine(Vector3.zero, cornerWorldPoses[0], Color.green);
			Debug.DrawLine(Vector3.zero, cornerWorldPoses[1], Color.green);
			Debug.DrawLine(Vector3.zero, cornerWorldPoses[2], Color.green);
			Debug.DrawLine(Vector3.zero, cornerWorldPoses[3], Color.green);

			var toTarget = lookingAt - transform.position;
			var widening = Target.Widening;

			var vertWidth1orSo = (Vector3.Angle(toTarget, cornerWorldPoses[0] - transform.position) + widening) / Target.Aspect;
			var vertWidth2orSo = (Vector3.Angle(toTarget, cornerWorldPoses[1] - transform.position) + widening) / Target.Aspect;
			
			var horizWidth1orSo = Vector3.Angle(toTarget, cornerWorldPoses[2] - transform.position) + widening;
			var horizWidth2orSo = Vector3.Angle(toTarget, cornerWorldPoses[3] - transform.position) + widening;

			return Mathf.Clamp(Mathf.Max(vertWidth1orSo, vertWidth2orSo, horizWidth1orSo, horizWidth2orSo) * 2, 
				               fovRange.x, 
				               fovRange.y);
		}

		/// <summary>
		/// Finds the leftmost, rightmost, lowest and highest ships in camera space. The first ship
		/// seeds all four. Left and right points have local y set to 0, and low and high points
		/// have local x set to 0. Each angle then measures offset along one axis only. The result
		/// is returned in world space, in the order min x, max x, min y, max y.
		/// </summary>
		private Vector3[] FindCorners()
		{
			Vector3 minLocalPos = default;
			Vector3 maxLocalPos = default;
			Vector3 minLocalVertPos = default;
			Vector3 maxLocalVertPos = default;
			Vector3 minWorldPos = default;
			Vector3 maxWorldPos = default;
			Vector3 minWorldVertPos = default;
			Vector3 maxWorldVertPos = default;
			bool first = true;
			foreach (var ship in Target.Flock.Ships)
			{
				var worldPos = ship.Transform.position;
				var localPos = transform.InverseTransformPoint(worldPos);

				if (first || localPos.x < minLocalPos.x)
				{
					minLocalPos = localPos;
					var forInverseTransform = minLocalPos;
					forInverseTransform.y = 0;
					minWorldVertPos = transform.TransformPoint(forInverseTransform);
				}
				
				if (first || localPos.x > maxLocalPos.x)
				{
					maxLocalPos = localPos;
					var forInverseTransform = maxLocalPos;
					forInverseTransform.y = 0;
					maxWorldVertPos = transform.TransformPoint(forInverseTransform);
				}
				
				if (first || localPos.y < minLocalVertPos.y)
				{
					minLocalVertPos = localPos;
					var forInverseTransform = minLocalVertPos;
					forInverseTransform.x = 0;
					minWorldPos = transform.TransformPoint(forInverseTransform);
				}
				
				if (first || localPos.y > maxLocalVertPos.y)
				{
					maxLocalVertPos = localPos;
					var forInverseTransform = maxLocalVertPos;
					forInverseTransform.x = 0;
					maxWorldPos = transform.TransformPoint(forInverseTransform);
				}

				first = false;
			}
			
			return new[]{minWorldVertPos, maxWorldVertPos, minWorldPos, maxWorldPos};
		}
	}
}
