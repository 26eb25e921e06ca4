/*
 * Stacks achievement popups on the HUD layer. It listens on the achievement list for
 * NewlyAchievedOrImproved and skips any achievement already shown by a live popup. Bursts of new
 * achievements are spaced delayBetweenMultiples seconds apart. Each popup is spawned at once but
 * filled out only when its delay ends, and it is then placed below the popups already filled out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Canvases;
using static Slipways.General.G;
using Slipways.General.Timing;
using Slipways.General.UI;
using UnityEngine;

namespace Slipways.Main.Achievements.Views
{
    [UsesPrefab("Achievements/VAchievementPopups")]
    public class VAchievementPopups : View<AchievementList>
    {
        public RectTransform popupHost = null!;
        public float spacing = 80f;
        public float delayBetweenMultiples = 0.1f;
        
        private List<VAchievementPopup> _popups = new List<VAchievementPopup>();
        /// <summary>
        /// Time before which the next popup must wait; -1 means no delay is pending.
        /// </summary>
        private float _delayedNextPopUntil = -1f;

        public override Transform DetermineHost()
        {
            return Services.Get<CanvasService>().Layer(CanvasLayer.HUD);
        }
        
        protected override void OnMount()
        {
            Target.ListenTo<Achievement>(Achievement.Events.NewlyAchievedOrImproved, OnNewAchievement, this);
        }

        private void OnNewAchievement(Achievement achievement)
        {
            if (_popups.Any(p => p.Target == achievement && !p.WasDiscarded)) return; // This has already been seen!

            // With a spacing of 0.1, three unlocks at time 10 get delays of 0, 0.1 and 0.2, and
            // _delayedNextPopUntil ends at 10.3.
            var delayFor = Mathf.Max(0, _delayedNextPopUntil - Time.time);
            _delayedNextPopUntil = Mathf.Max(Time.time, _delayedNextPopUntil) + delayBetweenMultiples;
            var view = ViewSystem.SpawnView<VAchievementPopup>(achievement, popupHost);
            _popups.Add(view);

            Delayed.After(delayFor, () =>
            {
                // Counted when the delay ends rather than at spawn, so popups discarded in the
                // meantime no longer push this one down.
                var (count, height) = CountPopups();
                view.Setup(new VAchievementPopup.Settings
                {
                    lingerTime = 4.5f,
                    positioning = new UIPositioning
                    {
                        Offset = Vector2.down * (height + (spacing * count))
                    }
                });
            });
        }

        private (int pendingCount, float totalHeight) CountPopups()
        {
            // Pruning here keeps the list from growing and lets a dismissed achievement be shown
            // again.
            _popups.RemoveAll(p => p.WasDiscarded);
            var height = _popups.Sum(p => p.IsFilledOut ? p.movingTransform.sizeDelta.y : 0);
            return (_popups.Count(p => p.IsFilledOut), height);
        }
    }
}
