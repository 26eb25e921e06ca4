/*
 * Wraps a wheel-only ScrollRect to scroll block-list content vertically. Positions are normalized,
 * with 1 at the top and 0 at the bottom, and every move is clamped to that range. ScrollByPixels
 * turns a canvas-space pixel delta into that range through CanvasPixelsToNormalized. An animated
 * move is a DOTween tween tagged with this view, and each new move first kills the previous one.
 */
using Meve.Extensions;
using Meve.Utilities;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Ease = DG.Tweening.Ease;
using Slipways.General.Canvases;
using Slipways.General.UI.LayoutExtensions;
using Meve.Worlds.Views;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkScroller : HeadlessView, IFindableComponent
    {
        public RectTransform content;
        public LayoutElement layout;
        public VGroup contentGroup;
        public ScrollRectWheelOnly scrollRect;

        public float scrollAnimTime = 0.1f;
        public float gamepadScrollSpeed = 1200f;
        /// <summary>
        /// Defaults to "scroller", so a list can find this block without setting a reference.
        /// </summary>
        public object ReferenceId { get; set; } = "scroller";

        public void ScrollByPixels(float canvasPixels, bool animate = false)
        {
            float diff = CanvasPixelsToNormalized(canvasPixels);
            if (diff == 0) return;

            // A positive pixel delta raises the normalized position, which moves the view toward
            // the top.
            float target = scrollRect.verticalNormalizedPosition + diff;

            ScrollToPosition(target, animate);
        }

        public void ScrollToPosition(float pos, bool animate = false)
        {
            pos = Mathf.Clamp01(pos);
            DOTween.Kill(this);
            
            if (!animate)
            {
                this.scrollRect.verticalNormalizedPosition = pos;
                return;
            }
            
            DOTween.To(() => scrollRect.verticalNormalizedPosition, (v) => scrollRect.verticalNormalizedPosition = v, 
                pos, scrollAnimTime).SetEase(Ease.OutCubic).SetId(this);
        }
        
        public void ScrollToTop(bool animate = false) => ScrollToPosition(1f, animate);
        public void ScrollToBottom(bool animate = false) => ScrollToPosition(0f, animate);
        /// <summary>
        /// True only when the content is taller than the viewport.
        /// </summary>
        public bool IsScrollable => CanvasPixelsToNormalized(1) != 0;
        
        private float CanvasPixelsToNormalized(float canvasSpaceDelta)
        {
            var cs = Services.Get<CanvasService>();
            var vpRect = cs.CanvasSpaceRect(scrollRect.viewport);
            var contentRect = cs.CanvasSpaceRect(content);
            // contentMax is the scrollable overflow in canvas pixels. For example, content 1500
            // tall in a 500 viewport gives 1000, so 250 pixels becomes 0.25. Content that fits
            // gives 0, so ScrollByPixels does nothing and no division by zero occurs.
            var contentMax = Mathf.Max(0f, contentRect.height - vpRect.height);
            
            if (contentMax == 0) return 0f;

            return canvasSpaceDelta / contentMax;
        }
    }

}
