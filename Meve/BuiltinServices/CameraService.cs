namespace Meve.BuiltinServices {

	using Meve.Worlds.Events;
	using Meve.Worlds.Services;
	using UnityEngine;

	/// <summary>
	/// The scene's main camera (made when the scene has none), turning screen and viewport points
	/// into world points, and telling when the screen changes size.
	/// </summary>
	public class CameraService : MonoBehaviourService {

		public static class Events {
			public static readonly Event<Vector2> ScreenSizeChanged = new Event<Vector2>("ScreenSizeChanged");
		}

		private Vector2 _screenSize;

		public Camera Camera { get; private set; }

		public override void OnInitialize() {
			Camera = Camera.main;
			if (Camera == null) {
				var go = new GameObject("Main Camera") { tag = "MainCamera" };
				Camera = go.AddComponent<Camera>();
			}
			_screenSize = ScreenSize;
		}

		private static Vector2 ScreenSize => new Vector2(Screen.width, Screen.height);

		private void Update() {
			var size = ScreenSize;
			if (size != _screenSize) {
				_screenSize = size;
				Trigger(Events.ScreenSizeChanged, size);
			}
		}

		/// <summary>
		/// The world point at depth z that shows at the screen point (the camera's ray through it
		/// meets the plane at z there).
		/// </summary>
		public Vector3 WorldPositionFromScreenAtZ(Vector3 screenPosition, float z = 0f) {
			var ray = Camera.ScreenPointToRay(screenPosition);
			if (Mathf.Approximately(ray.direction.z, 0f))
				return ray.origin;
			return ray.GetPoint((z - ray.origin.z) / ray.direction.z);
		}

		/// <summary>
		/// The world point at depth z that shows at the viewport point (0..1 across the screen).
		/// </summary>
		public Vector3 WorldPositionFromViewportAtZ(Vector2 viewportPosition, float z) =>
			WorldPositionFromScreenAtZ(new Vector3(viewportPosition.x * Screen.width, viewportPosition.y * Screen.height), z);
	}
}
