/*
 * Drives a world-space cursor model from gamepad sticks. Each realtime tick it may pull the cursor
 * toward a snapping target and then re-queries the selection, and the selected object's pad logic
 * becomes its child. It is active only while the input method is Gamepad and its root pad ancestor
 * is the top of the PadStack. Instances come from Setup, which applies the default safe area
 * before the caller's configuration runs.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using System;
    using System.Collections.Generic;
    using Meve.BuiltinServices;
    using Meve.Utilities;
    using Meve.Worlds.Events;
    using Meve.Worlds.Models;
    using Meve.Worlds.Persistence.Attributes;
    using Meve.Worlds.UI;
    using Meve.Worlds.UI.Events;
    using Slipways.General.InputMethods;
    using Slipways.General.Timing;
    using Slipways.Main.States;
    using Slipways.Main.Things.GameCameras;
    using Slipways.Main.Things.Nodes;
    using Slipways.Main.Things.Nodes.Views;
    using UnityEngine;

    [Transient]
    public class PadCursorControl : PadAware, IRealtimeDependent
    {
        /// <summary>
        /// Receives the cursor's world position and returns the model there, or null for none.
        /// </summary>
        public delegate IPositionedModel SelectionFn(Vector2 positionWS);
        public delegate IViewWithRadius ViewResolverFn(IModel selected);

        public static class Events
        {
            public static readonly Meve.Worlds.Events.Event<IPositionedModel> SelectionChanged =
                new("SelectionChanged");
        }

        public IPositionedModel SelectedModel { get { return _selected.Value; } }
        public bool IsActive { get { return _active.Value; } }

        private Latch<bool> _active = false;
        private Latch<IPositionedModel> _selected = new(null);
        private IPositionedModel _cursorModel;
        private CameraService _camSrv;
        /// <summary>
        /// Viewport-space rectangles, from 0 to 1 on each axis. Leaving the safe area restarts the
        /// cursor at screen centre, and leaving the scrolling area pans the camera.
        /// </summary>
        private Rect _screenSafeArea = new(0.15f, 0.15f, 0.7f, 0.7f);
        private Rect _scrollingArea = new(0.2f, 0.2f, 0.6f, 0.6f);
        /// <summary>
        /// Filled by UseStick. MovementSpeed reads it for evt.Stick, so only sticks registered
        /// through UseStick have a speed.
        /// </summary>
        private Dictionary<int, float> _stickSpeeds = new Dictionary<int, float>();
        /// <summary>
        /// Set from stick input and multiplied by 0.7 each tick. Snapping waits until it falls
        /// below 0.5, so the cursor is not pulled while the player steers.
        /// </summary>
        private float _inputStrength;
        /// <summary>
        /// Set when the control goes inactive and cleared by the first non-zero stick input, so a
        /// returning cursor is not snapped before the user moves it.
        /// </summary>
        private bool _delaySnap;
        private SelectionFn _selectionFn;
        private SelectionFn _snappingFn;
        private ViewResolverFn _viewResolverFn;

        private PadCursorControl(IPositionedModel cursorModel)
        {
            _cursorModel = cursorModel;
        }

        public static PadCursorControl Setup(IModel owner, Action<PadCursorControl> setup)
        {
            // The owner is cast to IPositionedModel and becomes the cursor, so owners must
            // implement it.
            return SetupModel(owner, new PadCursorControl((IPositionedModel)owner), pcc =>
            {
                pcc.SafeArea(new(0.15f, 0.15f, 0.7f, 0.7f));

                setup(pcc);
            });
        }

        public void UseStick(int stick, float relativeSpeed = 1.0f, string hint = null)
        {
            _stickSpeeds[stick] = relativeSpeed;
            this.Stick(stick)
                .Hint(hint)
                .Handle(MoveCursor)
                ;
        }

        public void SafeArea(Rect area)
        {
            _screenSafeArea = area;
            // Shrinks the area by 0.05 on each side. For example, (0.15, 0.15, 0.7, 0.7) gives min
            // (0.2, 0.2) and size (0.6, 0.6), the default scrolling area.
            _scrollingArea = new Rect(area.min + new Vector2(0.05f, 0.05f), area.size - new Vector2(0.1f, 0.1f));
        }

        public void SelectObjectsWith(SelectionFn fn)
        {
            _selectionFn = fn;
        }

        public void SnapToObjectsWith(SelectionFn fn)
        {
            _snappingFn = fn;
        }

        public void ResolveViewsWith(ViewResolverFn fn)
        {
            _viewResolverFn = fn;
        }

        protected override void OnInitialize()
        {
            _camSrv = Services.Get<CameraService>();
            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<UIInputMethodSwitching>(),
                UIInputMethodSwitching.Events.InputMethodSwitched,
                this, WhenMethodSwitched);

            // Activity depends on the PadStack's top, so it is re-checked on every stack change
            // and once right away.
            World.Only<PadStack>().ListenTo
                (Model.Events.AfterChanged, CheckIfActive, this);
            CheckIfActive();
        }

        public void RealtimePassed(float dt)
        {
            if (!_active.Value)
            {
                return;
            }

            // Snapping ignores the stick: it moves half the remaining gap per tick. A gap of 1.0
            // goes to 0.5, then 0.25, and so on; once it is under 0.001 the rest is covered
            // exactly. The null event skips the deltaTime and speed scaling.
            if (_snappingFn != null && !_delaySnap)
            {
                var pos = _cursorModel.Position;
                var nearest = _snappingFn(pos);
                if (nearest != null && _inputStrength < 0.5f)
                {
                    var diff = nearest.Position - pos;
                    if (diff.magnitude >= 0.001f)
                    {
                        MoveCursor(null, diff * 0.5f);
                    }
                    else if (diff != Vector2.zero)
                    {
                        MoveCursor(null, diff);
                    }
                }
            }

            if (_selectionFn != null)
            {
                var pos = _cursorModel.Position;
                // Queried every tick. UpdateSelection does nothing while the result is unchanged.
                var selected = _selectionFn(pos);
                UpdateSelection(selected);
            }

            _inputStrength *= 0.7f;
        }

        private void WhenMethodSwitched(InputMethod newMethod)
        {
            if (newMethod == InputMethod.Gamepad)
            {
                // Returning to the gamepad recentres the cursor before activity is re-evaluated.
                ResetToCenter();
            }
            CheckIfActive();
        }

        private void CheckIfActive()
        {
            // Walks up to the root of the pad hierarchy, because the PadStack holds roots.
            IPadAware myTopModel = this;
            while (myTopModel.Parent != null)
            {
                myTopModel = myTopModel.Parent;
            }

            var isActive = GameState.Current.InputMethod == InputMethod.Gamepad &&
                World.Only<PadStack>().Top == myTopModel;

            if (_active.WasNot(isActive))
            {
                if (!isActive)
                {
                    // Clearing the selection also drops the selected object's child pad logic.
                    UpdateSelection(null);
                    _delaySnap = true;
                }
                TriggerChange();
            }
        }

        private void UpdateSelection(IPositionedModel selected)
        {
            if (_selected.WasNot(selected))
            {
                ClearChildren();
                if (selected != null)
                {
                    IPadAware childPadLogic = null;
                    // The selected model's own pad logic wins. Otherwise the view from
                    // _viewResolverFn is tried, so a resolver is required whenever selected models
                    // do not implement ISupportsPad.
                    if (selected is ISupportsPad support1)
                    {
                        childPadLogic = support1.PadLogic;
                    }
                    else if (_viewResolverFn(selected) is ISupportsPad support2)
                    {
                        childPadLogic = support2.PadLogic;
                    }

                    if (childPadLogic != null)
                    {
                        AddChild(childPadLogic);
                    }
                }

                Trigger(Events.SelectionChanged, selected);
                Trigger(PadStack.Events.RefreshNeeded, this);
                TriggerChange();
            }
        }

        private UIResult MoveCursor(UIEPadStick evt)
        {
            // A centred stick changes nothing but is still reported as handled.
            if (evt.StickPosition != Vector2.zero)
            {
                var input = evt.StickPosition;
                input = ApplyInputCurve(input);
                MoveCursor(evt, input);

                _delaySnap = false;
                // Uses the curved input. For example, a curved magnitude of 0.1 gives a strength
                // of 0.3, which allows snapping, while 0.2 gives 0.6, which blocks snapping until
                // one decay brings it to 0.42.
                _inputStrength = Mathf.Clamp01(input.magnitude * 3.0f);
            }

            return UIResult.Handled;
        }

        public void MoveCursor(UIEPadStick evt, Vector2 moveDelta)
        {
            var currentPosition = _cursorModel.Position;

            var currentPositionInScreenSpace =
                (Vector2)_camSrv.Camera.WorldToViewportPoint(currentPosition);

            // Outside the safe area, movement restarts from screen centre instead of from an
            // off-screen position.
            if (!_screenSafeArea.Contains(currentPositionInScreenSpace))
            {
                // the cursor has started a new session, far away from shown stuff
                currentPosition = CenterOfScreenInWorldSpace;
            }

            var targetDelta = moveDelta;
            if (evt != null)
            {
                // Stick events scale by frame time and stick speed. Calls without an event apply
                // moveDelta as raw world units.
                targetDelta *= Time.deltaTime * MovementSpeed(evt.Stick);
            }
            var targetPosition = currentPosition + targetDelta;
            var score = (Vector2)_camSrv.Camera.WorldToViewportPoint(targetPosition);
            // The camera pans by the same delta when the target leaves the scrolling area. The
            // cursor still moves to the target.
            if (!_scrollingArea.Contains(score))
            {
                World.Only<GameCamera>().MoveBy(targetDelta);
            }
            _cursorModel.MoveTo(targetPosition);
        }

        public void ResetToCenter()
        {
            _cursorModel.MoveTo(CenterOfScreenInWorldSpace);
        }

        private Vector2 CenterOfScreenInWorldSpace
        {
            get
            {
                // Projects the viewport centre onto the plane at z = 0.
                return (Vector2)_camSrv.WorldPositionFromViewportAtZ(Vector2.one * 0.5f, 0.0f);
            }
        }

        private float MovementSpeed(int stick)
        {
            const float dampningFactor = 15.0f;
            var baseSpeed = _stickSpeeds[stick];
            // For example, a relative speed of 0.16 at an EffectiveZoom of 1 gives 15 × 0.16 = 2.4
            // world units per second at full tilt.
            return dampningFactor * baseSpeed * World.Only<GameCamera>().EffectiveZoom;
        }

        private Vector2 ApplyInputCurve(Vector2 stickInput)
        {
            // Cubic response that keeps the direction: a half tilt gives 0.125, and magnitudes
            // above 1 are clamped to 1.
            return stickInput.normalized *
                Mathf.Pow(Mathf.Clamp01(stickInput.magnitude), 3.0f);
        }
    }
}
