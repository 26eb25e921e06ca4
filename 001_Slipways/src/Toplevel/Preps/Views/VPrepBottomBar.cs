/*
 * Shows the button bar for the current preparation page on the dialogs layer, sliding it in from
 * hideOffset. Whenever the UI model changes or the input method switches, the buttons are rebuilt
 * from the current page's OfferedButtons and the bar is shown. If the page offers no buttons, the
 * bar is hidden instead. Escape runs the button with the lowest Order, and clicking any button
 * runs its Callback through React.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.InputMethods;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration;
using Slipways.Main.States;
using Meve.Utilities;
using Meve.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Meve.Worlds.Models;

namespace Slipways.Toplevel.Preps.Views
{
    [UsesPrefab("Preparation/VPrepBottomBar")]
    public class VPrepBottomBar : View<Preparations>, IGlobalKeyHandler
    {
        public CanvasGroup canvasGroup;
        public RectTransform animationTransform;
        public RectTransform buttonContainer;
        public Vector2 hideOffset = new Vector2(0, -300f);

        private Latch<bool> _visible = false;
        private HVBlockList _list;

        override public Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            // The bar starts parked and transparent and stays that way until the first change
            // event, since mounting does not call WhenPageChanges.
            animationTransform.anchoredPosition = EffectiveHideOffset();
            canvasGroup.alpha = 0;
            Target.UI.ListenTo(Model.Events.AfterChanged, WhenPageChanges, this);
            // Input method switches also rebuild the buttons, because GenerateBlocks builds them
            // differently in gamepad mode.
            World.Only<UIInputMethodSwitching>().ListenTo(UIInputMethodSwitching.Events.InputMethodSwitched, WhenPageChanges, this);
        }

        void WhenPageChanges()
        {
            // A null page yields an empty array, which hides the bar.
            var buttons = Target.UI.CurrentPage?.OfferedButtons.ToArray() ?? new PageBarButton[0];
            if(buttons.Length == 0)
            {
                Hide();
            }
            else
            {
                ChangeButtons(buttons);
                Show();
            }
        }

        void React(object action)
        {
            if(action is PageBarButton button)
            {
                button.Callback();
            }
        }

        public UIResult Handle(UIEvent evt)
        {
            if (evt is UIEKeyDown keyEvent && keyEvent.Key == KeyCode.Escape)
            {
                var btn = Target.UI?.CurrentPage?.OfferedButtons?.MinByOrDefault(btn => btn.Order);
                if(btn != null)
                {
                    React(btn);
                }
                // Escape counts as handled even when the page offers no button, so it does not
                // fall through to other handlers.
                return UIResult.Handled;
            }
            return UIResult.Ignored;
        }

        void ChangeButtons(IEnumerable<PageBarButton> buttons)
        {
            // The old list is discarded before the new one is spawned, so only one set of buttons
            // lives in the container.
            _list?.Discard();
            _list = HVBlockList.Spawn(this, buttonContainer,
                GenerateBlocks(buttons)
            );
            _list.ListenToActivations(React, this);
        }

        IEnumerable<IUIBlock> GenerateBlocks(IEnumerable<PageBarButton> buttons)
        {
            bool gamepadMode = GameState.Current.InputMethod == InputMethod.Gamepad;
            yield return new BHorizontal("padding", Vector4.zero, "spacing", 7f);
            bool spacedAlready = false;
            // Buttons are laid out by ascending Order, with a full-width spacer before the first
            // right-aligned one. For example, Orders 1 left, 2 right and 3 right give 1, spacer,
            // 2, 3. With no right-aligned button, the spacer goes at the end and keeps all buttons
            // on the left.
            foreach(var btn in buttons.OrderBy(b => b.Order))
            {
                if(btn.IsRightAligned && !spacedAlready)
                {
                    yield return BHorizontalSpacer.FullWidth();
                    spacedAlready = true;
                }
                yield return new BNavigationButton(btn, gamepadMode);
            }
            if (!spacedAlready)
            {
                yield return BHorizontalSpacer.FullWidth();
            }
            yield return Block.End();
        }
        
        void Show()
        {
            // When the bar is already visible, only the buttons change and the slide is not
            // restarted.
            if(_visible.WasAlready(true)) { return; }
            DG.Tweening.DOTween.Kill(this);
            canvasGroup.DoAlpha(1f, 0.15f).SetId(this);
            animationTransform.DoAnchoredMove(Vector2.zero, 0.3f).SetEase(DG.Tweening.Ease.OutCirc).SetId(this);
        }

        void Hide()
        {
            if(_visible.WasAlready(false)) { return; }
            DG.Tweening.DOTween.Kill(this);
            canvasGroup.DoAlpha(0f, 0.15f).SetId(this);
            animationTransform.DoAnchoredMove(EffectiveHideOffset(), 0.3f).SetEase(DG.Tweening.Ease.OutCirc).SetId(this);
        }

        private Vector2 EffectiveHideOffset()
        {
            // With minimized motion the hidden position is the origin, so showing and hiding only
            // fade.
            return SettingKinds.MinimizeMotion.Grab(World) ? Vector2.zero : hideOffset;
        }
    }
}
