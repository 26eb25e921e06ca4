/*
 * Turns mouse, keyboard and gamepad input on the map into camera scrolling, zooming, map clicks
 * and probe launches. Input handlers only record what should happen this frame (a drag offset, a
 * summed keyboard direction, the strongest stick vector). Update then applies these to the
 * GameCamera once per frame and clears them, so several events in one frame merge into one move. A
 * mouse press looks up the user's drag binding for that button and hands the gesture to Dragging.
 * A quick plain left release is passed to the game state as a "map_click". Gamepad bindings are
 * registered once at initialization, including a map cursor whose position seeds gamepad probe
 * drags.
 */
using System.Collections.Generic;
using Meve.BuiltinServices;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Features;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Keybindings;
using Slipways.General.Maths;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.HUDs;
using Slipways.Main.Empires.Views;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using Slipways.Main.Things.GameCameras;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Probes;
using Slipways.Menus.InteractivePages;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Slipways.Main.Things.Maps.Views;

[NoPrefab]
public class VMap : View<Map>, IUIAware, IInteractionLayerMember
{
    private const float ProbeMouseHoldTime = 0.12f;
    /// <summary>
    /// A plain left release counts as a click only if it comes within this many seconds of the last
    /// mouse down; slower releases are ignored here.
    /// </summary>
    private const float ClickInterpretationTimeLimit = 0.25f;
    private CameraService _cameraService = null!;
    /// <summary>
    /// World-space offset summed from drag events; UpdateCameraPosition applies it and resets it
    /// every frame.
    /// </summary>
    private Vector2 _drag = Vector2.zero;
    /// <summary>
    /// Factor from 0 to 1 that scales keyboard scroll speed. It eases toward 1 while a scroll key
    /// is held and back toward 0 after release, so the camera speeds up and then coasts to a stop.
    /// </summary>
    private float _keyboardHold;
    /// <summary>
    /// Smoothed keyboard scroll direction. It is kept after release so coasting continues the same
    /// way until _keyboardHold reaches zero.
    /// </summary>
    private Vector2 _keyboardLastDir = Vector2.zero;
    /// <summary>
    /// Sum of this frame's keyboard scroll deltas; ScrollWithKeyboard discards the previous frame's
    /// value on its first call in a new frame.
    /// </summary>
    private Vector2 _keyboardScroll = Vector2.zero;
    private const float KeyboardScrollSpeed = 0.45f;
    /// <summary>
    /// Strongest stick vector reported this frame, chosen in ScrollWithGamepad.
    /// </summary>
    private Vector2 _gamepadScroll = Vector2.zero;
    private const float GamepadScrollSpeed = 0.45f;
    /// <summary>
    /// Handle checks these entries in enumeration order and acts on the first binding that matches.
    /// An entry with a non-zero scroll is never treated as a zoom.
    /// </summary>
    private static readonly Dictionary<Setting<TwoSlotKeyBinding>, BoundAction> KeyMapping = new()
    {
        [SettingKinds.KeyScrollUp] = new BoundAction { scroll = Vector2.up },
        [SettingKinds.KeyScrollDown] = new BoundAction { scroll = Vector2.down },
        [SettingKinds.KeyScrollLeft] = new BoundAction { scroll = Vector2.left },
        [SettingKinds.KeyScrollRight] = new BoundAction { scroll = Vector2.right },
        [SettingKinds.KeyZoomOut] = new BoundAction { zoom = 1 },
        [SettingKinds.KeyZoomIn] = new BoundAction { zoom = -1 },
    };

    /// <summary>
    /// Time of the last keyboard zoom step, used to allow at most one step per 0.03 seconds.
    /// </summary>
    private float _keyboardZoomTime;
    /// <summary>
    /// Frame of the last mouse-wheel zoom, so the wheel zooms at most one step per frame.
    /// </summary>
    private int _mouseZoomFrame;
    private int _lastKeyboardScrollUpdate;
    private int _lastGamepadScrollUpdate;

    /// <summary>
    /// Seconds left until the next gamepad zoom step. It may go negative, and ZoomWithGamepad
    /// refills it once per step taken.
    /// </summary>
    private float _gamepadZoomRepeat;
    private int _lastGamepadZoomFrame;
    /// <summary>
    /// Interval between repeated gamepad zoom steps at the lightest counted trigger pressure; a
    /// harder press divides it by up to 5.
    /// </summary>
    const float GamepadZoomDelay = 1f / 4;

    private float _mouseDownTimestamp;

    protected override void OnInitialize()
    {
        _cameraService = Services.Get<CameraService>();
        World.Only<UISystem>().AddElement(new AlwaysPresentHandlers(UIContext.UI, this));
        SetupGamepad();
    }

    private void Update()
    {
        UpdateCameraPosition();
    }

    private void UpdateCameraPosition()
    {
        // Drag, gamepad and keyboard motion are applied one after another, so in a frame where
        // several are active their moves add up.
        var cam = World.Only<GameCamera>();
        if (_drag != Vector2.zero)
        {
            cam.MoveBy(_drag);
            _drag = Vector2.zero;
        }

        if (_gamepadScroll != Vector2.zero)
        {
            var zoom = cam.EffectiveZoom;
            // Scaling by EffectiveZoom makes the pan scale with the camera's zoom value, and
            // Time.deltaTime*60 equals 1 at 60 fps. At 60 fps a full stick therefore moves 0.45 ×
            // zoom world units per frame.
            cam.MoveBy(_gamepadScroll * zoom * GamepadScrollSpeed * Time.deltaTime * 60);
            _gamepadScroll = Vector2.zero;
        }

        if (_keyboardScroll != Vector2.zero)
        {
            // The ease rate is 0.92 when deltaTime*60 is 1 and drops at lower frame rates. For
            // example, at 30 fps: 0.92 + (0.8 − 0.92) × 2 = 0.68, then clamped to [0, 1].
            var holdHoldSpeed = Mathf.Clamp01(Mathf.LerpUnclamped(0.92f, 0.8f, Time.deltaTime * 60));
            _keyboardHold = Lerps.DtLerpAndSnap(_keyboardHold, 1, holdHoldSpeed, 0.01f);
            _keyboardLastDir = Lerps.DtLerp(_keyboardLastDir, _keyboardScroll.normalized, 0.75f);
            // Cleared every frame, so scrolling only keeps ramping while UIEKeyHeld events keep
            // arriving.
            _keyboardScroll = Vector3.zero;
        }
        else if (_keyboardHold > 0f)
        {
            // After release the factor falls toward 0, at rate 0.85 at 60 fps, which gives the
            // coasting stop.
            var holdFallSpeed = Mathf.Clamp01(Mathf.LerpUnclamped(0.85f, 0.78f, Time.deltaTime * 60));
            _keyboardHold = Lerps.DtLerpAndSnap(_keyboardHold, 0, holdFallSpeed, 0.01f);
        }

        if (_keyboardHold > 0f)
        {
            var zoom = cam.EffectiveZoom;
            // Only the direction of _keyboardLastDir is used. Speed comes from zoom,
            // KeyboardScrollSpeed, the frame-rate factor and the hold ramp.
            var delta = _keyboardLastDir.normalized * zoom * KeyboardScrollSpeed * Time.deltaTime * 60 * _keyboardHold;
            cam.MoveBy(delta);
        }
        else
        {
            // Once the hold factor is zero, the direction is reset so the next key press eases in
            // from nothing.
            _keyboardLastDir = Vector2.zero;
        }
    }

    private void DraggedBy(Vector3 delta)
    {
        // Subtracted so the camera moves opposite to the cursor. Dragging the map right moves the
        // camera left, and the grabbed point stays under the pointer.
        _drag -= (Vector2) delta;
    }

    private void ScrollWithKeyboard(Vector2 delta)
    {
        // Keys held at the same time add up. Up plus right gives (0.45, 0.45), which
        // UpdateCameraPosition normalizes to a diagonal.
        if (_lastKeyboardScrollUpdate != Time.frameCount)
        {
            _keyboardScroll = Vector2.zero;
            _lastKeyboardScrollUpdate = Time.frameCount;
        }

        _keyboardScroll += delta;
    }

    private void ScrollWithGamepad(Vector2 delta)
    {
        // Without the controller feature flag, stick input never reaches the camera.
        if (!FeatureFlags.ControllerSupport)
        {
            return;
        }

        if (_lastGamepadScrollUpdate != Time.frameCount)
        {
            _lastGamepadScrollUpdate = Time.frameCount;
            _gamepadScroll = Vector2.zero;
        }

        // The new delta replaces the stored one when its squared magnitude is at least the stored
        // vector's magnitude. A zero stick reading (0 ≥ 0) therefore only sticks when nothing
        // larger has been stored.
        if (delta.sqrMagnitude >= _gamepadScroll.magnitude)
        {
            _gamepadScroll = delta;
        }
    }

    private UIResult HandleMouseDown(UIEMouseDown evt)
    {
        var settings = World.Only<UserSettings>();
        var minimizeDrags = settings.Get<bool>(SettingKinds.MinimizeDrags);

        DragBinding? binding = null;

        // These checks run in order, so if several button flags were set, middle beats right and
        // right beats left.
        if (evt.IsLeft)
        {
            binding = settings.Get<DragBinding>(SettingKinds.LeftDrag);
        }
        if (evt.IsRight)
        {
            binding = settings.Get<DragBinding>(SettingKinds.RightDrag);
        }
        if (evt.IsMiddle)
        {
            binding = settings.Get<DragBinding>(SettingKinds.MiddleDrag);
        }
        if (binding is null)
        {
            return UIResult.Ignored;
        }

        _mouseDownTimestamp = Time.time;

        if (ReferenceEquals(binding, DragBinding.ScrollMap))
        {
            // While any ModalUI exists, a left-button map scroll is declined; other buttons can
            // still scroll.
            if (evt.IsLeft && World.Any<ModalUI>() is not null)
            {
                return UIResult.Ignored;
            }
            World.Only<Dragging>().InitiateDrag(this, evt, false, ProbeMouseHoldTime, false, null);
            return UIResult.Handled;
        }

        if (ReferenceEquals(binding, DragBinding.LaunchProbe))
        {
            if (!evt.WithoutModifiers)
            {
                return UIResult.Ignored;
            }

            if (!GameState.Current.LayerEnabled(InteractionLayer.MapObjects))
            {
                return UIResult.Ignored;
            }

            _mouseDownTimestamp = Time.time;

            // The probe position is the cursor projected onto the z = 0 plane, captured now. The
            // factory lambdas below create the probe there whenever Dragging runs them.
            var worldPosition = _cameraService.WorldPositionFromScreenAtZ(evt.Position, 0);

            // With the minimize-drags setting on, the probe drag is started with different flags
            // and no hold time. It is refused while any unpinned node popup is open.
            if (minimizeDrags)
            {
                if (World.Only<UIMNodePopups>().AnyUnpinnedPopups)
                {
                    return UIResult.Ignored;
                }
                World.Only<Dragging>().InitiateDrag(null, evt, true, null, true, () =>
                    World.Add(new PlannedProbe(worldPosition)).MainView
                );
            }
            else
            {
                World.Only<Dragging>().InitiateDrag(null, evt, false, ProbeMouseHoldTime, false, () =>
                    World.Add(new PlannedProbe(worldPosition)).MainView
                );
            }
            return UIResult.Handled;
        }

        return UIResult.Ignored;
    }

    public UIResult Handle(UIEvent evt)
    {
        switch (evt)
        {
            case UIEMouseDown mouseDown:
                return HandleMouseDown(mouseDown);
            case UIEKeyHeld keyHeld:
            {
                var settings = World.Only<UserSettings>();
                foreach (var (key, action) in KeyMapping)
                {
                    if (settings.Get(key).MatchesEvent(keyHeld))
                    {
                        if (action.scroll != Vector2.zero)
                        {
                            var scroll = action.scroll * KeyboardScrollSpeed;
                            ScrollWithKeyboard(scroll);
                        }
                        else if (action.zoom != 0)
                        {
                            // Throttles held zoom keys. A repeat within 0.03 seconds returns
                            // Ignored rather than Handled.
                            if (Time.time - _keyboardZoomTime < 0.03f)
                            {
                                return UIResult.Ignored;
                            }

                            var cam = World.Only<GameCamera>();
                            _keyboardZoomTime = Time.time;
                            cam.ZoomBy(action.zoom);
                        }

                        return UIResult.Handled;
                    }
                }

                return UIResult.Ignored;
            }
            case UIEDraggedTo drag:
            {
                // Both screen points are projected onto the z = 0 plane. The delta is in world
                // units, so the map follows the cursor at any zoom.
                var last = _cameraService.WorldPositionFromScreenAtZ(drag.PreviousPosition, 0);
                var now = _cameraService.WorldPositionFromScreenAtZ(evt.Position, 0);
                var delta = now - last;
                DraggedBy(delta);
                return UIResult.Handled;
            }
            case UIEMouseScroll scroll:
            {
                var cam = World.Only<GameCamera>();
                // Only the sign of the wheel delta matters, with one step per frame; extra wheel
                // events in the same frame are still reported as Handled.
                if (_mouseZoomFrame != Time.frameCount)
                {
                    cam.ZoomBy(scroll.Delta > 0 ? 1 : -1);
                    _mouseZoomFrame = Time.frameCount;
                }
                return UIResult.Handled;
            }
            case UIEMouseUp { IsLeft: true, WithoutModifiers: true } mouseUp:
            {
                if (Time.time - _mouseDownTimestamp > ClickInterpretationTimeLimit)
                {
                    return UIResult.Ignored;
                }

                var state = GameState.Current;
                if (!state.LayerEnabled(InteractionLayer.MapObjects))
                {
                    return UIResult.Ignored;
                }

                // The game state gets the first say on a map click; if it ignores it, control
                // falls through to the final Ignored.
                var result = state.ReactToUIEvent("map_click", mouseUp);
                if (result is not UIResult.Ignored)
                {
                    return result;
                }
                break;
            }
            case UIEKeyDown { Key: KeyCode.Escape } evtEsc:
                return HandleMainMenu(evtEsc);
        }

        return UIResult.Ignored;
    }

    private void SetupGamepad()
    {
        // Every gamepad binding is registered here once, from OnInitialize.
        PadAware.Setup(this, pa =>
        {
            pa.StackMember(true);

            pa.Navigation()
                .Hint("enter_hud_navigation", HintPriority.AccessHUD, null)
                .Do(nav =>
                {
                    // Only navigation from stick 4 moves focus onto the HUD; other navigation is
                    // dropped here.
                    if (nav.Stick == 4)
                    {
                        World.Add(new PadHudFocus(nav.Direction));
                    }
                });

            pa.Stick(1)
                .Global()
                .Do(stk =>
                {
                    ScrollWithGamepad(stk.StickPosition);
                });

            pa.Axis(9)
                .Global()
                .Do(tl =>
                {
                    // Both triggers go through ZoomWithGamepad, which shares one per-frame guard,
                    // so only the first trigger handled in a frame can zoom.
                    ZoomWithGamepad(1, tl);
                });

            pa.Axis(10)
                .Global()
                .Do(tr =>
                {
                    ZoomWithGamepad(-1, tr);
                });

            pa.Button(7).Handle(HandleMainMenu);

            pa.Button(0)
                .Hint("send_probe", HintPriority.GlobalDefault, null)
                .Handle(HandlePadProbe);

            pa.Button(1)
                .Hint(UIHintLocation.UndoButton(), null)
                .Do(() =>
                {
                    World.Only<CommandIssuer>().AttemptUndo(UndoType.Manual);
                });

            pa.Button(2)
                .Hint(UIHintLocation.TabButton(1), null)
                .Do(() =>
                {
                    World.Only<UIMTabHUD>().Open(1);
                });

            pa.Button(3)
                .Hint(UIHintLocation.TabButton(2), null)
                .Do(() =>
                {
                    World.Only<UIMTabHUD>().Open(2);
                });

            pa.Button(5)
                .Hint(UIHintLocation.TurnButton(), null)
                .Do(() =>
                {
                    World.Only<Slipways.Main.Empires.Time>().View<VTurnButton>().SimulateClick();
                });

            pa.ButtonUpDown(4)
                .Global()
                .Hint("show_colonization_options", HintPriority.Help, null)
                .Handle(evt =>
                {
                    return World.Only<CommonControls>().HandleGamepad(evt);
                });

            // The cursor created here is the one HandlePadProbe later finds through World.Only.
            var cursor = World.Add(new MainMapCursor());
            pa.AddChild(cursor.PadAware);
        });
    }

    private UIResult HandleMainMenu(UIEvent evt)
    {
        // While a PagedUI is open, Escape and the menu button are not handled here.
        if (World.Any<PagedUI>() is not null)
        {
            return UIResult.Ignored;
        }

        var state = GameState.Current;
        if (!state.LayerEnabled(InteractionLayer.Hotkeys))
        {
            return UIResult.Ignored;
        }

        // The game state's "escape" handler runs first; only if it ignores the event does the
        // in-game menu tab open.
        var result = state.ReactToUIEvent(handlerKey: "escape", evt);
        if (result is not UIResult.Ignored)
        {
            return result;
        }

        World.Only<UIMTabHUD>().Open(typeof(UIMIngameMenuTab));
        return UIResult.Handled;
    }

    private UIResult HandlePadProbe(UIEPadButtonDown evt)
    {
        var state = GameState.Current;
        if (!state.LayerEnabled(InteractionLayer.MapObjects))
        {
            return UIResult.Ignored;
        }

        var positionWS = (Vector3) World.Only<MainMapCursor>().Position;
        // The cursor's world position is converted to screen space because the pad drag starts
        // from a screen point.
        var positionSS = (Vector2) Services.Get<CameraService>().Camera.WorldToScreenPoint(positionWS);

        // Shared by both lambdas below. The factory sets it, and limitPosition reads it; while it
        // is null, positions pass through unchanged.
        PlannedProbe? probe = null;

        var drag = World.Only<Dragging>().InitiatePadDrag(
            null,
            evt,
            from: positionSS,
            returnToStart: true,
            null,
            false,
            () =>
            {
                probe = World.Add(new PlannedProbe(positionWS));
                return probe.MainView;
            }
        );

        // If Dragging returns no drag, no PadDragHandler is added, but the press still counts as
        // Handled.
        if (drag is not null)
        {
            World.Add(
                new PadDragHandler(
                    drag,
                    new PadDragHandler.Settings
                    {
                        cancelButtons = new[] { 1, 2, 3, 5 },
                        limitPosition = pos =>
                        {
                            // Item2 of DesiredToActualProbePosition is used as the clamped
                            // position for the drag.
                            return probe?.DesiredToActualProbePosition(pos).Item2 ?? pos;
                        }
                    }
                )
            );
        }

        return UIResult.Handled;
    }
    
    private void ZoomWithGamepad(int direction, UIEPadAxis evt)
    {
        if (!FeatureFlags.ControllerSupport)
        {
            return;
        }

        if (_lastGamepadZoomFrame == Time.frameCount)
        {
            return;
        }
        // The per-frame guard is set before the dead-zone check, so a light press on one trigger
        // still blocks the other trigger for that frame.
        _lastGamepadZoomFrame = Time.frameCount;

        var axis = evt.AxisPosition;
        // Below 0.4 the trigger counts as released. The early return also skips the countdown, so
        // _gamepadZoomRepeat keeps whatever value it had.
        if (axis < 0.4f)
        {
            return;
        }
        // Rises linearly from 1 at 0.4 to 5 at 1.0. For example, an axis of 0.7 gives InverseLerp
        // 0.5, a multiplier of 3 and a step interval of 0.25 / 3 ≈ 0.083 seconds.
        var multplier = 1 + 4 * Mathf.InverseLerp(0.4f, 1.0f, axis);
        
        _gamepadZoomRepeat -= Time.deltaTime;

        // A countdown at zero or below steps at once, so the first press zooms immediately. A long
        // frame can run the loop several times and take several steps to keep pace.
        while (_gamepadZoomRepeat < 0)
        {
            _gamepadZoomRepeat += (GamepadZoomDelay / multplier);
            World.Only<GameCamera>().ZoomBy(direction);
        }
    }

    /// <summary>
    /// Places this view on the MapScrolling interaction layer.
    /// </summary>
    public InteractionLayer InteractionLayer => InteractionLayer.MapScrolling;

    /// <summary>
    /// A key's effect: a scroll direction, or a zoom step used only when the scroll is zero.
    /// </summary>
    private class BoundAction
    {
        public Vector2 scroll;
        public int zoom;
    }
}
