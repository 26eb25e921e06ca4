/*
 * A camera-facing coloured quad that points from a node toward its colonization popup. Setup
 * caches the camera, listens for the popup's pre-discard event so it can fade out and then discard
 * itself, and fades in, which starts tracking. While tracking, LateUpdate repositions and rescales
 * the quad every frame from the node's position and the popup's on-screen corner.
 */
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.Nodes.Views
{
	[UsesPrefab("UI/HVPopupNodePointer")]
	public class HVPopupNodePointer : HeadlessView
	{
		public class Settings
		{
			public INode node;
			public VNodeColonizationPopup mainPopup;
			public float distance = 50f;
		}

		public Transform quadTransform;
		public MeshRenderer quadRenderer;
		public Color quadColor;

		/// <summary>
		/// Shader property id, looked up once and shared by all instances.
		/// </summary>
		private static readonly int ColorP = Shader.PropertyToID("_BaseColor");

		/// <summary>
		/// Reused buffer for GetWorldCorners, which fills exactly four corners, so no array is
		/// allocated per frame.
		/// </summary>
		private Vector3[] _popupCorners = new Vector3[4];

		private Camera _camera;
		private CameraService _cameraSrv;

		private Settings _settings;
		private MaterialPropertyBlock _props;
		private bool _tracking;

		public static HVPopupNodePointer Spawn(ViewSystem views, Settings settings)
		{
			var view = views.SpawnHeadless<HVPopupNodePointer>();
			view.Setup(settings);
			return view;
		}

		private void Setup(Settings settings)
		{
			_settings = settings;

			_cameraSrv = Services.Get<CameraService>();
			_camera = _cameraSrv.Camera;

			_settings.mainPopup.ListenTo(View.Events.BeforeViewDiscarded, AnimateOut, this);

			_props = new MaterialPropertyBlock();
			AnimateIn();
		}

		private void LateUpdate()
		{
			// Nothing is placed until AnimateIn has enabled tracking.
			if (!_tracking) return;

			// Once the popup object is gone, the pointer removes itself.
			if (_settings.mainPopup == null)
			{
				Discard();
				return;
			}

			var popupTransform = _settings.mainPopup.FramingTransform;
			if (popupTransform == null)
			{
				// Without a framing transform the quad is hidden but kept, and no placement
				// happens this frame.
				quadRenderer.enabled = false;
				return;
			}

			// rotation is easy
			transform.localRotation = _camera.transform.localRotation;

			// figure out position on the plane
			var nodeScreen = _camera.WorldToScreenPoint(_settings.node.Position);
			var nodeRay = _camera.ScreenPointToRay(nodeScreen);
			// The ray runs from the camera through the node, so this point lies distance units
			// past the node (50 by default).
			var outPosition = (Vector3)_settings.node.Position + nodeRay.direction * _settings.distance;
			transform.localPosition = outPosition;

			// measure angular distance of that plane point
			popupTransform.GetWorldCorners(_popupCorners);
			// The popup's first corner is used as a screen point, nudged 2 units right, and given
			// outPosition's depth. ScreenToWorldPoint then lands on the same depth as the pointer.
			var anotherScreenPoint = _popupCorners[0] + Vector3.right * 2;
			anotherScreenPoint.z = _camera.WorldToScreenPoint(outPosition).z;
			var anotherPointOnPlane = _camera.ScreenToWorldPoint(anotherScreenPoint);

			// apply the angular distance
			var distance = new Vector2(
				Mathf.Abs(anotherPointOnPlane.x - outPosition.x),
				Mathf.Abs(anotherPointOnPlane.y - outPosition.y)
			);
			// The quad spans twice the gap on each axis. For example, a gap of (3, 4) gives a
			// scale of (6, 8).
			quadTransform.localScale = new Vector3(distance.x * 2, distance.y * 2, 1);
			// Shifting up by half the height puts the quad's bottom edge at the pointer's origin.
			quadTransform.localPosition = Vector2.up * quadTransform.localScale.y * 0.5f;
		}

		private void AnimateIn()
		{
			// Stops any earlier tween tagged with this view before starting the fade-in.
			DOTween.Kill(this);

			// Starts from black, then fades to quadColor over 0.1 seconds.
			_props.SetColor(ColorP, Color.black);
			quadRenderer.DoPropertyBlock(_props, ColorP, quadColor, 0.1f).SetId(this);

			_tracking = true;
		}

		private void AnimateOut()
		{
			// Fades back to black over 0.1 seconds, and the view is discarded only after the fade
			// finishes.
			quadRenderer.DoPropertyBlock(_props, ColorP, Color.black, 0.1f)
				.OnComplete(() => Discard());
		}
	}
}
