/*
 * Central camera model that owns the main and close-up controllers and picks which one drives the
 * view. Controllers are kept sorted by priority, highest first, and re-sorted whenever any
 * controller changes priority, finishes initializing or is discarded. Each realtime tick keeps the
 * main controller in bounds, takes the current controller's desired CameraPosition as
 * TargetPosition, recomputes the effective zoom from the view's actual offset and decays screen
 * shake. VGameCamera then eases the real camera toward that target. MoveBy and ZoomBy go to
 * whichever controller leads, while JumpTo, ZoomTo and Focus always go to the main controller.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Canvases;
using Slipways.Main.Scripts;
using Slipways.Main.Things.GameCameras.Blending;
using Slipways.Main.Things.GameCameras.Control;
using Slipways.Main.Things.GameCameras.Views;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using ListExtensions = Meve.Extensions.ListExtensions;

namespace Slipways.Main.Things.GameCameras
{
    [SpawnsView(typeof(VGameCamera))]
    public class GameCamera : Model, General.Timing.IRealtimeDependent
    {
        public static class Events {
            public static readonly Event<float> ZoomChanged = new Event<float>("ZoomChanged");
            public static readonly Event<Vector3> PositionChanged = new Event<Vector3>("PositionChanged");
        }

        public const float ViewOffsetScaling = 30;

        public MainCameraController Main => Element<MainCameraController>();
        [Saved]
        public ICameraController[] Controllers { get; private set; }
        /// <summary>
        /// The highest-priority controller. OrderBy is stable, so equal priorities keep the order
        /// returned by World.All.
        /// </summary>
        public ICameraController CurrentController => Controllers[0];

        public CameraPosition TargetPosition { get; private set; }
        [Saved]
        public float EffectiveZoom { get; private set; }
        
        public Vector3 FocusedOn => TargetPosition.focusOn;
        public Vector2 FocusedOn2D => TargetPosition.focusOn;

        private VGameCamera View => (VGameCamera) MainView;

        protected override void OnCreate() {
            AddElement(new MainCameraController(new Vector3(0, -22, -22.5f), 25));
            AddElement(new CloseupCameraController(new Vector3(0,  -9,  -6), 15));
        }

        protected override void OnInitialize() {
            World.Add(new CameraBlender(Services.Get<CameraService>().Camera));
            
            // Re-sorting on these three events keeps Controllers[0] valid when a controller's
            // priority changes, a controller appears, or a controller is removed.
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<ICameraController>(), CameraController.Events.PriorityChanged, this, ReprioritizeControllers);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<ICameraController>(), Model.Events.AfterFullyInitialized, this, ReprioritizeControllers);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<ICameraController>(), Model.Events.AfterDiscarded, this, ReprioritizeControllers);
            
            // After full initialization, sorts, computes the first target and lets the view snap
            // to it, so the camera does not sweep in from its default pose.
            ListenTo(Model.Events.AfterFullyInitialized, () => {
                ReprioritizeControllers();
                UpdateState();
                base.View<VGameCamera>().Setup();
            });
        }

        protected override void OnFullyInitialized() {
            // Adds a cycler only when none is present, so there is never a second one.
            if (TryGetElement<CameraCycler>() == null) {
                AddElement(new CameraCycler());
            }
            
            TargetPosition = CurrentController.DesiredPosition();
        }

        public void RealtimePassed(float dt) {
            UpdateState();
        }

        private void UpdateState() {
            Main.KeepInBounds();
            TargetPosition = CurrentController.DesiredPosition();
            var oldEffectiveZoom = EffectiveZoom;
            // Ratio of the view's current offset length to the main base offset length. An offset
            // of length 15 against a base of length 30 gives 0.5. Without a view the ratio is 1.
            var newEffectiveZoom = View != null ? Mathf.Sqrt(View.CurrentOffset.sqrMagnitude / (Main.BaseOffset).sqrMagnitude) : 1;
            // The small threshold stops ZoomChanged from firing on negligible drift while the view
            // settles.
            if (Mathf.Abs(oldEffectiveZoom - newEffectiveZoom) > 0.0001) {
                EffectiveZoom = newEffectiveZoom;
                Trigger(Events.ZoomChanged, EffectiveZoom);
            }

            // Shake decays toward zero each tick and snaps to exactly 0 once below 0.0001.
            ScreenShake = General.Maths.Lerps.DtLerpAndSnap(ScreenShake, 0, 0.92f, 0.0001f);
        }

        private void ReprioritizeControllers() {
            Controllers = World.All<ICameraController>().OrderBy(c => -c.Priority).ToArray();
        }

        public float ScreenShake { get; private set; }

        public void Shake(float amount) {
            // Taking the maximum means overlapping shakes do not add up; the strongest one wins.
            ScreenShake = Mathf.Max(ScreenShake, amount);
        }
        
        public void JumpTo(Vector3 position) {
            Main.JumpTo(position);
        }

        public void JumpTo(IPositionedModel positioned) {
            JumpTo(positioned.Position);
        }

        /// <summary>
        /// When the close-up controller leads, this has no effect because its MoveBy is empty.
        /// </summary>
        public void MoveBy(Vector3 delta) {
            CurrentController.MoveBy(delta);
        }

        public void ZoomBy(int zoom) {
            CurrentController.ZoomBy(zoom);
        }

        public void ZoomTo(int zoom) {
            Main.ZoomTo(zoom);
        }

        public class FocusSettings {
            public Vector2? TargetPosition { get; set; }
            public int? MinimumZoom { get; set; }
            public Vector2 ViewOffset { get; set; } = Vector2.zero;
            public static FocusSettings From(IDictionary<object, object> dict) {
                return new FocusSettings().FillFieldsFromPythonDict(dict);
            }
        }

        public void Focus(IDictionary<object, object> dict) {
            Focus(FocusSettings.From(dict));
        }
        
        /// <summary>
        /// Without a TargetPosition, the focus goes to the origin. MinimumZoom can only raise the
        /// zoom level, never lower it. ViewOffset is scaled by ViewOffsetScaling divided by the
        /// zoom factor. For example, a ViewOffset of (1,0) with a factor of 2 shifts the target 15
        /// units along x.
        /// </summary>
        public void Focus(FocusSettings settings) {
            Vector2 target = Vector2.zero;
            if (settings.TargetPosition is { } pos)
                target = pos;

            var zoom = Main.ZoomLevel;
            if (settings.MinimumZoom is { } min) {
                if (Main.ZoomLevel < min) {
                    ZoomTo(min);
                    // The scaling below must use the zoom being set, not the level read before
                    // ZoomTo.
                    zoom = min;
                }
            }

            var viewOffsetScaling = ViewOffsetScaling / MainCameraController.ZoomFactors[zoom];
            
            var viewOffset = settings.ViewOffset * viewOffsetScaling;

            target += viewOffset;
            JumpTo(target);
        }

        /// <summary>
        /// Moves the view so a UI rect falls within margins of 0.1 to 0.9 vertically and 0.05 to
        /// 0.95 horizontally in viewport space. For example, a yMax of 0.95 gives a moveNeededY of
        /// -0.05. That viewport shift is turned into a world shift on the z = 0 plane around the
        /// reference point. The 1.02 factor overshoots slightly past the margin.
        /// </summary>
        public void ScrollToMakeUIVisible(RectTransform ui, Transform referenceTransform) {
            var cam = Services.Get<CameraService>();
            
            var viewportSpaceRect = Services.Get<CanvasService>().ViewportSpaceRect(ui);
            float changeX = 0;
            float moveNeededY = 0;
            if (viewportSpaceRect.yMax > 0.9f) {
                moveNeededY = 0.9f - viewportSpaceRect.yMax;
            } else if (viewportSpaceRect.yMin < 0.1f) {
                moveNeededY = 0.1f - viewportSpaceRect.yMin;
            }
            
            if (viewportSpaceRect.xMax > 0.95f) {
                changeX = 0.95f - viewportSpaceRect.xMax;
            } else if (viewportSpaceRect.xMin < 0.05f) {
                changeX = 0.05f - viewportSpaceRect.xMin;
            }
            
            // Already inside the margins, so there is nothing to move.
            if (changeX == 0 && moveNeededY == 0) return;

            Vector2 referenceViewportPos;
            if (referenceTransform != null) {
                referenceViewportPos = cam.Camera.WorldToViewportPoint(referenceTransform.position);
            }
            else {
                // With no reference transform, the screen centre is used.
                referenceViewportPos = new Vector2(0.5f, 0.5f);
            }
                
            var referencePoint = cam.WorldPositionFromViewportAtZ(referenceViewportPos, 0);
            var destination = cam.WorldPositionFromViewportAtZ(referenceViewportPos + new Vector2(changeX, moveNeededY)*1.02f, 0);

            // Moving the camera one way shifts content on screen the other way, so the delta is
            // reference minus destination.
            var moveDelta = referencePoint - destination;
            MoveBy(moveDelta);
        }
    }
}
