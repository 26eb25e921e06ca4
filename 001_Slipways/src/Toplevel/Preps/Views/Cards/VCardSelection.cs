/*
 * Shows the cards of a UIMCardSelection as a block list on the dialogs canvas layer and forwards
 * card activations back to the model. On mount it spawns one BSelectableCard per model card,
 * subscribes to activations, applies the optional positioning and plays an entrance animation.
 * BSelectableCard builds each card block from the prefab, filling text, art, enabled state,
 * tooltip and free placement. It registers the card model as its action, which is what React
 * matches.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Views;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.Paged;
using Slipways.General.UserConfiguration;
using UnityEngine;
using UnityEngine.UI;
using Meve.Utilities;
using Slipways.General.Cursors;
using Slipways.General.UI.Tooltips;

namespace Slipways.Toplevel.Preps.Views.Cards
{
    [UsesPrefab("Preparation/VCardSelection")]
    public class VCardSelection : View<UIMCardSelection>, IPageView, ISupportsPadNavigation
    {
        public RectTransform animationContainer;
        public RectTransform cardContainer;
        public CanvasGroup canvasGroup;
        private HVBlockList _list;

        public HVBlockList BlockList => _list;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        protected override void OnMount()
        {
            // One block is spawned per model card, in the model's Cards order.
            _list = HVBlockList.Spawn(this, cardContainer, GenerateBlocks());
            _list.ListenToActivations(React, this);
            
            // Positioning is optional here, so a null value leaves the prefab placement untouched.
            Target.Positioning?.ApplyTo(transform);
            
            AnimateIn();
        }

        private IEnumerable<IUIBlock> GenerateBlocks()
        {
            foreach (var card in Target.Cards)
            {
                yield return new BSelectableCard(card);
            }
        }

        private void React(object action)
        {
            // Only activations carrying a card model are forwarded. Any other action payload is
            // ignored.
            if (action is UIMCardSelection.Card card)
            {
                Target.Select(card);
            }
        }

        private void AnimateIn()
        {
            var minimize = SettingKinds.MinimizeMotion.Grab(World);
            
            var initPos = animationContainer.anchoredPosition;
            // The container starts 120 units below its resting position and moves back up over 0.4
            // s with a slight overshoot. With Minimize Motion on, the offset is 0, so only the
            // 0.25 s fade remains.
            animationContainer.anchoredPosition = initPos + Vector2.down * (minimize ? 0 : 120);
            animationContainer.DoAnchoredMove(initPos, 0.4f).SetEase(Tweening.OutOvershoot(0.05f));
            
            canvasGroup.DoAlpha(1, 0.25f);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            // Fades out and scales up to 1.1 over 0.3 s, while still returning 0 to the caller.
            canvasGroup.DoAlpha(0, 0.3f);
            animationContainer.DoScale(1.1f, 0.3f);
            return 0;
        }

        public void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn)
        {
            png.ScanItemsFrom(_list, "main");
        }
    }

    public class BSelectableCard : IUIBlock
    {
        private UIMCardSelection.Card _card;
        public BSelectableCard(UIMCardSelection.Card card)
        {
            _card = card;
        }
        
        public void AddTo(HVBlockList list)
        {
            var card = list.ViewSystem.SpawnHeadless<BlkHVMenuCard>(
                null, "Preparation/Blocks/BlkHVMenuCard");
            
            var rect = card.GetComponent<RectTransform>();
            
            card.SetText("TitleBar", _card.Title.Uppercase());
            card.SetText("Description", _card.Description);
            // Art is optional. The sprite is loaded from Resources under "Illustrations/", and
            // Resources.Load returns null for a missing asset.
            if (_card.Art != null)
            {
                var sprite = Resources.Load<Sprite>("Illustrations/" + _card.Art);
                card.SetImage("FullArt", sprite);
            }
            
            card.SemiLocked = _card.SemiLocked;
            card.SetEnabled(_card.Enabled);
            // The card model itself is the action payload, which VCardSelection.React checks for.
            card.SetAction(list, _card);
            card.SetCursor(MouseCursor.PointyHand);
            
            if (_card.Tooltip != null)
            {
                card.SetTooltip(() => Tooltip.With(
                    _card.Tooltip, 240,
                    Tooltip.Direction.Up, Vector2.up * -14,
                    TextStyle.TooltipLight));
            }
            
            // Each card is placed by its own offset and scale. ignoreLayout keeps the list's
            // layout group from overriding that placement.
            rect.anchoredPosition = _card.Offset;
            rect.localScale = _card.Size * Vector3.one;
            card.GetComponent<LayoutElement>().ignoreLayout = true;
            
            list.Add(this, card);
        }
    }
}
