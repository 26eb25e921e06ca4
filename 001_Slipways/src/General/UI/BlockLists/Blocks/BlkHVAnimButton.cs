/*
 * A button driven by an Animator rather than a Unity Button. It tracks enabled, depressed, hovered
 * and held flags, resolves them into one ButtonState by a fixed priority, and fires the animator
 * trigger named after the new state on each change. A left press fires the click handlers at once.
 * A right click, or holding the left button for TapAndHoldTime seconds, fires the right-click
 * handlers. Every handler plays the click sound first, and the gamepad setup run on mount maps
 * button 0 to the same click.
 */
using System;
using System.Collections;
using Meve.Utilities;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using UnityEngine;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHVAnimButton : BlkHVModular, IUIAware, IFindableComponent, ICursorOnHover, ISupportsPad
    {
        public const float TapAndHoldTime = 0.4f;
        public enum ButtonState { Normal, Highlighted, Pressed, Disabled }

        public bool IsEnabled { get; private set; } = true;
        public bool IsDepressed { get; private set; }

        public Animator animator;

        private SoundCue _hoverSound = SoundCue.ButtonHover;
        private SoundCue _clickSound = SoundCue.ButtonClick;

        /// <summary>
        /// Holds the current and previous state; ReactToStateChange uses it to detect a change and
        /// to find the old trigger to reset.
        /// </summary>
        private Latch<ButtonState> _state = ButtonState.Normal;
        private bool _hovered;
        private bool _held;

        public object Action { get; private set; }
        public object ReferenceId { get; private set; }
        
        public ButtonState CurrentState => _state.Value;
        
        public string GamepadLabel { get; set; }
        private event Action _clickEvent;
        private event Action _rightClickEvent;

        protected override void OnMount()
        {
            SetupGamepad();
        }

        public void SetAction(HVBlockList list, object action)
        {
            // Throws on a second call. ReferenceId falls back to the action only if no reference
            // was set before.
            if (Action != null) throw new InvalidOperationException("Action can only be set once per button.");
            Action = action;
            ReferenceId ??= Action;
            OnClick(() => list.TriggerAction(action));
        }

        public void SetReference(object reference)
        {
            ReferenceId = reference;
        }

        public void SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            ReactToStateChange();
        }

        public void SetDepressed(bool depressed)
        {
            IsDepressed = depressed;
            ReactToStateChange();
        }

        public void SetSounds(SoundCue hover, SoundCue click)
        {
            _hoverSound = hover;
            _clickSound = click;
        }

        public void OnClick(Action callback)
        {
            _clickEvent += () =>
            {
                _clickSound.Play();
                callback.Invoke();
            };
        }

        public void OnRightClick(Action callback)
        {
            _rightClickEvent += () =>
                                {
                                    _clickSound.Play();
                                    callback.Invoke();
                                };
        }

        public void SkipAnimations()
        {
            // A destroyed Unity object compares equal to null, so calls arriving after destruction
            // do nothing.
            if (this == null) return;
            // Advances the animator by two large time steps so running transitions and state
            // animations finish immediately.
            animator.Update(100);
            animator.Update(100);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing application focus while held clears the hold, since the matching mouse-up may
            // never arrive.
            if (!hasFocus && _held)
            {
                _held = false;
                ReactToStateChange();
            }
        }

        public override UIResult Handle(UIEvent evt)
        {
            switch (evt)
            {
                case UIEMouseDown mouseDown:
                {
                    // A disabled button reports the press as Handled without running any handler.
                    if (!IsEnabled) return UIResult.Handled;
                    
                    if (mouseDown.IsLeft && mouseDown.WithoutModifiers)
                    {
                        // The click fires on press, not release. The hold flag and the
                        // tap-and-hold timer start only when right-click handlers exist.
                        _clickEvent?.Invoke();
                        _held = true;
                        ReactToStateChange();
                        if (_rightClickEvent is not null)
                            StartCoroutine(CoTapAndHoldTriggersRightClick());
                        return UIResult.Handled;
                    }

                    if (mouseDown.IsRight && mouseDown.WithoutModifiers)
                    {
                        _rightClickEvent?.Invoke();
                        return _rightClickEvent is null ? UIResult.Handled : UIResult.Handled;
                    }

                    break;
                }
                // Only a left release ends the hold; all other events fall through to the base
                // handler.
                case UIEMouseUp {IsLeft: true} mouseUp:
                    _held = false;
                    ReactToStateChange();
                    return UIResult.Handled;
            }

            return base.Handle(evt);
        }

        private IEnumerator CoTapAndHoldTriggersRightClick()
        {
            var time = 0f;

            // Checks the hold every frame, and a release before 0.4 s of accumulated frame time
            // ends the coroutine silently. Click handlers already ran at press time, so a full
            // hold fires both click and right-click.
            while (time < TapAndHoldTime)
            {
                if (!_held) yield break;
                
                time += Time.deltaTime;
                yield return null;
            }

            _rightClickEvent?.Invoke();
        }

        protected override void WhenHoverChanges(bool hovered)
        {
            if (hovered)
            {
                _hoverSound.Play();
            }
            
            _hovered = hovered;
            // Leaving the button cancels the hold, which also stops a pending tap-and-hold.
            if (!_hovered) _held = false;
            ReactToStateChange();
            
            HoverFunc?.Invoke(hovered);
        }

        private void ReactToStateChange()
        {
            if (this == null) return;
            if (_state.WasNot(ResolveState()))
            {
                // Trigger names are the enum names, so the animator needs triggers named Normal,
                // Highlighted, Pressed and Disabled.
                animator.ResetTrigger(_state.Previous.ToString());
                animator.SetTrigger(_state.Value.ToString());
                WhenButtonStateChanges(_state.Value);
            }
        }

        /// <summary>
        /// Priority is Disabled first, then Pressed (from SetDepressed or a mouse hold), then
        /// Highlighted, then Normal. For example, an enabled button that is hovered and held
        /// resolves to Pressed.
        /// </summary>
        private ButtonState ResolveState()
        {
            if (!IsEnabled) return ButtonState.Disabled;
            if (IsDepressed) return ButtonState.Pressed;
            if (_held) return ButtonState.Pressed;
            if (_hovered) return ButtonState.Highlighted;
            return ButtonState.Normal;
        }

        protected virtual void WhenButtonStateChanges(ButtonState state) { }

        MouseCursor ICursorOnHover.Cursor => !IsEnabled ? MouseCursor.DefaultArrow : MouseCursor;

        /// <summary>
        /// Used by the gamepad binding; it runs the click handlers only and leaves the hover and
        /// held state untouched.
        /// </summary>
        public void SimulateClick()
        {
            if (!IsEnabled) return;
            _clickEvent?.Invoke();
        }

        public PadAware PadLogic { get; protected set; }

        protected virtual void SetupGamepad()
        {
            PadLogic = PadAware.Setup(this, pa =>
                                            {
                                                pa.Transform(transform);
                                                pa.SupportsHover();
                                                var click = pa.Button(0).Do(SimulateClick);
                                                // A hint is attached only when GamepadLabel is
                                                // non-null at the time this setup runs.
                                                if (GamepadLabel != null)
                                                    click.Hint(GamepadLabel, HintPriority.Action);
                                            });
        }
    }
}
