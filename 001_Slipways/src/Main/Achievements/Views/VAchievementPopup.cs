/*
 * A temporary popup announcing one achievement. It is invisible from mount until Setup, which
 * VAchievementPopups may call after a delay. Setup applies positioning, fills in text and icon,
 * and slides and fades the popup in. It closes when any model raises UIDismissed, or after
 * lingerTime seconds if that is positive. Discarding plays a fade with an upward drift, and
 * OnDiscard hands that tween to the view system to wait on.
 */
using Slipways.General.Animations;
using Meve.Async;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Slipways.Main.States;
using Meve.Worlds.Events;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Slipways.General;
using Slipways.General.Timing;
using Slipways.General.UI;
using Slipways.General.Audio;

namespace Slipways.Main.Achievements.Views
{
    [UsesPrefab("Achievements/VAchievementPopup")]
    public class VAchievementPopup : View<Achievement>
    {
        public RectTransform mainTransform = null!;
        public RectTransform movingTransform = null!;
        public CanvasGroup canvasGroup = null!;
        public Image achievementIcon = null!;
        public TMP_Text achievementText = null!;
        private Settings _settings = null!;

        protected override void OnMount()
        {
            // Kept hidden until Setup runs, since a popup can be spawned well before it is filled
            // out.
            canvasGroup.alpha = 0;
        }

        public void Setup(Settings settings)
        {
            _settings = settings;
            _settings.positioning?.ApplyTo(mainTransform);

            achievementText.text = GenerateAchievementText();

            G.IconResolver.SetOnImage(achievementIcon, Target.Icon, 61);
            achievementIcon.enabled = achievementIcon.sprite != null;

            // Listens on every model, so any UI dismissal closes the popup.
            World.EventSystem.ListenTo<Model>(EventSelector.AllThings(), GameState.Events.UIDismissed,
                this, () => { Discard(false); });
            if (settings.lingerTime > 0)
            {
                Delayed.After(settings.lingerTime, ()=>
                {
                    // The state check stops a popup that was already dismissed from being
                    // discarded a second time.
                    if (ViewState == ViewState.Active) Discard(false);
                });
            }
            
            SoundCue.AchievementPopup.Trigger().Exclude(0).Play();

            AnimateIn();
        }

        /// <summary>
        /// False between spawn and Setup; VAchievementPopups stacks only filled-out popups.
        /// </summary>
        public bool IsFilledOut => _settings != null;

        private string GenerateAchievementText()
        {
            return G.Templating.ProcessString(Target.Label) +
                   RichText.ParagraphSpacer(0.2f) +
                   TextStyle.TooltipText.Apply(G.Templating.ProcessString(Target.Description));
        }

        protected override Pollable OnDiscard()
        {
            return AnimateOut().WaitFor();
        }

        private Tween AnimateIn()
        {
            canvasGroup.alpha = 0;
            // Starts pushIn units to the right and slides into place over 0.3 s with a slight
            // overshoot; the returned tween is the 0.1 s fade.
            movingTransform.anchoredPosition = Vector2.right * _settings.pushIn;
            movingTransform.DoAnchoredMove(Vector2.zero, 0.3f).SetEase(Tweening.OutOvershoot(0.1f));
            return canvasGroup.DoAlpha(1, 0.1f);
        }
        
        private Tween AnimateOut()
        {
            // Drifts floatAway units up while fading over 0.5 s; OnDiscard waits on the fade.
            movingTransform.DoAnchoredMove(Vector2.up * _settings.floatAway, 0.5f);
            return canvasGroup.DoAlpha(0, 0.5f);
        }

        public class Settings
        {
            public float pushIn = 400f;
            public float floatAway = 100f;
            /// <summary>
            /// A value of 0 means no automatic dismissal.
            /// </summary>
            public float lingerTime = 0f;
            public UIPositioning? positioning;
        }
    }
}
