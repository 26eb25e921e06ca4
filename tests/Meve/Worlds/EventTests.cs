/*
 * Checks the world's event system: listeners registered on one source, on a selector matching many
 * sources, or on a source's ID; the order they are called in; and their removal when their owner
 * or their source is discarded or they are removed directly. xUnit builds a new instance for each
 * test, so each gets a fresh World and an empty _heard, which records what listeners received, in
 * order.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Xunit;

namespace Tests.Worlds
{
    public class EventTests
    {
        /// <summary>
        /// One event shared by all tests, carrying a string.
        /// </summary>
        private static readonly Event<string> Said = new Event<string>("Said");

        private class Speaker : Model { }
        /// <summary>
        /// A subtype, so ThingsOfType&lt;Loud&gt; can be seen to skip plain Speakers.
        /// </summary>
        private class Loud : Speaker { }
        /// <summary>
        /// The owner every listener is registered under; discarding it drops its listeners.
        /// </summary>
        private class Listener : Model, IListenerOwner { }

        private readonly World _world = new World(new ServiceRegistry());
        private readonly List<string> _heard = new List<string>();

        [Fact]
        public void ListenerBySourceHearsOnlyThatSource()
        {
            var speaker = _world.Add(new Speaker());
            var other = _world.Add(new Speaker());
            var listener = _world.Add(new Listener());
            // Registered on speaker alone; the last argument is the owner.
            speaker.ListenTo(Said, text => _heard.Add(text), listener);

            speaker.Trigger(Said, "hello");
            other.Trigger(Said, "elsewhere");

            Assert.Equal(new[] { "hello" }, _heard);
        }

        [Fact]
        public void ListenerBySelectorHearsEverySourceOfTheType()
        {
            var listener = _world.Add(new Listener());
            // Both selector listeners exist before the Loud joins the world, yet still hear it.
            _world.EventSystem.ListenTo(EventSelector.ThingsOfType<Loud>(), Said, listener, text => _heard.Add("loud " + text));
            _world.EventSystem.ListenTo(EventSelector.AllThings(), Said, listener, text => _heard.Add("any " + text));
            var loud = _world.Add(new Loud());

            loud.Trigger(Said, "a");
            _world.Add(new Speaker()).Trigger(Said, "b");

            // The Loud reaches both selectors in the order they were registered; the plain Speaker
            // reaches only AllThings.
            Assert.Equal(new[] { "loud a", "any a", "any b" }, _heard);
        }

        [Fact]
        public void HigherPriorityFirstThenOrderOfListening()
        {
            var speaker = _world.Add(new Speaker());
            var listener = _world.Add(new Listener());
            var events = _world.EventSystem;
            events.ListenTo(speaker, Said, listener, () => _heard.Add("late"), priority: 0);
            events.ListenTo(speaker, Said, listener, () => _heard.Add("first"));
            events.ListenTo(EventSelector.AllThings(), Said, listener, () => _heard.Add("second"));
            events.ListenTo(speaker.ID, Said, listener, () => _heard.Add("early"), priority: 900);

            speaker.Trigger(Said, "x");

            // Unset priority therefore lies between 0 and 900, and equal priorities keep
            // registration order whether the listener was added by source, selector or ID.
            Assert.Equal(new[] { "early", "first", "second", "late" }, _heard);
        }

        [Fact]
        public void NothingIsHeardAfterTheOwnerIsDiscardedOrTheListenerRemoved()
        {
            var speaker = _world.Add(new Speaker());
            var owner = _world.Add(new Listener());
            var keeper = _world.Add(new Listener());
            speaker.ListenTo(Said, text => _heard.Add("owned " + text), owner);
            _world.EventSystem.ListenTo(EventSelector.AllThings(), Said, owner, text => _heard.Add("selected " + text));
            var removable = speaker.ListenTo(Said, text => _heard.Add("removable " + text), keeper);

            // Discarding the owner drops both its listeners, by source and by selector;
            // RemoveListener takes the handle ListenTo returned.
            owner.Discard();
            _world.EventSystem.RemoveListener(removable);
            speaker.Trigger(Said, "x");

            Assert.Empty(_heard);
        }

        [Fact]
        public void ListenersToADiscardedSourceAreDropped()
        {
            var speaker = _world.Add(new Speaker());
            var listener = _world.Add(new Listener());
            // AfterDiscarded still reaches the listener during the discard.
            speaker.ListenTo(Model.Events.AfterDiscarded, () => _heard.Add("gone"), listener);
            speaker.ListenTo(Said, text => _heard.Add(text), listener);

            speaker.Discard();
            // After the discard the source's listeners are gone, so even a direct Trigger is
            // unheard.
            _world.EventSystem.Trigger(speaker, Said, "after");

            Assert.Equal(new[] { "gone" }, _heard);
        }

        [Fact]
        public void ListeningBeforeJoiningTheWorldTakesEffectOnJoining()
        {
            var speaker = new Speaker();
            var listener = _world.Add(new Listener());
            // Registered while the speaker is outside the world; it takes hold when Add brings it
            // in.
            speaker.ListenTo(Model.Events.AfterChanged, m => _heard.Add("changed " + m.ID), listener);

            // TriggerChange raises AfterChanged, whose payload is the model itself, hence m.ID.
            _world.Add(speaker).TriggerChange();

            Assert.Equal(new[] { "changed " + speaker.ID }, _heard);
        }
    }
}
