/*
 * Drives a race portrait prefab: it fades through a CanvasGroup, tints the image toward the race's
 * shadow colour, scales to a requested width, and swaps the material or mask. Fade and tint each
 * have an instant setter and a DOTween variant that returns the tween for the caller to sequence.
 */
using Slipways.Main.Assets;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using Slipways.General.Animations;

namespace Slipways.Main.Empires.Races.NewViews
{
	public class DVRacePortraitPrefab : MonoBehaviour
	{
		private const float ReferenceWidth = 240;
		
		public CanvasGroup group;
		public Image mainImage;
		public RectTransform speechBalloonAnchor;
		public AlienRaceAssets assets;

		public RectTransform RT => GetComponent<RectTransform>();
		public Image Image => mainImage;
		public RectTransform ImageTransform => mainImage.GetComponent<RectTransform>();
		public Material Material => mainImage.material;
		public RectMask2D Mask => ImageTransform.parent.GetComponent<RectMask2D>();

		public void SetAlpha(float alpha)
		{
			group.alpha = alpha;
		}
		
		public Tween DoAlpha(float target, float duration)
		{
			return group.DoAlpha(target, duration);
		}

		public void SetShadow(float shadow)
		{
			// A shadow of 0 gives white (no tint) and 1 gives shadowColor. The lerp is unclamped,
			// so values outside 0..1 extrapolate past either end.
			mainImage.color = Color.LerpUnclamped(Color.white, assets.shadowColor, shadow);
		}

		public Tween DoShadow(float shadow, float duration)
		{
			var targetColor = Color.LerpUnclamped(Color.white, assets.shadowColor, shadow);
			var getter = new DOGetter<Color>(() => mainImage.color);
			var setter = new DOSetter<Color>(c => mainImage.color = c);
			return DOTween.To(getter, setter, targetColor, duration);
		}
		
		public RectTransform GetSpeechBalloonAnchor()
		{
			return speechBalloonAnchor;
		}

		public void SetSize(float width)
		{
			// Scale is relative to the 240-unit reference, so a width of 120 halves the portrait
			// and 480 doubles it.
			GetComponent<RectTransform>().localScale = Vector3.one * (width / ReferenceWidth);
		}

		public void SetMaterial(Material material)
		{
			mainImage.material = material;
		}

		public void SetMask(bool active)
		{
			Mask.enabled = active;
		}
	}
}
