/*
 * Drives the loading cover's visuals: it spins the ring continuously and fades the cover away on
 * Reveal.
 */
using DG.Tweening;
using Slipways.General.Animations;
using TMPro;
using UnityEngine;

namespace Slipways.Loading.Views
{
    /// <summary>
    /// Dumb version of VLoadingCover
    /// </summary>
    public class DVLoadingCover : MonoBehaviour
    {
        public float rotationSpeed = 20f;
        public float revealLength = 0.4f;

        public CanvasGroup canvasGroup;
        public RectTransform ringTransform;
        public TMP_Text loadingLabel;

        private void Update()
        {
            // Uses real time, so the ring keeps its speed while timeScale changes, such as the
            // 100x frame in VLoadingCover. It turns clockwise at rotationSpeed degrees per second.
            ringTransform.localRotation = Quaternion.Euler(0, 0, -Time.realtimeSinceStartup * rotationSpeed);
        }

        public Tween Reveal()
        {
            // Input stops being blocked at once, before the fade has finished.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
            return canvasGroup.DoAlpha(0f, revealLength);
        }
    }
}
