/*
 * Looks up scripted event IDs by name prefix, and starts or inspects ScriptedEvent elements on
 * this empire. IDs come from the scripting service's variables and are cached per prefix. Starting
 * an event adds it as an element and issues a RunEvent command, and only one started event can
 * exist at a time.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Elements;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Events;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Empires
{
    public class GameEvents : Element<Empire>
    {
        private ScriptingService _scripting;
        /// <summary>
        /// Maps a prefix to its matching IDs. It is filled on the first lookup and kept for this
        /// element's lifetime, so later calls with the same prefix return the cached list.
        /// </summary>
        private Dictionary<string, List<string>> _cachedSpecs = new Dictionary<string, List<string>>();
        
        protected override void OnInitialize()
        {
            _scripting = Services.Get<ScriptingService>();
        }

        public IEnumerable<string> GetAllAvailableIDs() => GetEventsWithPrefix("event_");

        /// <summary>
        /// A group name g gives the prefix event_g_. Without an RNG, a default one is used and a
        /// warning is logged.
        /// </summary>
        public string GetRandomFromGroup(string eventGroup, IRNG rng = null)
        {
            if (rng == null)
            {
                UnityEngine.Debug.LogWarning("Using default RNG.");
                rng = Randomness.DefaultRNG();
            }

            var specs = GetEventsWithPrefix($"event_{eventGroup}_");
            return rng.Pick(specs);
        }

        /// <summary>
        /// Returns null without starting anything if a ScriptedEvent element is already attached.
        /// </summary>
        public ScriptedEvent Start(INode location, string eventId, ICommand sourceCommand = null)
        {
            if (HasElement<ScriptedEvent>())
                return null;

            var evt = AddElement(new ScriptedEvent(eventId, location, sourceCommand));
            Start(evt);
            return evt;
        }

        /// <summary> Run this event on an ephemeral instance that is
        /// discarded afterwards. </summary>
        public void IntrospectEvent(INode location, string eventId, System.Action<ScriptedEvent> action)
        {
            // Added as an element but never issued as a command, and discarded as soon as the
            // action returns.
            var evt = AddElement(new ScriptedEvent(eventId, location, null));
            action.Invoke(evt);
            evt.Discard();
        }

        internal ScriptedEvent.EventSpec GetSpec(string eventId)
        {
            return _scripting.GetDefinedRule<ScriptedEvent.EventSpec>(eventId);
        }

        private void Start(ScriptedEvent evt)
        {
            World.Only<CommandIssuer>().Issue(new RunEvent(World, evt));
        }

        public IReadOnlyList<string> GetEventsWithPrefix(string prefix)
        {
            if (_cachedSpecs.ContainsKey(prefix))
                return _cachedSpecs[prefix];

            var specs = _scripting.GetVariablesWithPrefix(prefix).ToList();
            _cachedSpecs[prefix] = specs;
            return specs;
        }
    }
}
