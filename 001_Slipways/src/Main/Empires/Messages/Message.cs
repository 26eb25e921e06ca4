/*
 * Wraps one posted game message whose content is rebuilt by running its saved script expression,
 * so only the expression and expiry date are saved. Creation builds the content and fixes an
 * expiry date. Each rebuild installs a default discard rule and, the first time, subscribes to
 * language reloads and world-state changes. World-state changes test the discard rule, language
 * reloads rebuild the content as unimportant, and clicks run the content's handlers.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using static Slipways.General.G;
using Slipways.General;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Triggers;
using System;
using Slipways.General.GameData;
using Meve.Worlds.Events;

namespace Slipways.Main.Empires.Messages
{
    public class Message : Model
    {
        /// <summary>
        /// Not saved, and null until ReloadFromExpression first runs.
        /// </summary>
        public MessageContent Content { get; private set; }
        [Saved] public string SourceExpression { get; private set; }
        [Saved] public GameDate ExpirationDate { get; private set; }
        /// <summary>
        /// ReloadFromExpression runs again on every language change or content restore, so this
        /// flag keeps each message subscribed only once.
        /// </summary>
        private bool _listenerEstablished;

        private Message()
        {
        }

        public Message(string sourceExpression)
        {
            SourceExpression = sourceExpression;
        }

        protected override void OnCreate()
        {
            ReloadFromExpression();

            // The expiration date lies the given number of months after the current game date.
            if (Content.ExpiresIn is int months)
            {
                // Set only on creation, so later reloads keep the saved date even if the rebuilt
                // content gives a different ExpiresIn.
                ExpirationDate = World.Only<Empire>().Time.Date.MovedByMonths(months);
            }
        }

        public void ReloadFromExpression(Action<MessageContent> modifier = null)
        {
            // The expression must evaluate to a MessageContent, or the cast throws.
            Content = (MessageContent)G.Scripting.RunCommand(SourceExpression);
            // If the rebuilt content has no rule, the command count is captured anew at each
            // reload, so the reference point moves to the count at that moment.
            if (Content.DiscardCondition == null)
            {
                // By default, the message is discarded once the commands issued
                // before it was posted get undone.
                Content.DiscardCondition = ReverseIfUndoneToEarlierThanNow();
            }
            modifier?.Invoke(Content);
            TriggerChange();

            if (!_listenerEstablished)
            {
                World.EventSystem.ListenTo<object>(
                    EventSelector.AllThings(),
                    GameSetupService.Events.LanguageLoaded,
                    this,
                    WhenLanguageChanges);

                World.Only<Triggering>().RespondTo(
                    global::Slipways.Main.Empires.Triggers.Trigger.WorldStateChanged,
                    _ =>
                    {
                        CheckForDiscard();
                    },
                    this,
                    500);

                _listenerEstablished = true;
            }
        }

        public void DowngradeToUnimportant(float delay = 0)
        {
            if (Content.Important == false)
            {
                return;
            }

            Content.Important = false;
            Content.Downgraded = true;
            Content.Delay = delay;
            TriggerChange();
        }

        public void RespondToClick(int button)
        {
            MessageAction nextAction = MessageAction.Dismiss;
            // Button 0 runs the click handler and any other button runs the dismiss handler; with
            // no handler the message is dismissed.
            Func<MessageAction> response = button == 0
                ? Content?.WhenClicked
                : Content?.WhenDismissed;
            if (response != null)
            {
                nextAction = G.Scripting.RunGuarded(response);
            }

            ApplyAction(nextAction);
        }

        /// <summary>
        /// With the default rule, undoing back past the commands issued before the message appeared
        /// discards it.
        /// </summary>
        private void CheckForDiscard()
        {
            if (Content.DiscardCondition())
            {
                Discard();
            }
        }

        private void ApplyAction(MessageAction action)
        {
            if (action == MessageAction.Dismiss)
            {
                Discard();
                return;
            }
        }

        private void WhenLanguageChanges()
        {
            // Demotes the message so that MessageBar lists it once the change is triggered.
            ReloadFromExpression(mc => mc.Important = false);
        }

        private Func<bool> ReverseIfUndoneToEarlierThanNow()
        {
            CommandIssuer commands = World.Only<CommandIssuer>();
            int referenceCount = commands.CommandCount;
            // Example: posted when 12 commands exist, undoing to 11 makes this return true, while
            // new commands keep it false.
            return () => commands.CommandCount < referenceCount;
        }
    }
}
