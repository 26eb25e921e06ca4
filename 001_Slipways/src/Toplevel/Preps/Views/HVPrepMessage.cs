/*
 * Shows a templated text message on the dialogs canvas layer, configured from a script dictionary
 * through Settings.From and created by Spawn, which calls Setup before returning. Every fade runs
 * on the canvas group and is tagged with this view as its tween id, so each new fade first kills
 * the previous one. _visible guards SetVisibility against repeated requests. _outTween is shared
 * between AnimateClosing and OnDiscard, so a discard waits on a fade-out that is already running
 * instead of starting another.
 */
using DG.Tweening;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.General.Canvases;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.Paged;
using Slipways.General.Animations;
using Slipways.Main.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views
{
    [UsesPrefab("Preparation/HVPrepMessage")]
    public class HVPrepMessage : HeadlessView, IPageView
    {
        public RectTransform mainTransform;
        public TMP_Text text;
        public CanvasGroup canvasGroup;

        private Latch<bool> _visible = false;
        private Settings _settings;
        private DG.Tweening.Tween _outTween;

        override public Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Dialogs);
        }

        public static HVPrepMessage Spawn(Meve.Worlds.Views.ViewSystem views, Settings settings)
        {
            var v = views.SpawnHeadless<HVPrepMessage>();
            v.Setup(settings);
            return v;
        }

        private void Setup(Settings settings)
        {
            _settings = settings;
            _settings.Positioning.ApplyTo(mainTransform);
            // Both here and in SetText the raw template string is kept in _settings, and only the
            // processed output is shown.
            text.text = G.Templating.ProcessString(_settings.Text);
            // Alpha starts at 0, so a message with InitiallyVisible false stays hidden until
            // SetVisibility(true) fades it in.
            canvasGroup.alpha = 0;
            if(settings.InitiallyVisible)
            {
                _visible = true;
                // The fade-in waits 0.5s and lasts 0.4s, so the message is fully shown about 0.9s
                // after setup.
                AnimateIn();
            }
        }

        protected override Pollable OnDiscard()
        {
            // If AnimateClosing already started the fade-out, that tween is reused, so the discard
            // completes when it ends.
            if(_outTween == null)
            {
                _outTween = AnimateOut();
            }
            return _outTween.WaitFor();
        }

        public void SetVisibility(bool visible)
        {
            if(_visible.WasNot(visible))
            {
                AnimateVisible(visible);
            }
        }

        public void SetText(string newContents)
        {
            _settings.Text = newContents;
            text.text = G.Templating.ProcessString(_settings.Text);
        }

        private void AnimateIn()
        {
            DG.Tweening.DOTween.Kill(this);
            canvasGroup.DoAlpha(1, 0.4f).SetDelay(0.5f).SetId(this);
        }

        private DG.Tweening.Tween AnimateOut()
        {
            DG.Tweening.DOTween.Kill(this);
            return canvasGroup.DoAlpha(0, 0.2f).SetId(this);
        }

        private void AnimateVisible(bool visible)
        {
            DG.Tweening.DOTween.Kill(this);
            canvasGroup.DoAlpha(visible ? 1f : 0f, 0.2f).SetId(this);
        }
        
        public float AnimateClosing(PagingDirection direction)
        {
            _outTween = AnimateOut();
            return 0;
        }
        
        public class Settings
        {
            public UIPositioning Positioning { get; set; }
            public string Text { get; set; }
            public bool InitiallyVisible { get; set; } = true;

            public static Settings From(System.Collections.Generic.IDictionary<object,object> dict)
            {
                // Properties are filled from the dictionary's keys; positioning needs a conversion
                // because it arrives as a nested dictionary.
                return ScriptHelpers.FillFieldsFromPythonDict(new Settings(), dict,
                    conversions: new()
                    {
                        ["positioning"] = o => UIPositioning.From((System.Collections.Generic.IDictionary<object, object>)o),
                    }
                );
            }
        }
    }
}
