/*
 * Runs the game's UI canvases. On initialization it creates one child object per CanvasLayer and
 * forwards each global game-state change to those layers. It converts between screen, world and
 * canvas coordinates through the main canvas scale factor, and sets UI scale through the canvas
 * scalers. Stickers pin UI elements to 3D transforms. LateUpdate repositions them every frame and
 * drops any whose objects are gone.
 */
using System.Collections.Generic;
using Meve.BuiltinServices;
using Meve.Enums;
using Meve.Worlds;
using Meve.Worlds.Services;
using Slipways.Main.Things.GameCameras;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Slipways.General.Canvases {
	public class CanvasService : MonoBehaviourService {
		[Tooltip("If set, this material will be used for all graphic elements by default instead of Unity's built-in. CAUTION: Will affect all canvases, not just this one, as this is a global setting.")]
		public Material defaultUIMaterial;

		public Canvas postprocessedCanvas;

		private bool DefaultUIMaterialSet() => defaultUIMaterial != null;

		private CameraService CameraService { get; set; }

		public Canvas MainCanvas { get; private set; }
		public RectTransform CanvasTransform { get; private set; }
		public override void OnInitialize() {
			MainCanvas = GetComponent<Canvas>();
			CanvasTransform = GetComponent<RectTransform>();
			CameraService = Services.Get<CameraService>();
			OverrideDefaultUIMaterial();

			// The layers are created before subscribing, so ReactToState finds them all.
			CreateLayers();
			Services.Get<World>().EventSystem.ListenTo(
				Meve.Worlds.Events.EventSelector.ThingsOfType<Main.States.StateStack>(),
				Main.States.GameState.Events.GlobalStateChanged,
				this, ReactToState);
		}

		private void OverrideDefaultUIMaterial() {
#pragma warning disable CS0618
			if (defaultUIMaterial != null) {
				Canvas.GetDefaultCanvasMaterial().shader = defaultUIMaterial.shader;
			}
#pragma warning restore CS0618
		}

		private void LateUpdate() {
			if (!IsInitialized) {
				return;
			}
			
			var zoomLevel = GetZoomLevel();
			// Removal is deferred to a second list because StopSticking modifies _activeStickers,
			// which cannot change while it is being enumerated.
			_invalidStickers.Clear();
			foreach (var sticker in _activeStickers.Values) {
				if (MoveSticker(sticker, zoomLevel)) {
					_invalidStickers.Add(sticker);
				}
			}
			foreach (var invalidSticker in _invalidStickers) {
				StopSticking(invalidSticker);
			}
		}

		/// <summary>
		/// Throws if the layer was never created, for example Postprocessed when no postprocessed
		/// canvas is set.
		/// </summary>
		public RectTransform Layer(CanvasLayer layer) => _layers[layer].Transform;

		private Dictionary<CanvasLayer, DVCanvasLayer> _layers = new();
		
		
		private void CreateLayers() {
			foreach (var enumValue in RichEnum.AllValuesOfType<CanvasLayer>()) {
				Transform parent = MainCanvas.transform;
				if (enumValue.GoesToPostprocessedCanvas) {
					if (postprocessedCanvas == null) {
						continue;
					}
					parent = postprocessedCanvas.GetComponent<Transform>();
				}
				var layerGameObject = new GameObject(enumValue.EnumName);
				layerGameObject.transform.SetParent(parent, false);
				layerGameObject.transform.localPosition = Vector3.zero;
				var layer = layerGameObject.AddComponent<DVCanvasLayer>();
				layer.Setup(enumValue);
				
				_layers[enumValue] = layer;
			}
		}

		public Canvas CanvasFor(RectTransform transform) {
			if (transform.gameObject.layer != 12) {
				return MainCanvas;
			}
			return postprocessedCanvas;
		}

		public Vector2 CanvasWorldToUISpace(Vector2 cWorldV) {
			// Converts to the canvas's local space, then shifts by half its size so that, for a
			// centered pivot, the origin moves to the bottom-left. For example, on a 1920x1080
			// canvas, local (0,0) becomes (960,540).
			return (Vector2)CanvasTransform.InverseTransformPoint(cWorldV) + CanvasTransform.sizeDelta * 0.5f;
		}
		
		/// <summary>
		/// Screen pixels divided by the scale factor give canvas units. At scale factor 2, screen
		/// point (800,400) becomes canvas point (400,200).
		/// </summary>
		public Vector2 WorldToCanvasSpace(Vector3 worldPos) => Services.Get<CameraService>().Camera.WorldToScreenPoint(worldPos)/MainCanvas.scaleFactor;
		public Vector2 ScreenPointToCanvasSpace(Vector2 screenPoint) => screenPoint/MainCanvas.scaleFactor;
		public Vector2 CanvasPointToScreenSpace(Vector2 canvasPoint) => canvasPoint*MainCanvas.scaleFactor;
		public Vector2 ScreenDirToCanvasSpace(Vector2 screenSpaceDir) => screenSpaceDir/MainCanvas.scaleFactor;
		public Vector2 CanvasDirToScreenSpace(Vector2 screenSpaceDir) => screenSpaceDir*MainCanvas.scaleFactor;
		public Rect ScreenSpaceRect(RectTransform transform) {
			var corners = new Vector3[4];
			transform.GetWorldCorners(corners);
			// GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so corners 0
			// and 2 span the rect.
			return new Rect(corners[0], corners[2] - corners[0]);
		}
		public Rect ViewportSpaceRect(RectTransform transform) {
			var corners = new Vector3[4];
			transform.GetWorldCorners(corners);
			Vector2 a = CameraService.Camera.ScreenToViewportPoint(corners[0]);
			Vector2 b = CameraService.Camera.ScreenToViewportPoint(corners[2]);
			return new Rect(a, b - a);
		}
		public Rect CanvasSpaceRect(RectTransform transform) {
			var corners = new Vector3[4];
			transform.GetWorldCorners(corners);
			Vector2 a = CanvasTransform.InverseTransformPoint(corners[0]);
			Vector2 b = CanvasTransform.InverseTransformPoint(corners[2]);
			return new Rect(a, b - a);
		}

		private static Vector3[] s_cpwCorners = new Vector3[4];
		public Vector2 CanvasPosWithin(RectTransform rt, Vector2 pivot) {
			rt.GetWorldCorners(s_cpwCorners);
			Vector2 bl = s_cpwCorners[0];
			Vector2 tr = s_cpwCorners[2];
			// A pivot of (0,0) picks the bottom-left corner, (1,1) the top-right and (0.5,0.5) the
			// center.
			var a = new Vector2(Mathf.Lerp(bl.x, tr.x, pivot.x), Mathf.Lerp(bl.y, tr.y, pivot.y));
			return CanvasWorldToUISpace(a);
		}
		
		private void ReactToState(Main.States.GameState newState) {
			foreach (var val in _layers.Values) {
				val.ReactTo(newState);
			}
		}

		private float _uiScale = 1f;
		private static readonly Vector2 BaseReference = new Vector2(1920, 1080);
		public float UIScale {
			get => _uiScale;
			set {
				_uiScale = value;
				// Dividing the reference resolution enlarges the UI. At scale 2 the reference
				// becomes 960x540, so each canvas unit covers more screen pixels.
				var reference = BaseReference/_uiScale;
				MainCanvas.GetComponent<CanvasScaler>().referenceResolution = reference;
				if (postprocessedCanvas != null) {
					postprocessedCanvas.GetComponent<CanvasScaler>().referenceResolution = reference;
				}
			}
		}


		/// <summary>
		/// Keyed by UI element, so sticking the same element again replaces its earlier sticker.
		/// </summary>
		private Dictionary<RectTransform, Sticker> _activeStickers = new();
		private readonly List<Sticker> _invalidStickers = new List<Sticker>();
		public Sticker StickTogether(
			RectTransform objectUI,
			Transform object3D,
			Vector3? offsetCamSpace = null,
			Vector2? offsetCanvasSpace = null,
			bool scaleOffsetWithZoomLevel = false
			) {
			var sticker = new Sticker {
				affectedObject = objectUI,
				stuckTo = object3D,
				offsetCamSpace = offsetCamSpace ?? Vector3.zero,
				offsetCanvasSpace = offsetCanvasSpace ?? Vector2.zero,
				scaleOffsetWithZoomLevel = scaleOffsetWithZoomLevel
			};
			// Anchoring at the parent's bottom-left makes anchoredPosition match the canvas
			// coordinates that MoveSticker computes.
			sticker.affectedObject.anchorMin = sticker.affectedObject.anchorMax = Vector3.zero;
			_activeStickers[objectUI] = sticker;
			MoveSticker(sticker, GetZoomLevel());
			return sticker;
		}

		public void StopSticking(RectTransform stuckObject) {
			_activeStickers.Remove(stuckObject);
		}
		
		public void StopSticking(Sticker sticker) {
			_activeStickers.Remove(sticker.affectedObject);
		}

		/// <summary>
		/// Returns true when the target or the UI element is destroyed or null, which tells
		/// LateUpdate to drop the sticker. Returns false after a successful move.
		/// </summary>
		private bool MoveSticker(Sticker s, float zoomLevel) {
			var camera = CameraService.Camera;
			Vector3 pos;
			try {
				pos = s.stuckTo.position;
			} catch (MissingReferenceException) {
				return true;
			} catch (System.NullReferenceException) {
				return true;
			}

			// The camera-space offset is rotated into world space, optionally scaled by zoom and
			// applied before projection. The canvas offset is added afterwards, in canvas units.
			var camOffset = camera.transform.TransformDirection(s.offsetCamSpace);
			if (s.scaleOffsetWithZoomLevel) {
				camOffset *= zoomLevel;
			}
			pos += camOffset;
			var screenPos = camera.WorldToScreenPoint(pos)/MainCanvas.scaleFactor;
			screenPos += (Vector3)s.offsetCanvasSpace;
			try {
				s.affectedObject.anchoredPosition = screenPos;
			} catch (MissingReferenceException) {
				return true;
			} catch (System.NullReferenceException) {
				return true;
			}

			return false;
		}

		private float GetZoomLevel() {
			var pos = Services?.Get<World>()?.Any<GameCamera>();
			if (pos != null) {
				// The square root of the zoom makes offsets grow more slowly than the zoom itself:
				// zoom 4 gives 2. Without a world or camera the result is 1.
				return Mathf.Pow(pos.EffectiveZoom, 0.5f);
			}
			
			return 1f;
		}

		public class Sticker {
			public RectTransform affectedObject;
			public Transform stuckTo;
			public Vector3 offsetCamSpace;
			public Vector2 offsetCanvasSpace;
			public bool scaleOffsetWithZoomLevel;
		}
	}
}
