using Meve.Async;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.GameData.Seeds;
using Slipways.General.Maths;
using Slipways.General.UI.Paged;
using UnityEngine;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using UnityEngine.EventSystems;
using DG.Tweening;
using Slipways.General.Animations;

namespace Slipways.Toplevel.Preps.Views.Galaxies
{
    /// <summary>
    /// Seed picker: dragging across the galaxy chooses a sector position, or snaps to fixed seeds
    /// when the selection is locked down.
    /// </summary>
    [UsesPrefab("Preparation/VSeedMap")]
    public class VSeedMap
        : View<UIMSeedMap>, IUIAware, IPageView, IHoverableView, ISupportsPadNavigation, ICursorOnHover
    {
        private VCGalaxyAnimations _anims;
        private HVGalaxyBackdrop _galaxy;
        private Tween _outTween;
        private Vector2 _lastPosition;
        
        private HVSeedPointer _pointerView;
        
        
        public override Transform DetermineHost()
        {
            return Services.Get<Meve.BuiltinServices.CameraService>().Camera.transform;
        }

        protected override void OnMount() {
            transform.localPosition = Target.Position;
            transform.localRotation = Quaternion.Euler(Target.Rotation);
            
            _galaxy = HVGalaxyBackdrop.Spawn(ViewSystem, new HVGalaxyBackdrop.Settings() {
                Owner = this,
                Position = Vector3.back * 0.7f,
                Size = Target.Size * 2.4f,
            });

            _anims = GetComponent<VCGalaxyAnimations>();
            _anims.Setup(new() {
                position = Target.Position, 
                rotation = Quaternion.Euler(Target.Rotation), 
                size = Target.Size,
                galaxy = _galaxy,
            });

            // A far-off sentinel so the first drag event always moves past the 8-pixel threshold.
            _lastPosition = Vector2.one * 10000;

            _pointerView = HVSeedPointer.Spawn(ViewSystem, new HVSeedPointer.Settings {
                owner = this,
                galaxy = _galaxy,
            });
            
            // Each allowed seed gets a marker when the choice is limited to fixed seeds.
            if (Target.IsLockedDown) {
                foreach (var seed in World.Only<UIMSeedSelection>().CurrentSettings.LockedToSeeds) {
                    var sector = World.Only<Seeding>().SectorForSeed(seed);
                    Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnHeadless<HVLockedSeed>(transform).Setup(this, sector);
                }
            }
            
            Update();
            AnimateIn();
        }

        protected override Pollable OnDiscard()
        {
            if (_outTween == null)
                _outTween = AnimateOut(PagingDirection.Back);

            return _outTween.WaitFor();
        }

        public MouseCursor Cursor => Target.ReadOnly ? MouseCursor.DefaultArrow : MouseCursor.PointyHand;

        public UIResult Handle(UIEvent evt)
        {
            // Input is ignored during the entry and exit animations.
            if (ViewState != ViewState.Active)
                return UIResult.Ignored;
            if (Target.ReadOnly)
                return UIResult.Ignored;

            if (evt is UIEMouseDown {IsLeft: true, WithoutModifiers: true})
            {
                // Locked selections snap on click and never start a drag.
                if (Target.IsLockedDown)
                    WhenDraggedTo(evt.Position);
                else
                    World.Only<Dragging>().InitiateDrag(this, (UIEMouseDown) evt);
                
                return UIResult.Handled;
            }

            if (evt is UIEDrag drag)
            {
                // Changes only after the pointer moves more than 8 pixels, which also limits the
                // hover sound.
                if ((drag.Position - _lastPosition).magnitude > 8f) {
                    WhenDraggedTo(evt.Position);
                
                    _lastPosition = evt.Position;
                    SoundCue.ButtonHover.Trigger().Exclude("seed_change").Play();
                }

                // Resetting the sentinel makes the next drag register on its first event.
                if (drag is UIEEndDrag)
                    _lastPosition = Vector2.one * 10000;
                
                return UIResult.Handled;
            }
            
            return UIResult.Ignored;
        }

        private void WhenDraggedTo(Vector2 mousePosition) {
            var n = ScreenPointToNormalizedPosition(mousePosition);
            
            if (Target.IsLockedDown) {
                World.Only<UIMSeedSelection>().MoveToClosestLocked(n);
                SoundCue.ScenarioSelect.Play();
            } else {
                // Free selection is stored as angle and distance from the centre, not as a point.
                var (angle, distance) = Seeding.NormalizedPositionToAngleDistance(n);
                World.Only<UIMSeedSelection>().MoveToAndAdjustSectorType(angle, distance);
            }
        }

        public Vector2 ScreenPointToNormalizedPosition(Vector2 screenPoint) {
            var ray = Services.Get<Meve.BuiltinServices.CameraService>().Camera.ScreenPointToRay(screenPoint);
            var plane = _galaxy.GetWorldPlane();
            // The raycast result is ignored; a ray parallel to the plane gives distance 0, and so
            // the ray origin is used.
            plane.Raycast(ray, out var dist);
            var position = ray.GetPoint(dist);
            // Divided by backdrop size so positions are in galaxy units; the map edge lands near
            // ±0.5 if the plane spans the whole size.
            return _galaxy.GalaxyPlaneTransform.InverseTransformPoint(position) / _galaxy.CurrentSettings.Size;
        }

        private void Update() {
            _anims.UpdateTwist(transform);
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn) {
            // The array may hold a null entry when the pointer or its preview is missing.
            png.AddItems(new IPadAware[] { _pointerView?.PreviewView?.PadLogic }, group: "pointer");
        }
        
        private void AnimateIn()
        {
            _anims.AnimateIn();
        }

        private Tween AnimateOut(PagingDirection direction)
        {
            return _anims.AnimateOut(direction);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            if (_outTween == null)
            {
                _outTween = AnimateOut(direction);
                Discard(false);
            }

            // Seconds the paging system should wait before moving on; a bit longer when going
            // back.
            return direction == PagingDirection.Forward ? 0.21f : 0.3f;
        }
    }
}
