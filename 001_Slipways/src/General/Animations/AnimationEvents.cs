/*
 * Maps string tags to shared events so that models can request animations and views can react
 * without referencing each other. A model triggers a tag's event with optional data built from
 * alternating key/value arguments. A view subscribes through its GenericTarget and passes itself
 * as the owner of the listener.
 */
using System.Collections.Generic;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;

namespace Slipways.General.Animations
{
    public static class AnimationEvents
    {
        /// <summary>
        /// CreateEvent is the factory that builds the event for a tag, so each tag resolves to one
        /// stored event instance.
        /// </summary>
        private static DefaultDict<string, Event<Dictionary<string, object>>> s_events =
            new DefaultDict<string, Event<Dictionary<string, object>>>(CreateEvent);

        public static Event<Dictionary<string, object>> Event(string tag)
        {
            return s_events[tag];
        }

        public static void TriggerAnimation(this IModel model, string tag)
        {
            // Passes null, so listeners of a plain trigger receive null data rather than an empty
            // dictionary.
            TriggerAnimationInternal(model, tag, null);
        }

        public static void TriggerAnimationWithData(this IModel model, string tag, params object[] dataPairs)
        {
            TriggerAnimationInternal(model, tag, dataPairs);
        }

        private static void TriggerAnimationInternal(this IModel model, string tag, object[] dataPairs)
        {
            Dictionary<string, object> data = null;
            if (dataPairs != null)
            {
                data = new Dictionary<string, object>();
                // Pairs are read as key, value, key, value, and the count must be even. For
                // example ("speed", 2f, "target", x) gives {speed: 2, target: x}. A repeated key
                // keeps its last value, and each key must be a string for the cast to succeed.
                for (int i = 0; i < dataPairs.Length; i += 2)
                {
                    var key = (string)dataPairs[i];
                    var value = dataPairs[i + 1];
                    data[key] = value;
                }
            }

            model.Trigger(Event(tag), data);
        }

        public static void Animate(this View view, string tag, System.Action callback)
        {
            view.GenericTarget.ListenTo(Event(tag), callback, view);
        }
        
        public static void Animate(this View view, string tag, System.Action<Dictionary<string, object>> callback)
        {
            view.GenericTarget.ListenTo(Event(tag), callback, view);
        }

        private static Event<Dictionary<string, object>> CreateEvent(string tag)
        {
            // The event name carries a prefix, so tag "fade" becomes "AnimationRequested:fade".
            return new Event<Dictionary<string, object>>("AnimationRequested:" + tag);
        }
    }
}
