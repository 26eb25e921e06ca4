/*
 * Slides a header or footer bar into view on the postprocessed canvas layer, with optional
 * uppercase templated text that fades in after it. Spawn loads the prefab named in Settings and
 * then calls Setup. Setup parks the bar at its hidden offset and then animates it to the anchored
 * origin. Discard reverses the move and completes when the bar is back at the offset. When
 * LiveText is set, the text is re-evaluated every frame.
 */
using System;
using DG.Tweening;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views
{
    public class HVShadowHeaderFooter : HeadlessView
    {
        public RectTransform mainTransform;
        public TMP_Text text;
        public Vector2 hideDirection;

        private Settings CurrentSettings { get; set; }

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Postprocessed);
        }

        public static HVShadowHeaderFooter Spawn(Meve.Worlds.Views.ViewSystem views, Settings settings)
        {
            var v = views.SpawnHeadless<HVShadowHeaderFooter>(prefabName: settings.Prefab);
            v.Setup(settings);
            return v;
        }

        public void Setup(Settings settings)
        {
            CurrentSettings = settings;
            mainTransform.anchoredPosition = HideOffset();
            // A width delta of 0 keeps the bar at the width of its anchors; only the height comes
            // from Settings.
            mainTransform.sizeDelta = new Vector2(0, CurrentSettings.Height);
            if (text != null)
            {
                text.text = ProcessText(settings.Text);
                text.alpha = 0;
            }
            AnimateIn();
        }
        protected override Pollable OnDiscard()
        {
            return AnimateOut().WaitFor();
        }

        public void UpdateText(string newContents)
        {
            if (text != null)
            {
                text.text = ProcessText(newContents);
            }
        }

        private void Update()
        {
            if(CurrentSettings.LiveText != null)
            {
                // The callback runs through RunGuarded every frame, so the text follows whatever
                // it currently returns.
                string next = G.Scripting.RunGuarded(() => CurrentSettings.LiveText());
                UpdateText(next);
            }
        }

        private string ProcessText(string input)
        {
            return (G.Templating.ProcessString(input)).Uppercase();
        }

        private DG.Tweening.Tween AnimateIn()
        {
            DG.Tweening.DOTween.Kill(this);
            // The text fades in 0.12s after the bar starts moving: with Delay 0.5 the move runs
            // from 0.5s to 0.9s and the text fade from 0.62s to 0.87s.
            text?.DoAlpha(1, 0.25f).SetId(this).SetDelay(0.12f + CurrentSettings.Delay);
            
            return mainTransform
                .DoAnchoredMove(Vector2.zero, 0.4f)
                .SetId(this)
                .SetEase(DG.Tweening.Ease.OutCubic)
                .SetDelay(CurrentSettings.Delay);
        }

        private DG.Tweening.Tween AnimateOut()
        {
            text?.DoAlpha(0, 0.25f).SetId(this);
            return mainTransform
                .DoAnchoredMove(HideOffset(), 0.4f)
                .SetId(this)
                .SetEase(DG.Tweening.Ease.InSine);
        }
        private Vector2 HideOffset()
        {
            // Vector multiplication is per component, so only the y of hideDirection counts:
            // Height 300 and hideDirection (0,-1) give an offset of (0,-300).
            return new Vector2(0, CurrentSettings.Height) * hideDirection;
        }
        public class Settings
        {
            public string Prefab { get; set; }
            public float Height { get; set; } = 300;//Hardcoded
            public string Text { get; set; } = "";
            public float Delay { get; set; }
            public Func<string> LiveText { get; set; }
        }
    }
}
