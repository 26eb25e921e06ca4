/*
 * Holds the single global GameState. Each rebuild asks every IStateSource in the world for its
 * overrides, sorts them by priority and applies them over an empty default. A rebuild runs when
 * the stack initializes, when a source finishes initializing or is discarded, and when a source
 * raises StateSourceChanged. Each rebuild ends with a change notification and GlobalStateChanged
 * carrying the new state.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Extensions;

namespace Slipways.Main.States
{
    [Transient]
    public class StateStack : Model
    {
        static readonly GameStateOverrides DefaultValues = GameStateOverrides.Make(0);
        /// <summary>
        /// Built from an override set with no props, so every getter on it returns its default.
        /// </summary>
        private static readonly GameState DefaultState = new GameState().ApplyAll(new[] { DefaultValues });

        public GameState State { get; private set; }

        HashSet<IStateSource> _activeSources = new();

        /// <summary>
        /// Sorts by negated priority, so a larger priority comes first.
        /// </summary>
        public IEnumerable<IStateSource> ActiveSourcesInOrder => _activeSources.OrderBy(ss => -ss.DesiredGameState().priority);

        protected override void OnInitialize()
        {
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<IStateSource>(), Events.AfterFullyInitialized, this,
                ThingAdded);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<IStateSource>(), Events.AfterDiscarded, this, ThingRemoved);
            World.EventSystem.ListenTo(EventSelector.ThingsOfType<IStateSource>(), GameState.Events.StateSourceChanged, this, RefreshStack);
            RefreshStack();
        }

        private void ThingAdded(Model model)
        {
            // A source with no desired state would change nothing, so no rebuild is needed.
            if ((model as IStateSource)!.DesiredGameState() == null) return;
            RefreshStack();
        }

        private void ThingRemoved(Model model)
        {
            // Only sources recorded in the last rebuild can affect the state.
            if (!_activeSources.Contains((model as IStateSource)!)) return;
            RefreshStack();
        }

        private void RefreshStack()
        {
            // _activeSources is filled inside the lazy Select, so it is repopulated only when
            // ApplyAll enumerates the query. Sources with null overrides are still recorded,
            // because Add runs before NotNull.
            _activeSources.Clear();
            var overrideStack = World.All<IStateSource>()
                .Select(ss =>
                {
                    _activeSources.Add(ss);
                    return ss.DesiredGameState();
                })
                .NotNull()
                .OrderBy(ss => -ss.priority);
            State = DefaultState.ApplyAll(overrideStack);
            TriggerChange();
            Trigger(GameState.Events.GlobalStateChanged, this.State);
        }
    }
}
