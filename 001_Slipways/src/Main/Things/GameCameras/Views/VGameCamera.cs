/*
 * Drives the actual Unity camera, whose transform hosts this view, toward the model's
 * TargetPosition. Each frame it eases focus, offset and field of view toward their targets, places
 * the camera at focus plus scaled offset looking back at the focus, adds screen shake on top and
 * passes the camera's axes to the skybox material. Setup snaps the state to the target first, so
 * the easing starts from the right place.
 */
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using Slipways.General.Timing;
using Slipways.Main.Things.GameCameras.Control;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Views
{
    public class VGameCamera : View<GameCamera> {
        public Vector3 CurrentFocus => _focus;
        public Vector3 CurrentOffset => _offset;
        public float CurrentFOV => _fov;
        
        private Camera _camera;
        
        private Vector3 _focus;
        private Vector3 _offset;
        private float _fov;

        public float zoomFactor = 1f;
        
        public override Transform DetermineHost() {
            _camera = Services.Get<CameraService>().Camera;
            return _camera.transform;
        }

        public void Setup() {
            var t = Target.TargetPosition;
            // Copies the targets directly so the first MoveTowardsTarget starts at the target
            // instead of at zero vectors.
            _fov = t.fov.target;
            _focus = t.focusOn;
            _offset = t.offset;
            MoveTowardsTarget();
        }

        private void Update() {
            MoveTowardsTarget();
            ApplyScreenShake();
            UpdateSkyboxMaterial();
        }

        private void MoveTowardsTarget() {
            var t = Target.TargetPosition;
            
            _focus = General.Maths.Lerps.DtLerpAndSnap(_focus, t.focusOn, t.focusResistance, 0.00001f);
            _offset = General.Maths.Lerps.DtLerpAndSnap(_offset, t.offset, t.offsetResistance, 0.00001f);
            _fov = General.Maths.Lerps.DtLerpAndSnap(_fov, t.fov, 0.01f);
            
            _camera.fieldOfView = _fov;

            PlaceCameraLookingAt(_focus, _offset);
        }

        private void PlaceCameraLookingAt(Vector3 at, Vector3 offset) {
            var cameraPoint = at + offset * zoomFactor;
            var cameraForward = (at - cameraPoint).normalized;
            // Deriving up from world right keeps the camera's right axis perpendicular to world up
            // in the view plane, so the camera never rolls.
            var cameraRelativeUp = Vector3.Cross(cameraForward, Vector3.right);
            var cameraQuaternion = Quaternions.SafeLook(cameraForward, cameraRelativeUp);

            // Measured before the move. PositionChanged fires only for moves of at least 0.1
            // units, and it carries the target focus, not the eased one.
            var amount = (cameraPoint - _camera.transform.localPosition).sqrMagnitude;
            
            _camera.transform.localPosition = cameraPoint;
            _camera.transform.localRotation = cameraQuaternion;
            
            if (amount >= 0.01f) {
                Target.Trigger(GameCamera.Events.PositionChanged, Target.TargetPosition.focusOn);
            }
        }
        
        private void ApplyScreenShake() {
            var shake = Target.ScreenShake;
            if (shake <= 0) return;

            // Move the camera around according to shake intensity, decaying over time
            // Screen shake will move the camera on an elliptical path that is squished sinusoidally along the larger axes

            var circleAngle = Time.time * 100;
            var squishIntensity = Mathf.Sin(Time.time * 50);
            var displacement2D = shake * new Vector2(Mathf.Cos(circleAngle), Mathf.Sin(circleAngle)) * squishIntensity;
            // Added after placement each frame, and placement resets the position on the next
            // frame, so shake offsets never accumulate.
            _camera.transform.localPosition += (Vector3) displacement2D;
        }

        private void UpdateSkyboxMaterial() {
            // The background shader for the skybox relies on camera vectors for direction so we have to update it every frame
            var m = RenderSettings.skybox;
            // The three directions are taken from the shaken transform, so the skybox follows the
            // shake as well.
            var t = _camera.transform;
            m.SetVector("_CamRight", t.TransformDirection(Vector3.right));
            m.SetVector("_CamUp", t.TransformDirection(Vector3.up));
            m.SetVector("_CamFwd", t.TransformDirection(Vector3.forward));
        }
    }
}
