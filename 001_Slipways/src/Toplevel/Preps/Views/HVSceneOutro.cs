/*
 * Plays the end-of-scene transition. On setup it optionally plays a transition sound, switches the
 * menu background to its out preset, fades out the in-game music and fades the image in over
 * duration. When that fade completes it invokes AfterTransition. While spawned it can swallow UI
 * events, so nothing underneath reacts during the transition.
 */
using System;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.General.Audio.Highlights;
using Slipways.General.Canvases;
using Slipways.General.Animations;
using Slipways.Toplevel.Background;
using UnityEngine;
using UnityEngine.UI;

namespace Slipways.Toplevel.Preps.Views
{
    [UsesPrefab("End/HVSceneOutro")]
    public class HVSceneOutro : HeadlessView, IUIAware
    {
        public Image image;

        public float duration = 0.2f;
        private Settings _settings;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.Messages);
        }

        public static HVSceneOutro Spawn(Meve.Worlds.Views.ViewSystem views, Settings settings)
        {
            var v = views.SpawnHeadless<HVSceneOutro>();
            v.Setup(settings);
            return v;
        }

        public void Setup(Settings settings)
        {
            _settings = settings;
            if(_settings.TransitionSound)
            {
                SoundCue.TransitionKick.Play();
            }
            World.Any<UIMMenuBackground>()?.ChangePreset("out");
            // The music fades over 40% of the image fade, so with the default 0.2s duration it
            // takes 0.08s.
            World.Any<IngameMusic>()?.FadeOut(duration * 0.4f);
            image.DoAlpha(1, duration).OnComplete(() =>
            {
                settings.AfterTransition?.Invoke();
            });
        }

        public UIResult Handle(UIEvent evt)
        {
            // With BlockUI set, events are stopped from reaching further handlers; otherwise this
            // view ignores them.
            return _settings.BlockUI ? UIResult.NotHandledPreventFurther : UIResult.Ignored;
        }

        public class Settings
        {
            public Action AfterTransition { get; set; }
            public bool TransitionSound { get; set; } = true;
            public bool BlockUI { get; set; } = true;
        }
    }
}
