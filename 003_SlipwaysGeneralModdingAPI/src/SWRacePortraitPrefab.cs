/*
 * Drives a race portrait UI object: fade goes through the CanvasGroup alpha, shadow through the
 * main image colour blended from white toward the race's shadowColor, and size through uniform
 * local scale against a reference width. Each Do method returns a DOTween tween toward the value
 * its Set counterpart applies at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.General.Modding.API
{
    public class SWRacePortraitPrefab : MonoBehaviour
    {
        /// <summary>
        /// Width at which scale is 1, so SetSize(120) gives a local scale of 0.5.
        /// </summary>
        private const float ReferenceWidth = 240.0f;

        public CanvasGroup group;
        public Image mainImage;
        public RectTransform speechBalloonAnchor;
        public SWRaceAssets assets;

        public RectTransform RT => GetComponent<RectTransform>();
        public Image Image => mainImage;
        public RectTransform ImageTransform => mainImage.GetComponent<RectTransform>();
        public Material Material => mainImage.material;
        /// <summary>
        /// Looks for the RectMask2D on the main image's parent, not on this object, and SetMask
        /// relies on it.
        /// </summary>
        public RectMask2D Mask => mainImage.transform.parent.GetComponent<RectMask2D>();

        public void SetAlpha(float alpha) { group.alpha = alpha; }
        public Tween DoAlpha(float target, float duration) {
            return DOTween.To(() => group.alpha, v => group.alpha = v, target, duration);
        }

        /// <summary>
        /// Because LerpUnclamped is unclamped, 0 gives white, 1 gives shadowColor, 0.5 gives the
        /// midpoint, and values above 1 go past shadowColor.
        /// </summary>
        public void SetShadow(float shadow) { mainImage.color = Color.LerpUnclamped(Color.white, assets.shadowColor, shadow); }
        /// <summary>
        /// Starts from the image's current colour, whatever set it, and ends at the same colour
        /// SetShadow would apply.
        /// </summary>
        public Tween DoShadow(float shadow, float duration) {
            Color target = Color.LerpUnclamped(Color.white, assets.shadowColor, shadow);
            return DOTween.To(() => mainImage.color, c => mainImage.color = c, target, duration);
        }

        public RectTransform GetSpeechBalloonAnchor() { return speechBalloonAnchor; }

        public void SetSize(float width) { GetComponent<RectTransform>().localScale = Vector3.one * (width / ReferenceWidth); }

        public void SetMaterial(Material material) { mainImage.material = material; }
        public void SetMask(bool active) { Mask.enabled = active; }
    }
}
