/*
 * Sets one colored block's color either instantly or with a short color tween, stopping any tween
 * still running on it first.
 */
using DG.Tweening;
using Slipways.General.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.UI.Views
{
    public class DVMonthBlock : MonoBehaviour
    {
        public RectTransform mainTransform;
        public HSkewedImage image;

        public void SnapTo(Color color)
        {
            DOTween.Kill(this);
            image.color = color;
        }

        public void AnimateTo(Color color)
        {
            DOTween.Kill(this);
            if (image.color == color)
                return;
            // Tagging the tween with this component lets the next Kill call stop it.
            image.DoColor(color, 0.15f).SetId(this);
        }
    }
}
