/*
 * Pulls the main camera in on one point for as long as an owning view lives. On initialize it
 * zooms in five steps, ties its own discard to the owner's discard, and tweens the position from
 * the controller's target to the focus point over TransitionLength seconds, with a jump on every
 * tween update. On discard it restores the zoom level captured at construction.
 */
using DG.Tweening;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Maths;
using UnityEngine;

namespace Slipways.Main.Things.GameCameras.Control
{
    [Transient]
    public class CameraFocus : Model, General.Timing.IRealtimeDependent
    {
        public const float TransitionLength = 0.25f;
        
        private LerpTarget<Vector3> _target;
        private MainCameraController Controller { get; }
        private View Owner { get; }
        private int OriginalZoom { get; }
        private Vector3 _camPos;

        public CameraFocus(Vector3 targetPosition, MainCameraController controller, View owner) {
            _target = new LerpTarget<Vector3>(targetPosition, 0.95f);
            Controller = controller;
            // The tween starts from where the controller was heading, not from where the rendered
            // camera currently is.
            _camPos = Controller.TargetPosition;
            OriginalZoom = Controller.ZoomLevel;
            Owner = owner;
        }

        protected override void OnInitialize() {
            Owner.ListenTo(Meve.Worlds.Views.View.Events.AfterViewDiscarded, Discard);
            Controller.ZoomBy(-5);
            DG.Tweening.DOTween.To(
                    () => _camPos, 
                    v => {
                        _camPos = v;
                        Controller.JumpTo(_camPos);
                    },
                    _target.target, 
                    TransitionLength)
                .SetEase(DG.Tweening.Ease.InOutSine);
        }

        protected override void OnDiscard() {
            // Zooming by the difference lands back on OriginalZoom whatever zoom changes happened
            // while focused. For example, with an original zoom of 7 and a current zoom of 2, this
            // zooms by 5.
            Controller.ZoomBy(OriginalZoom - Controller.ZoomLevel);
        }

        public void RealtimePassed(float dt) {
        }
    }
}
