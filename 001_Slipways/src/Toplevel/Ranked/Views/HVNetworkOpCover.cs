/*
 * Shows a dimming cover with a spinning ring and a status text while a network operation runs.
 * StartOperation fades the cover in after a delay. ShowError swaps the spinner for warning-colored
 * text. CompleteOperation fades everything out and spreads the layout apart. Tweens started by
 * these methods carry this view as their id, so each new call first kills the pending ones.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Canvases;
using Slipways.General.UI;
using Slipways.General.UI.LayoutExtensions;
using Slipways.General.UI.Paged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Ranked.Views
{
    [UsesPrefab("UI/HVNetworkOpCover")]
    public class HVNetworkOpCover : HeadlessView, IPageView
    {
        public Transform ringRotator;
        public Image spinnerImage;
        public CanvasGroup canvasGroup;
        public GameObject spinnerGob;
        public TMP_Text infoText;
        public VGroup vGroup;

        private Settings _settings;

        /// <summary>
        /// These options are read by Spawn and StartOperation. A default of 0.35 s delay means a
        /// quick operation can finish before the cover ever becomes visible.
        /// </summary>
        public class Settings
        {
            public CanvasLayer layer = CanvasLayer.Dialogs;
            public float delayToAppear = 0.35f;
        }
        
        /// <summary>
        /// This host always resolves to the Dialogs layer, while Spawn uses settings.layer.
        /// </summary>
        public override Transform DetermineHost() => Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);

        public static HVNetworkOpCover Spawn(ViewSystem views, Settings settings)
        {
            var host = views.Services.Get<CanvasService>().Layer(settings.layer);
            var me = views.SpawnHeadless<HVNetworkOpCover>(host);
            me.Setup(settings);
            return me;
        }
        
        private void Setup(Settings settings)
        {
            _settings = settings;
            
            // Moving the cover to sibling index 0 places it before its siblings on the host layer.
            // It starts fully transparent until StartOperation fades it in.
            transform.SetSiblingIndex(0);
            canvasGroup.alpha = 0;
        }
        
        public float spinningSpeed = -45f;
        void Update()
        {
            // The angle is derived from absolute time instead of being accumulated, so at -45
            // degrees per second the ring sits at -90 degrees after 2 seconds.
            ringRotator.localRotation = Quaternion.Euler(0, 0, Time.time * spinningSpeed);
        }
        
        public void StartOperation(string text)
        {
            // Killing the tweens tagged with this view first stops a running CompleteOperation
            // fade. The values below then restore what that fade changed.
            DOTween.Kill(this);

            spinnerGob.SetActive(true);
            infoText.text = text;
            infoText.alpha = 1;
            vGroup.spacing = 8;
            spinnerImage.color = Color.white;

            canvasGroup.DoAlpha(1, 0.5f).SetDelay(_settings.delayToAppear).SetId(this);
        }
        
        public void ShowError(string error)
        {
            // The error replaces the status text and hides the spinner but does not fade the
            // cover. It stays up until CompleteOperation or AnimateClosing runs.
            infoText.text = error.WithColor(UIColors.TextWarning).WithSize(1.25f);
            spinnerGob.SetActive(false);
        }
        
        public void CompleteOperation()
        {
            DOTween.Kill(this);

            spinnerImage.DoAlpha(0, 0.3f).SetId(this);
            infoText.DoAlpha(0, 0.3f).SetId(this);
            // The spacing tween and the canvas fade below have no id, so a later
            // DOTween.Kill(this) leaves them running.
            DOTween.To(() => vGroup.spacing, v => vGroup.spacing = v, 100, 0.3f).SetEase(Ease.OutQuad);
            
            canvasGroup.DoAlpha(0, 0.5f);
        }

        public float AnimateClosing(PagingDirection direction)
        {
            // Closing hides the cover instantly and returns 0.
            DOTween.Kill(this);
            canvasGroup.alpha = 0;
            return 0;
        }
    }
}
