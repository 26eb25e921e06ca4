/*
 * Publishes and listens to trigger events that carry string-keyed payloads. Each Trigger maps to
 * one cached event, so Activate and RespondTo meet on the same event object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IronPython.Compiler;
using IronPython.Runtime;
using Meve;
using Meve.Collections;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Rules.Attributes;
using UnityEngine.Playables;


namespace Slipways.Main.Empires.Triggers
{
    public class Triggering : Model
    {
        public void Activate(Trigger trigger, Dictionary<string, object> payload)
        {
            Trigger(Events.For(trigger), payload);
        }
        
        public void ActivateFromScript(Trigger trigger, IDictionary<object, object> payload)
        {
            // Script dictionaries may have non-string keys, so each key becomes its ToString.
            Activate(trigger, payload.ToDictionary(kv => kv.Key.ToString(), kv => kv.Value));
        }
        
        public void Activate(Trigger trigger, params object[] pairs)
        {
            // pairs alternate key and value, so ("count", 3) gives {"count": 3}. The array must
            // have an even length, and a repeated key keeps its last value.
            var dict = new Dictionary<string, object>();
            for (var i = 0; i < pairs.Length; i+=2)
            {
                dict[pairs[i].ToString()] = pairs[i + 1];
            }
            Activate(trigger, dict);
        }
        
        public void RespondTo(Trigger trigger, Action<Dictionary<string, object>> callback, IListenerOwner owner, short priority = 500)
        {
            World.EventSystem.ListenTo(ID, Events.For(trigger), owner, data =>
            {
                // The callback runs inside the scripting guard.
                G.Scripting.RunGuarded(() => callback(data), null);
            }, priority);
        }

        public static class Events
        {
            private static Event<Dictionary<string, object>> Create(Trigger trigger) => new($"Triggered:" + trigger.EnumName);

            /// <summary>
            /// Events are created on the first request and reused for every later call.
            /// </summary>
            private static DefaultDict<Trigger, Event<Dictionary<string, object>>> s_events = new(Create);

            public static Event<Dictionary<string, object>> For(Trigger trigger) => s_events[trigger];
        }
    }
    
}
