/*
 * Manages an empire's messages and banners. A message is posted from a script method and arguments
 * turned into an expression, and it is skipped if an identical expression is already posted.
 * Messages are discarded once their expiry date passes. Each new banner gets a start delay from
 * the banners queued ahead of it. Nothing is posted while commands are reverting, and any undo
 * dismisses all banners through BannersDismissed.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General.Audio;
using static Slipways.General.G;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Views;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Empires.Messages
{
    public class Messaging : Element<Empire>
    {
        public static class Events
        {
            public static readonly Event<Model> BannersDismissed = new(nameof(BannersDismissed));
        }

        public class Banner
        {
            public string MainText { get; set; }
            public string AdditionalText { get; set; }
            public string EventText { get; set; }
            public Race Portrait { get; set; }
            public BannerStyle Style { get; set; } = BannerStyle.Standard;
            public SoundCue Sound { get; set; } = SoundCue.YearEnd;

            public int Priority { get; set; } = 0;
            public bool ReplaceSamePriority { get; set; } = false;
            public float Delay { get; set; } = 0;

            public int? MusicTransition { get; set; } = null;
        }

        public enum BannerStyle { Big, Standard }

        /// <summary>
        /// How long a banner of each style holds up the queue, added to the start delay of banners
        /// behind it.
        /// </summary>
        private static readonly Dictionary<BannerStyle, float> QueueingDelay = new()
        {
            [BannerStyle.Big] = 2.5f,
            [BannerStyle.Standard] = 1.5f,
        };

        protected override void OnInitialize()
        {
            World.Only<CommandIssuer>().ListenTo<UndoType>(
                CommandIssuer.Events.UndoPerformed,
                () => DismissAllBanners(),
                this);
        }

        internal void CheckMessagesForExpiry()
        {
            GameDate currentDate = World.Only<Time>().Date;
            // Messages without a date never expire here, and the matches are copied to an array
            // before any is discarded.
            foreach (Message msg in World.All<Message>().Where(
                msg => msg.ExpirationDate != null &&
                msg.ExpirationDate.CompareTo(currentDate) <= 0).ToArray())
            {
                msg.Discard();
            }
        }

        /// <summary>
        /// Each rebuild also marks the message unimportant, so every message ends up in the message
        /// bar.
        /// </summary>
        public void RestoreMessageContents()
        {
            foreach (Message msg in World.All<Message>())
            {
                msg.ReloadFromExpression(c => c.Important = false);
            }
        }

        public bool IsMessageShowing(string partOfExpression)
        {
            // A substring match on the expression, counting important messages and listed ones
            // alike.
            return World.All<Message>().Any(
                msg => msg.SourceExpression.Contains(partOfExpression));
        }

        public void ShowBanner(Banner banner)
        {
            if (World.Only<CommandIssuer>().IsReverting)
            {
                return;
            }

            float delayAccumulation = 0;
            foreach (UIMBanner otherBanner in World.All<UIMBanner>().ToArray())
            {
                // Banners of equal or higher priority, and any already on screen, sit ahead of the
                // new one, while lower-priority banners not yet shown are pushed back by the new
                // banner's style delay.
                if (otherBanner.Banner.Priority >= banner.Priority ||
                    otherBanner.AlreadyShown)
                {
                    if (banner.ReplaceSamePriority &&
                        otherBanner.Banner.Priority == banner.Priority)
                    {
                        // Replacing only applies at equal priority, and a replaced banner adds no
                        // delay.
                        otherBanner.Discard();
                    }
                    else
                    {
                        float delay = QueueingDelay[otherBanner.Banner.Style];
                        if (otherBanner.AlreadyShown)
                        {
                            // Example: a Big banner shown for 1 adds max(0, 2.5 - 1) = 1.5, while
                            // one shown for 3 adds nothing.
                            delay = UnityEngine.Mathf.Max(0, delay - otherBanner.ShownDuration);
                        }
                        delayAccumulation += delay;
                    }
                }
                else
                {
                    otherBanner.ApplyDelay(QueueingDelay[banner.Style]);
                }
            }

            World.Add(new UIMBanner(banner, delayAccumulation));
        }

        public void PostMessage(object pyMethod, params object[] args)
        {
            if (World.Only<CommandIssuer>().IsReverting)
            {
                return;
            }

            // The resolved expression is what gets saved and compared for duplicates.
            string expression = G.Scripting.ResolveMethodToExpression(pyMethod, args);

            // Make sure no duplicate messages are shown.
            if (World.All<Message>().Any(msg => msg.SourceExpression == expression))
            {
                return;
            }

            World.Add(new Message(expression));
        }

        public void DismissAllBanners()
        {
            Trigger(Events.BannersDismissed, this);
        }
    }
}
