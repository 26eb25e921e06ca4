/*
 * Shows a video caption as a one-block text list and animates caption changes. AnimateChange
 * builds a sequence that slides the caption down while fading it out, swaps the text while it is
 * hidden, then brings it back with a slight overshoot while fading it in. Every tween carries this
 * view as its id.
 */
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.Video
{
    /// <summary>
    /// Blackholing video view: captions.
    /// </summary>
    [UsesPrefab("Video/HVVideoCaption")]
    public class HVVideoCaption : HeadlessView
    {
        public CanvasGroup canvasGroup;
        public RectTransform animationAnchor;
        public RectTransform container;

        private HVBlockList _list;

        /// <summary>
        /// Discards the previous block list before spawning the new one so only one caption is
        /// shown; the first call finds none and skips the discard.
        /// </summary>
        private void SetText(string text)
        {
            _list?.Discard();
            _list = HVBlockList.Spawn(this, container, GenerateBlocks(text));
        }

        private IEnumerable<IUIBlock> GenerateBlocks(string text)
        {
            yield return Block.Text(text, style:UI.TextStyle.VideoCaption);
        }

        public Tween AnimateChange(string newText)
        {
            return DOTween.Sequence()
                .Append(AnimateOut())
                .AppendCallback(() => SetText(newText))
                .Append(AnimateIn());
        }

        /// <summary>
        /// Only the 0.1 s alpha tween is returned for the sequence to wait on; the move tween is
        /// started separately with the same length.
        /// </summary>
        private Tween AnimateOut()
        {
            Animations.Tweening.DoAnchoredMove(animationAnchor, Vector2.down * 200f, 0.1f)
                .SetEase(Ease.OutCirc).SetId(this);
            return Animations.Tweening.DoAlpha(canvasGroup, 0f, 0.1f).SetId(this);
        }

        private Tween AnimateIn()
        {
            Animations.Tweening.DoAnchoredMove(animationAnchor, Vector2.zero, 0.2f)
                .SetEase(Animations.Tweening.OutOvershoot(0.05f)).SetId(this);
            return Animations.Tweening.DoAlpha(canvasGroup, 1f, 0.2f).SetId(this);
        }
    }
}
