/*
 * Turns a mutator spec's effect lines into declarative effects and applies each of them to this
 * activation when the model is created. Undo actions passed to RevertMeWith are stored and all run
 * when the model is discarded. With earlyEffectsOnly set, only effects whose type is listed in
 * EffectTypes.EarlyEffects are kept and applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.GameData.Effects;
using Slipways.Main.Technologies;

using Meve.Extensions;
using Dorsadex.DataDrivens;

namespace Slipways.Main.Empires.Mutators {
    [Transient]
    public class MutatorActivation : Model, IEffectActivation {
        /// <summary>
        /// Stays null until ParseEffects runs in OnCreate.
        /// </summary>
        private DeclarativeEffect<IEffectActivation>[] _effects;
        /// <summary>
        /// Filled while effects apply, and run in the order they were added.
        /// </summary>
        private List<Action> _reverters = new List<Action>();
        private bool _earlyOnly;

        private MutatorActivation() { }

        public MutatorActivation(MutatorSpec spec, bool earlyEffectsOnly = false) {
            _earlyOnly = earlyEffectsOnly;
            Mutator = spec;
        }

        /// <summary>
        /// Builds the spec with MutatorSpec.From, then uses the main constructor.
        /// </summary>
        public MutatorActivation(IDictionary<object, object> specDict, bool earlyEffectsOnly = false) : this(MutatorSpec.From(specDict), earlyEffectsOnly) {}

        public MutatorSpec Mutator { get; private set; }

        protected override void OnCreate() {
            // Parsing must come first, because ActivateEffects loops over _effects, which is null
            // until ParseEffects sets it.
            ParseEffects();
            ActivateEffects();
        }

        protected override void OnDiscard() {
            // Reverters run in the order they were registered, not in reverse.
            foreach (var r in _reverters) {
                r.Invoke();
            }
        }

        private void ParseEffects() {
            // All effect entries are joined into one newline-separated text and parsed together.
            // For example, two entries become one two-line string checked against every effect
            // type.
            var effects = DeclarativeEffects.ParseAllEffects<IEffectActivation>(Mutator.Effects.JoinToString("\n"), EffectTypes.All);
            if (_earlyOnly) {
                effects = effects.Where(e => EffectTypes.EarlyEffects.Contains(e.EffectType)).ToArray();
            }
            _effects = effects.ToArray();
        }

        private void ActivateEffects() {
            foreach (var effect in _effects) {
                effect.Apply(this);
            }
        }

        public void RevertMeWith(Action reverter) {
            _reverters.Add(reverter);
        }

        #region Unused bits

        public DataDriven EffectSource => null;

        #endregion
    }
}
