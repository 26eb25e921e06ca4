/*
 * Second camera controller that frames a single node close up, with its own saved offset and field
 * of view. _cut runs from 0 to 1 as it takes over. Above 0.3 it counts as active and reports
 * priority 1 instead of -1, and each change raises PriorityChanged so GameCamera re-sorts its
 * controllers. With minimize-motion off, Activate and Deactivate set _cut at once and crossfade
 * through the CameraBlender. With it on, they use the blender's motion-safe cut and tween _cut
 * over SafeTransitionTime.
 */
using DG.Tweening;
using Meve.BuiltinServices;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Maths;
using Slipways.General.UserConfiguration;
using Slipways.Main.Things.GameCameras.Blending;
using Slipways.Main.Things.GameCameras.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Structures;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Things.GameCameras.Control
{
    [SpawnsView(typeof(VCloseupCameraController), true)]
    public class CloseupCameraController : Element<GameCamera>, ICameraController, IEventSource
    {
        [Saved]
        public Vector3 Offset { get; private set; }
        [Saved]
        public float FOV { get; private set; }
        
        /// <summary>
        /// Transition progress from 0 to 1. Activate and Deactivate use exactly 0 and 1 as their
        /// "already done" checks.
        /// </summary>
        private float _cut;
        private INode LastFocus { get; set; }

        private const float SafeTransitionTime = 0.5f;

        private bool LimitMotion => SettingKinds.MinimizeMotion.Grab(World);

        public bool IsActive => _cut >= 0.3f;
        public INode CurrentFocus => IsActive ? LastFocus : null;
        
        public VCloseupCameraController View => (VCloseupCameraController) MainView;

        public CloseupCameraController() {
        }

        public CloseupCameraController(Vector3 offset, float fov) {
            Offset = offset;
            FOV = fov;
        }

        public CameraPosition DesiredPosition() {
            // With normal motion, resistances of 0.87 and 0.9 are used instead of the 0.01 used
            // below.
            if (!LimitMotion) {
                return new CameraPosition() {
                    focusOn = LastFocus?.NodeView.Center ?? Vector3.zero,
                    offset = Offset,
                    fov = new LerpTarget<float>(FOV, 0.9f),
                    offsetResistance = 0.87f,
                    focusResistance =  0.87f
                };
            }
            
            // Under minimized motion, until the cut passes 0.6, this returns the main controller's
            // framing with near-zero resistances. The close-up framing is returned only once the
            // cut is past 0.6.
            if (_cut < 0.6f) {
                var camPos = World.Only<MainCameraController>().DesiredPosition();
                camPos.offsetResistance = 0.01f;
                camPos.focusResistance = 0.01f;
                camPos.fov = new LerpTarget<float>(camPos.fov.target, 0.01f);
                return camPos;
            }

            return new CameraPosition() {
                focusOn = LastFocus?.NodeView.Center ?? Vector3.zero,
                offset = Offset,
                fov = new LerpTarget<float>(FOV, 0.01f),
                offsetResistance = 0.01f,
                focusResistance = 0.01f
            };
        }

        public int Priority => IsActive ? 1 : -1;

        public void MoveBy(Vector3 delta) {
        }

        public void ZoomBy(int zoom) {
        }

        public void Activate(INode focus) {
            // Already fully cut in, so the focus is kept and nothing restarts. A partly finished
            // motion-safe transition has _cut below 1 and does restart.
            if (_cut == 1) return;
            // Completing, rather than just stopping, every tween tagged with this lets a running
            // opposite transition run its final callbacks before _cut is set again here.
            DOTween.Kill(this, true);

            LastFocus = focus;

            if (!LimitMotion) {
                _cut = 1;
                Trigger(CameraController.Events.PriorityChanged, this);
                World.Only<CameraBlender>().FadeTo(View.closeupCamera, 0.2f).SetId(this);
            }
            else {
                _cut = 0;
                World.Only<CameraBlender>().MotionSafeCutTo(View.closeupCamera, SafeTransitionTime).SetId(this);
                DOTween.To(() => _cut, v => {
                    _cut = v;
                    Trigger(CameraController.Events.PriorityChanged, this);
                }, 1, SafeTransitionTime).SetId(this);
            }
        }

        public Tween Deactivate() {
            // Mirrors Activate: does nothing when already fully out, and completes pending tagged
            // tweens first.
            if (_cut == 0) return null;
            DOTween.Kill(this, true);

            if (!LimitMotion) {
                _cut = 0;
                Trigger(CameraController.Events.PriorityChanged, this);
                // Returns the blend tween so a caller can wait for the return to the main camera.
                return World.Only<CameraBlender>().FadeTo(Services.Get<CameraService>().Camera, 0.2f).SetId(this);
            }
            
            _cut = 1;
            World.Only<CameraBlender>().MotionSafeCutTo(Services.Get<CameraService>().Camera, SafeTransitionTime).SetId(this);
            return DOTween.To(() => _cut, v => {
                _cut = v;

                // The labels canvas layer stays hidden while the close-up is active. It reappears
                // once _cut drops to 0.3 or below, and only this branch toggles it.
                Services.Get<CanvasService>().Layer(CanvasLayer.Labels).gameObject.SetActive(!IsActive);
                
                Trigger(CameraController.Events.PriorityChanged, this);
            }, 0, SafeTransitionTime).SetId(this);
        }
    }
}
