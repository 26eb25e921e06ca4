/*
 * Unity view for a shelf button that draws its model's icon on both a main image and a highlight
 * layer. Plain mouse clicks and the gamepad Accept button become the model's Reaction calls,
 * animated by a hover lift and a press dip. Both animations feed the two offsets _highlight and
 * _drop, which MoveToPosition combines into the movable transform. AnimateToPosition and
 * SnapToPosition move the outer transform for layout, so the two kinds of motion don't overwrite
 * each other. All input is ignored while a modal operation exists or the HUD interaction layer is
 * disabled.
 */
using System;
using DG.Tweening;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Inputs;
using Slipways.General.Gamepads.Hints;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Main.Shelves {
    [Meve.Worlds.Attributes.UsesPrefab("UI/VShelfButton")]
    public class VShelfButton : Meve.Worlds.Views.View<ShelfButton>, IUIAware, IHoverableView, ITooltipped, ICursorOnHover, ISupportsPad {
        public RectTransform mainTransform;
        public RectTransform movableTransform;

        public Image highlight;
        public Image mainImage;

        /// <summary>
        /// The upward lift from hovering, tweened between 0 and 2 units.
        /// </summary>
        float _highlight;
        /// <summary>
        /// The downward dip from a press, peaking at 5 units halfway through.
        /// </summary>
        float _drop;


        protected override void OnMount() {
            UpdateView();
            ListenTo<bool>(Hovering.Events.HoverChanged, WhenHovered, this);
            
            Target.ListenTo(Meve.Worlds.Models.Model.Events.AfterChanged, UpdateView, this);

            SetupGamepad();
        }

        
        /// <summary>
        /// Only a plain left mouse-down returns Handled; a plain right mouse-down fires
        /// SecondaryReaction when the model supports it, but still reports Ignored.
        /// </summary>
        public UIResult Handle(UIEvent evt) {
            // only respond to mouse events if mouse is on this button
            if (!World.Only<Hovering>().IsHovered(this))
                return UIResult.Ignored;

            if (!ActionsAllowed())
                return UIResult.Ignored;
            
            if (evt is UIEMouseDown md && md.IsLeft && md.WithoutModifiers) {
                Target.Reaction(md);
                AnimateDepress();

                return UIResult.Handled;
            } else if (Target.HasSecondaryAction) {
                if (evt is UIEMouseDown md2 && md2.IsRight && md2.WithoutModifiers) {
                    Target.SecondaryReaction(md2);
                    AnimateDepress();
                }
            }

            return UIResult.Ignored;
        }


        void WhenHovered(bool hovered) {
            AnimateHover(hovered);
        }


        /// <summary>
        /// Builds a synthetic plain left click at the current mouse position so that the gamepad
        /// runs the same Reaction path; unlike Handle, it skips the hover check.
        /// </summary>
        public void SimulatePress() {
            if (!ActionsAllowed())
                return;

            var md = new UIEMouseDown() { Button = 0, Modifiers = 0, Position = Input.mousePosition};

            Target.Reaction(md);
            AnimateDepress();
        }
        
        bool ActionsAllowed() {
            // no action on shelf selection, reactions, right click etc.
            // while an op is running
            if (World.Any<ModalOperation>() != null)
                return false;

            // prevent right clicks in shipyard for example
            if (!GameState.Current.LayerEnabled(InteractionLayer.HUD))
                return false;
            
            return true;
        }

        
        public Tooltip GenerateTooltip() {
            return Target.GenerateTooltip();
        }
        
        
        public MouseCursor Cursor => Target.IsEnabled ? MouseCursor.PointyHand : MouseCursor.DefaultArrow;


        void AnimateHover(bool hovered) {
            var id = ID + "hover";

            // Killing the previous tween by a per-view id first keeps rapid hover changes from
            // running two tweens against _highlight.
            DOTween.Kill(id);

            DOTween.To(() => _highlight, v => {
                _highlight = v;
                MoveToPosition();
            }, hovered ? 2 : 0, 0.1f).SetId(id);
        }
        
        
        void AnimateDepress() {
            var id = ID + "press";

            DOTween.Kill(id);

            // t runs from 0 to 1 in 0.1s, and 5*sin(t*pi) rises and falls; at t=0.5 the drop is 5,
            // and at t=1 it is back to 0.
            var t = 0f;

            // The highlight flashes white, then after 0.05s fades to black over 0.2s.
            this.highlight.color = Color.white;

            highlight.DoColor(Color.black, 0.2f).SetDelay(0.05f);

            DOTween.To(() => t, v => {
                t = v;

                _drop = 5 * Mathf.Sin(t * Mathf.PI);
                MoveToPosition();
            }, 1, 0.1f).SetEase(Ease.OutCirc).SetId(id);
        }

        
        void MoveToPosition() {
            // The offsets add up: hovered and halfway through a press gives 2 up and 5 down, so
            // the button ends 3 units below rest.
            movableTransform.anchoredPosition = Vector2.up * _highlight + Vector2.down * _drop;
        }
        
        
        void UpdateView() {
            G.IconResolver.SetOnImage(mainImage, Target.Icon, Target.IconSize);
            G.IconResolver.SetOnImage(highlight, Target.Icon, Target.IconSize);
        }

        public Tween AnimateToPosition(Vector2 pos) {
            // Layout tweens use the view itself as their id, apart from the hover and press ids,
            // so moving the button doesn't cancel those animations.
            DOTween.Kill(this);

            return mainTransform.DoAnchoredMove(pos, 0.15f).SetEase(Tweening.OutOvershoot(0.05f)).SetId(this);
        }

        public void SnapToPosition(Vector2 initialPos) {
            mainTransform.anchoredPosition = initialPos;
        }

        public PadAware PadLogic { get; private set; }
        
        void SetupGamepad() {
            PadLogic = PadAware.Setup(this, pa => {
                pa.SupportsHover();
                pa.Transform(mainTransform);
                // Accept maps to SimulatePress, shown with a select hint at action priority.
                pa.Button(PadBtn.Accept).Hint("select", HintPriority.Action).Do(SimulatePress);
            });
        }
    }
}
