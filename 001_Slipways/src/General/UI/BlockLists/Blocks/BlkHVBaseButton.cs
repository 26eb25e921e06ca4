/*
 * Wraps a Unity Button for block lists, adding sounds, a depressed look, a secondary action and
 * gamepad bindings. Primary clicks go through the Button's onClick, whose listeners skip while
 * Shift or Ctrl is held or right after a completed tap-and-hold. The secondary path runs on right
 * click, Shift+left click, a left hold of TapAndHoldTime or gamepad button 2, and is active only
 * when a secondary action or callback is registered. SetupGamepad rebuilds the pad bindings, and
 * the setters for labels, shortcuts and the secondary action call it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.InputMethods;
using Slipways.Main.States;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHVBaseButton : BlkHVModular, IFindableComponent, ICursorOnHover, IUIAware, ISupportsPad
    {
        #region UI References
        public Button button;
        public Image backingImage;
        public Image btnImgNormal;
        public Image btnImgPressed;
        public Image btnImgDisabled;
        public Image btnImgHighlight;
        public Image imgDepressed;
        public Animator animator;
        #endregion UI References

        private SoundCue _hoverSound = SoundCue.ButtonHover;
        private SoundCue _clickSound = SoundCue.ButtonClick;

        public object Action { get; private set; }
        public Action SecondaryAction { get; private set; }
        /// <summary>
        /// Missing keys read as null. The "main" key labels button 0 and the shortcut, and
        /// "secondary" labels button 2.
        /// </summary>
        public DefaultDict<string, string> _gamepadLabels = new((string)null);
        public bool RejectHoverWhenDisabled { get; set; }

        /// <summary>
        /// The reference id is the action itself, so it stays null until SetAction runs.
        /// </summary>
        public object ReferenceId => Action;

        private Sprite _normalSprite;
        private Sprite _hlSprite;
        private Sprite _pressedSprite;

        private List<Action> _onSecondaryCallbacks = new List<Action>();

        private PadButton _shortcut = null;

        /// <summary>
        /// Set by a completed tap-and-hold and cleared on the next mouse down or SimulateClick.
        /// This stops the release that ends the hold, which Unity's Button turns into onClick, from
        /// also firing the primary click.
        /// </summary>
        private bool _suppressClick;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            SetCursor(MouseCursor.PointyHand);
            // The original sprites are cached so SetDepressed can swap back after showing the
            // pressed sprite.
            _normalSprite = btnImgNormal?.sprite;
            _hlSprite = btnImgHighlight?.sprite;
            _pressedSprite = btnImgPressed?.sprite;

            SetupGamepad();
        }

        public virtual void SetAction(HVBlockList list, object action)
        {
            // Throws on a second call.
            if (Action != null) throw new InvalidOperationException("Action can only be set once per button.");
            Action = action;
            OnClick(() => list.TriggerAction(action));
        }

        public void SetSecondaryAction(HVBlockList list, object action)
        {
            SecondaryAction = () => list.TriggerAction(action);
            // Rebinding adds pad button 2 now that a secondary action exists.
            SetupGamepad();
        }

        public void OnSecondaryClick(Action action)
        {
            // These callbacks run in registration order before SecondaryAction. The pad bindings
            // are not rebuilt here, so button 2 for them is bound on the next SetupGamepad run.
            _onSecondaryCallbacks.Add(action);
        }

        public void SetEnabled(bool enabled)
        {
            GetComponent<UIDisabler>()?.Switch(!enabled);
            button.interactable = enabled;

            // When the button currently hovered becomes disabled, the hover system is forced to
            // re-evaluate it.
            if (World.Only<Hovering>().IsHovered(this) && !enabled)
                World.Only<Hovering>().ForceRefresh();
        }

        public void SetTransparent(bool transparent)
        {
            backingImage.enabled = !transparent;
        }
        
        public void SetDepressed(bool depressed)
        {
            // The pressed sprite replaces both the normal and highlight sprites, so hovering
            // doesn't undo the depressed look; the overlay fades in 0.1 s.
            btnImgNormal.sprite = depressed ? _pressedSprite : _normalSprite;
            btnImgHighlight.sprite = depressed ? _pressedSprite : _hlSprite;
            
            imgDepressed.DoAlpha(depressed ? 1 : 0, 0.1f);
        }

        public void SetSounds(SoundCue hover, SoundCue click)
        {
            _hoverSound = hover;
            _clickSound = click;
        }

        public void OnClick(Action callback)
        {
            button.onClick.AddListener(() =>
                                       {
                                           // Don't allow normal click if modifier keys are held.
                                           if (Input.GetKey(KeyCode.LeftShift) ||
                                               Input.GetKey(KeyCode.RightShift) ||
                                               Input.GetKey(KeyCode.LeftControl) ||
                                               Input.GetKey(KeyCode.RightControl)) return;

                                           // A completed tap-and-hold already ran the secondary action.
                                           if (_suppressClick) return;

                                           _clickSound?.Play();
                                           callback.Invoke();
                                       });
        }
        
        /// <summary>
        /// Restores the resting look whatever state a transition left it in: only the normal image
        /// stays opaque.
        /// </summary>
        public void FixUp()
        {
            btnImgNormal.color = btnImgNormal.color.WithAlpha(1);
            foreach (var img in new[] { btnImgDisabled, btnImgHighlight, btnImgPressed })
                img.color = img.color.WithAlpha(0);
        }

        public void SkipAnimations()
        {
            if (this == null) return;
            // With a colour-tint transition, a non-interactable button gets its disabled colour
            // set directly instead of fading to it.
            if (button.transition == Selectable.Transition.ColorTint && !button.IsInteractable())
                button.targetGraphic.color = button.colors.disabledColor;

            if (animator == null) return;
            animator.Update(100);
            animator.Update(100);
        }

        private IEnumerator CoTapAndHoldTriggersRightClick()
        {
            var time = 0f;

            while (time < BlkHVAnimButton.TapAndHoldTime)
            {
                // The hold is abandoned if the pointer leaves the button or the left mouse button
                // is released before 0.4 s accumulate.
                if (!World.Only<Hovering>().IsHovered(this)) yield break;
                if (!Input.GetMouseButton(0)) yield break;
                
                time += Time.deltaTime;
                yield return null;
            }
            
            _clickSound?.Play();
            _suppressClick = true;
            PerformSecondary();
        }

        public override UIResult Handle(UIEvent evt)
        {
            switch (evt)
            {
                case UIEMouseDown mouseDown:
                {
                    // Each press starts fresh, clearing any suppression left by an earlier hold.
                    _suppressClick = false;
                    if (SecondaryAction is not null || _onSecondaryCallbacks.Count > 0)
                    {
                        // && binds tighter than ||, so this reads as a right click without
                        // modifiers, or a left click with Shift.
                        if (mouseDown.IsRight && mouseDown.WithoutModifiers ||
                            (mouseDown.IsLeft && mouseDown.Modifiers.Are(KeyModifiers.Shift)))
                        {
                            PerformSecondary();
                            return UIResult.Handled;
                        }
                        else
                        {
                            StartCoroutine(CoTapAndHoldTriggersRightClick());
                        }
                    }

                    // Returns Ignored even after starting the hold timer, leaving the press to
                    // other handling.
                    return UIResult.Ignored;
                }
                // If RejectHoverWhenDisabled is true, reject the PointTo event, even though
                // we request it, to prevent hover from actually changing.
                case UIEPointTo _ when RejectHoverWhenDisabled:
                    return button.IsInteractable() ? UIResult.Handled : UIResult.NotHandledPreventFurther;
                case UIEPointTo _:
                    return UIResult.Handled;
            }
            return base.Handle(evt);
        }

        protected override void WhenHoverChanges(bool hovered)
        {
            // The hover sound plays only for interactable buttons, but HoverFunc hears every
            // change.
            if (hovered && button.IsInteractable())
            {
                _hoverSound?.Play();
            }

            HoverFunc?.Invoke(hovered);
        }

        MouseCursor ICursorOnHover.Cursor => !button.IsInteractable() ? MouseCursor.DefaultArrow : MouseCursor;

        public void SimulateClick()
        {
            if (!button.IsInteractable()) return;
            // Clears suppression so an earlier mouse hold never blocks a pad press; the
            // modifier-key check in the listeners still applies.
            _suppressClick = false;
            button.onClick.Invoke();
        }

        public void PerformSecondary()
        {
            _clickSound?.Play();
            foreach (var a in _onSecondaryCallbacks) a?.Invoke();
            SecondaryAction?.Invoke();
        }

        public override string ToString()
        {
            // For example, an action "Build" gives "\"Build\" BlkHVBaseButton"; with no action,
            // only the type name appears.
            return (ReferenceId is not null ? $"\"{ReferenceId}\" " : "") + GetType().Name;
        }

        public void SetPadShortcut(PadButton input)
        {
            input.Shortcut();
            _shortcut = input;
            // Listens for global state changes so the shortcut icon follows the current input
            // method.
            World.Only<StateStack>().ListenTo<GameState>(GameState.Events.GlobalStateChanged, HideOrShowPadShortcut, this);
            HideOrShowPadShortcut();
            SetupGamepad();
        }

        public void SetGamepadLabel(string label, string which = "main")
        {
            _gamepadLabels[which] = label;
            SetupGamepad();
        }

        private void HideOrShowPadShortcut()
        {
            // Reads _shortcut, which is safe here because SetPadShortcut stores it before the
            // first call and before subscribing.
            if (GameState.Current.InputMethod == InputMethod.Gamepad)
            {
                var icon = G.IconResolver.Resolve(_shortcut.Icon);
                SetImage("MainImage", icon);
            }
            else
            {
                SetImage("MainImage", null, null, false, null);
            }
        }

        public PadAware PadLogic { get; private set; }

        private void SetupGamepad()
        {
            // The old pad logic is discarded before a new one replaces it, since this runs again
            // on every label, shortcut or secondary-action change.
            PadLogic?.Discard();
            PadLogic = PadAware.Setup(this, pa =>
                                            {
                                                // The pad highlight uses the PadHighlightArea's
                                                // region when one is present, otherwise the whole
                                                // button.
                                                var highlight = GetComponent<PadHighlightArea>();
                                                if (highlight is not null)
                                                    pa.Transform(highlight.highlightedArea);
                                                else
                                                    pa.Transform(transform);

                                                pa.SupportsHover();
                                                pa.Button(0).Hint(_gamepadLabels["main"], HintPriority.Action).Do(SimulateClick);

                                                // The shortcut runs the same SimulateClick as button
                                                // 0 and shares the "main" label, at a lower hint
                                                // priority.
                                                if (_shortcut is not null)
                                                    pa.Input(_shortcut).Hint(_gamepadLabels["main"], HintPriority.Contextual3).Do(SimulateClick);

                                                if (SecondaryAction is not null || _onSecondaryCallbacks.Count > 0)
                                                    pa.Button(2).Hint(_gamepadLabels["secondary"], HintPriority.Contextual1).Do(PerformSecondary);
                                            });
        }
    }
}
