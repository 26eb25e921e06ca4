/*
 * Owns every GlobalCondition as an element and finds one by its expression string, or by a Python
 * class plus arguments turned into an expression, creating it on demand. Two caches speed this up:
 * one from expression to condition, and one from script method name to the active conditions
 * supporting it. The second is cleared on any activation change. The model is also registered as
 * the scripting global 'conditions', and a language load re-triggers change on active conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.GameData;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Scripts;


namespace Slipways.Main.Empires.Conds
{
    public class GlobalConditions : Model
    {
        /// <summary>
        /// Filled lazily by Get and eagerly by Create; Kill removes an entry before the condition
        /// is discarded.
        /// </summary>
        private Dictionary<string, GlobalCondition> _condsByExpression = new();
        /// <summary>
        /// Per method name, the active conditions whose Python object has that member; it depends
        /// on the active set, hence the clearing on ActiveStatusChanged.
        /// </summary>
        private Dictionary<string, List<GlobalCondition>> _condsBySupport = new();

        protected override void OnInitialize()
        {
            AddElement(new GlobalConditionsEndgameLock());
            Services.Get<ScriptingService>()
                .RegisterPersistentGlobal("conditions", this, this);

            World.EventSystem.ListenTo(
                EventSelector.ThingsOfType<GlobalCondition>(),
                GlobalCondition.Events.ActiveStatusChanged,
                this, InvalidateCaches);

            World.EventSystem.ListenTo(
                EventSelector.AllThings(),
                GameSetupService.Events.LanguageLoaded,
                this, WhenLanguageChanges);
        }

        protected override void OnWorldRestored()
        {
            // After a restore, Stock recomputes its influences with GlobalFlows as the only flow
            // source passed.
            TriggerChange();
            World.Only<Stock>().UpdateInfluences(new IFlowSource[] { World.Only<GlobalFlows>() });
        }

        public IEnumerable<GlobalCondition> AllActive
            => Elements<GlobalCondition>().Where(cond => cond.IsActive);

        public GlobalCondition Get(string expression)
        {
            // A miss falls back to a linear scan and caches only a hit; an unknown expression
            // returns null and is scanned for again next time.
            if (_condsByExpression.ContainsKey(expression))
                return _condsByExpression[expression];

            var found = Elements<GlobalCondition>()
                .FirstOrDefault(gc => gc.Expression == expression);

            if (found != null)
            {
                _condsByExpression[expression] = found;
                return found;
            }

            return null;
        }

        public GlobalCondition Get(object pyClass, params object[] parameters)
            => Get(G.Scripting.InstantiationToExpression(pyClass, parameters));

        public GlobalCondition GetOrCreate(string expression)
            => Get(expression) ?? Create(expression);

        public GlobalCondition GetOrCreate(object pyClass, params object[] parameters)
            => GetOrCreate(G.Scripting.InstantiationToExpression(pyClass, parameters));

        private GlobalCondition Create(string expression)
        {
            var created = AddElement(new GlobalCondition(expression));
            _condsByExpression[expression] = created;
            return created;
        }

        internal void Kill(GlobalCondition condition)
        {
            // Active conditions cannot be killed, so callers must deactivate them first, or this
            // throws.
            if (condition.IsActive)
                throw new InvalidOperationException(
                    "Only inactive conditions can be killed.");
            _condsByExpression.Remove(condition.Expression);
            condition.Discard();
        }

        public GlobalCondition Activate(string expression)
        {
            // Reuses the cached or found condition for the expression, so repeated activations of
            // one expression reach the same instance.
            var cond = Get(expression) ?? Create(expression);
            cond.Activate();
            return cond;
        }

        public GlobalCondition Activate(object @class, params object[] parameters)
            => Activate(G.Scripting.InstantiationToExpression(@class, parameters));

        public void InvalidateCaches() {
            _condsBySupport.Clear();
        }

        private void WhenLanguageChanges () {
            AllActive.ForEach(gc => gc.TriggerChange());
        }

        public IEnumerable<string> ExtraInformationFor(string context)
            => AllActive.SelectMany(gc => gc.GetEffects())
                .Where(e => e is Effects.GlobalInfo a && a.Context == context)
                .Select(e => ((Effects.GlobalInfo)e).Text);

        public IEnumerable<GlobalCondition> Supporting(string methodName)
        {
            // Each method name's list is built once from the active set and reused until
            // InvalidateCaches clears it.
            if (!_condsBySupport.ContainsKey(methodName)) {
                var s = G.Scripting;
                _condsBySupport[methodName] = AllActive
                    .Where(gc => s.HasMember(gc.PythonObject, methodName))
                    .ToList();
            }

            return _condsBySupport[methodName];
        }
    }
}
