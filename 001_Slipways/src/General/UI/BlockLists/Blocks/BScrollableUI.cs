/*
 * Builds a horizontally scrolling strip inside a block list. BScrollableUI.AddTo spawns a
 * BlkScrollableUI, applies the padding, spacing, size and optional reference options, adds the
 * block, and then drills the list down into the block's contents transform. BlkScrollableUI
 * scrolls by tweening the mover's anchored x position to the negative of a pixel offset. It finds
 * that offset by comparing the preferred widths of contents and viewport.
 */
using Meve.Worlds.Views;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.LayoutExtensions;
using UnityEngine;
using UnityEngine.UI;
using Slipways.General.Animations;
using DG.Tweening;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkScrollableUI : HeadlessView, IFindableComponent
    {
        public LayoutElement outerLayout;
        public HGroup innerGroup;

        public RectTransform viewport;
        public RectTransform mover;
        public RectTransform contents;
        
        public object ReferenceId { get; set; }
        public void ScrollRight() => ScrollToRelative(1f);
        public void ScrollLeft() => ScrollToPosition(0f);

        /// <summary>
        /// pct is a fraction of the overflow width. For example, contents 1000 wide and viewport
        /// 600 give diff 400, so pct 1 moves to 400 and mover.x becomes -400. When contents are
        /// narrower than the viewport, diff is negative.
        /// </summary>
        public void ScrollToRelative(float pct)
        {
            float size = LayoutUtility.GetPreferredWidth(contents);
            float vsize = LayoutUtility.GetPreferredWidth(viewport);
        
            float diff = size - vsize;

            ScrollToPosition(diff * pct);
        }

        public void ScrollToPosition(float position)
        {
            // Kills any earlier scroll tween tagged with this view, so two moves never run at
            // once. The SetId(this) below adds the matching tag.
            DOTween.Kill(this);
            
            var target = mover.anchoredPosition;
            target.x = -position;

            // Skips the tween when the mover is already there.
            if (mover.anchoredPosition.x == target.x) return;
            
            mover.DoAnchoredMove(target, 0.2f).SetEase(Ease.OutCirc).SetId(this);
        }

    }

    public class BScrollableUI : IUIBlock
    {

        private BlockOptions _options;
        
        public BScrollableUI(params object[] options)
        {
            _options = new BlockOptions(options);
        }

        public void AddTo(HVBlockList list)
        {
            var blk = list.ViewSystem.SpawnHeadless<BlkScrollableUI>();

            _options.ApplyPadding(blk.innerGroup);
            _options.ApplySpacing(blk.innerGroup);
            _options.ApplySizes(blk.outerLayout);
            _options.IfSet<object>("reference", r => blk.ReferenceId = r);
            
            list.Add(this, blk);
            // The list is pointed at contents, the same transform that ScrollToRelative measures
            // and that the mover slides.
            list.DrillDown(blk.contents);
        }
    }
    
    

}
