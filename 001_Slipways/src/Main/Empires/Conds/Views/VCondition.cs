/*
 * Shows the active global conditions as icons on the HUD canvas layer. VConditionBar keeps one
 * VCondition per active condition whose info has an icon, ordered by descending importance, with a
 * spacer before the first non-important entry. It re-syncs on activation changes and refreshes a
 * single view on content changes. Each VCondition renders a CondInfo as a scaled icon, templated
 * short text, hover glow and tooltip. It runs the info's WhenClicked script through RunGuarded on
 * a left click or gamepad button 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Canvases;
using Slipways.General.Cursors;
using Slipways.General.Gamepads;
using Slipways.General.Gamepads.Hints;
using Slipways.General.Lists;
using Slipways.General.UI;
using Slipways.General.UI.Tooltips;
using Slipways.Main.States.Interactions;
using MouseCursor = Slipways.General.Cursors.MouseCursor;


namespace Slipways.Main.Empires.Conds.Views
{
    public class VCondition : View<GlobalCondition>, IHoverableView, ITooltipped, ICursorOnHover, IInteractionLayerMember, ISupportsPad
    {
        public Vector2 maxIconSize;
        public Image iconImage;
        public TMP_Text summaryText;
        public Image hoverGlow;
        public RectTransform textHolder;

        /// <summary>
        /// Set only by Show with a non-null info; clicks, the tooltip and Cursor read it directly,
        /// so Show must run before they are used.
        /// </summary>
        private CondInfo _info;
        /// <summary>
        /// Glow alpha authored in the prefab, captured before the glow is hidden at mount and used
        /// as the full hover brightness.
        /// </summary>
        private float _referenceGlowAlpha;

        public InteractionLayer InteractionLayer => InteractionLayer.HUD;

        public override Transform DetermineHost()
            => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

        protected override void OnMount()
        {
            _referenceGlowAlpha = hoverGlow.color.a;
            hoverGlow.color = hoverGlow.color.WithAlpha(0);

            ListenTo(Hovering.Events.HoverChanged, WhenHovered, this);

            // If Show has not run yet, _info is null and this only discards earlier pad logic;
            // Show rebuilds it.
            RefreshGamepad();
        }

        public void Show(CondInfo info)
        {
            if (info == null) return;

            _info = info;

            var iconRes = Services.Get<IconResolver>();
            var sprite = iconRes.Resolve(info.Icon);
            SetIcon(sprite);

            summaryText.text = G.Templating.ProcessString(info.ShortText, null);
            // The text holder is hidden for null or empty short text, yet the templated text is
            // still assigned.
            textHolder.gameObject.SetActive(!string.IsNullOrEmpty(info.ShortText));

            RefreshGamepad();
        }

        /// <summary>
        /// Scales uniformly to fit inside maxIconSize while keeping the aspect ratio, up or down: a
        /// 64x32 sprite with a 32x32 limit gives scales 0.5 and 1, so 0.5 is used. A null sprite
        /// only hides the image.
        /// </summary>
        private void SetIcon(Sprite sprite)
        {
            iconImage.enabled = sprite != null;
            if (sprite == null) return;

            iconImage.sprite = sprite;
            iconImage.SetNativeSize();

            var iconSize = iconImage.rectTransform.sizeDelta;
            var xScale = maxIconSize.x / iconSize.x;
            var yScale = maxIconSize.y / iconSize.y;
            var scale = Mathf.Min(xScale, yScale);
            iconImage.rectTransform.localScale = Vector3.one * scale;
        }

        public UIResult Handle(UIEvent evt)
        {
            // Only a plain left press runs the click; other mouse presses are still returned as
            // Handled with no action, and every other event is Ignored.
            if (evt is UIEMouseDown mDown && mDown.IsLeft
                && mDown.WithoutModifiers)
            {
                HandleClick();
                return UIResult.Handled;
            }

            if (evt is UIEMouseDown)
                return UIResult.Handled;

            return UIResult.Ignored;
        }

        private void HandleClick() {
            if (_info.WhenClicked != null)
                G.Scripting.RunGuarded(_info.WhenClicked);
        }

        private void WhenHovered(bool hovered)
        {
            // Tweens registered under this view are killed before the 0.1-second fade toward the
            // hover alpha or zero.
            DOTween.Kill(this);
            hoverGlow.DoAlpha(hovered ? _referenceGlowAlpha : 0, 0.1f);

            if (hovered)
                SoundCue.ButtonHover.Play();
        }

        public Tooltip GenerateTooltip()
        {
            var linesOfTooltip = TooltipResolving
                .ResolveContents(_info.Tooltip);

            var characterCount = (_info.Important ? 320 : 240);
            var tooltip = Tooltip.With(linesOfTooltip, characterCount,
                dir: Tooltip.Direction.Down,
                style: TextStyle.TooltipText
            );
            tooltip.stayOnTop = true;
            return tooltip;
        }

        public MouseCursor Cursor => _info.WhenClicked is null
            ? MouseCursor.DefaultArrow
            : MouseCursor.PointyHand;

        public PadAware PadLogic { get; private set; }

        private void RefreshGamepad()
        {
            PadLogic?.Discard();
            if (_info is null) return;

            PadLogic = PadAware.Setup(this, pad =>
            {
                pad.SupportsHover();
                pad.Transform(transform);
                // The 'open' hint appears only for clickable conditions; button 0 calls
                // HandleClick either way, which does nothing without WhenClicked.
                pad.Button(0).Hint(
                    _info?.WhenClicked != null ? "open" : null,
                    HintPriority.Action
                ).Do<UIEPadButtonDown>(HandleClick);
            });
        }
    }


    [UsesPrefab("UI/VConditionBar")]
    public class VConditionBar : View<GlobalConditions>
    {
        public RectTransform container;
        public RectTransform spacer;

        public override Transform DetermineHost() 
            => Services.Get<CanvasService>().Layer(CanvasLayer.HUD);

        protected override void OnMount()
        {
            // Content changes refresh one view in place, while activation changes and changes to
            // GlobalConditions itself re-sync the whole list.
            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<GlobalCondition>(),
                Model.Events.AfterChanged, this,
                WhenConditionChanged);

            World.EventSystem.ListenTo(EventSelector.ThingsOfType<GlobalCondition>(), GlobalCondition.Events.ActiveStatusChanged, this, SyncViews, priority: 0);

            Target.ListenTo(Model.Events.AfterChanged, SyncViews, this);
            SyncViews();
        }

        /// <summary>
        /// Gaining or losing info triggers a full sync, and a linked view with info is just
        /// refreshed; a condition with neither a view nor info is ignored.
        /// </summary>
        private void WhenConditionChanged(IModel model)
        {
            var cond = (GlobalCondition)model;
            var info = cond.Info;
            
            var linked = _activeViews.FirstOrDefault(v => v.Target == model);
            if (linked == null && info != null) {
                SyncViews();
            } else if (linked != null && info is null) {
                SyncViews();} else if (linked != null && info != null) {
                linked.Show(cond.Info);}
        }

        private void SyncViews()
        {
            // Only infos with a non-null icon get a view, sorted by Importance from highest;
            // LINQ's stable OrderBy keeps element order among ties.
            var activeInfos = Target.AllActive
                .Select(gc => gc.Info)
                .Where(info => info?.Icon != null)
                .OrderBy(info => -info.Importance)
                .ToList();

            // Views are matched to infos by source condition; new ones spawn under container from
            // the important or small prefab, and unmatched views are discarded.
            _activeViews.Sync(activeInfos,
                (view, info) => view.Target == info.Source,
                info =>
                {
                    var prefab = info.Important ? "UI/VCondition" : "UI/VConditionSmall";
                    var view = ViewSystem.SpawnView<VCondition>(info.Source, false, true, container, prefab);
                    view.transform.SetSiblingIndex(activeInfos.IndexOf(info));
                    view.Show(info);
                    return view;
                },
                view => view.Discard()
            );

            for (int index = 0; index < _activeViews.Count; index++)
            {
                _activeViews[index].transform.SetSiblingIndex(index);
            }

            // The spacer goes at the first non-important info only if an important one comes
            // before it: infos [important, important, small] give index 2, while an index of 0
            // (none important) or -1 (none small) hides it.
            var spacerIndex = activeInfos.FindIndex(info => !info.Important);
            spacer.gameObject.SetActive(spacerIndex > 0);
            if (spacerIndex > 0)
                spacer.SetSiblingIndex(spacerIndex);
        }

        private List<VCondition> _activeViews = new();
    }
}
