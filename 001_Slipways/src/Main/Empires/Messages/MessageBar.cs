/*
 * Keeps the ordered list of messages shown in the message bar view by listening to every Message's
 * initialize, change and discard events. On each event the message is listed only while it is
 * neither discarded nor important. The list is then re-sorted and a change is triggered for the
 * view.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Empires.Messages.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Empires.Messages
{
    [SpawnsView(typeof(VMessageBar))]
    public class MessageBar : Model
    {
        private List<Message> _messages;
        public IReadOnlyList<Message> Messages => _messages;

        protected override void OnCreate()
        {
            _messages = new();
        }

        protected override void OnInitialize()
        {
            _messages = new();

            World.EventSystem.ListenTo<Model>(
                EventSelector.ThingsOfType<Message>(),
                Events.AfterFullyInitialized,
                this,
                WhenMessageChanges);

            World.EventSystem.ListenTo<Model>(
                EventSelector.ThingsOfType<Message>(),
                Events.AfterDiscarded,
                this,
                WhenMessageChanges);

            World.EventSystem.ListenTo<Model>(
                EventSelector.ThingsOfType<Message>(),
                Events.AfterChanged,
                this,
                WhenMessageChanges);
        }

        private void WhenMessageChanges(Model model)
        {
            Message message = (Message) model;
            // Skips events fired while a message has no content yet.
            if (message.Content == null)
            {
                return;
            }

            // Important messages stay out of the bar until downgraded, which clears Important and
            // triggers AfterChanged.
            bool showMessage = !message.WasDiscarded && !message.Content.Important;
            if (showMessage && !_messages.Contains(message))
            {
                _messages.Add(message);
            }
            else if (!showMessage && _messages.Contains(message))
            {
                _messages.Remove(message);
            }

            SortMessages();
        }

        private void SortMessages()
        {
            // Ascending by priority, with missing content counting as 0, so priorities 3, 1 and 2
            // end up ordered 1, 2, 3.
            _messages.Sort((msg1, msg2) =>
                (msg1.Content?.Priority ?? 0) - (msg2.Content?.Priority ?? 0));
            TriggerChange();
        }
    }
}
