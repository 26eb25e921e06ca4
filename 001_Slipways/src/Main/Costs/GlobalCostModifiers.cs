/*
 * Collects cost-adjustment functions from the world's global conditions and runs them over a
 * CompoundCost in turn. An instance captures the functions for one context when constructed and
 * reuses them; ApplyOnce queries the conditions afresh on each call.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Slipways.General;

namespace Slipways.Main.Costs
{
    public class GlobalCostModifiers
    {
        public delegate CompoundCost ModifierFn(CompoundCost cost, object context);
        public delegate ModifierFn ModifierFactoryFn(object context);

        private ModifierFn[] _modifierFns;
        private object _context;
        public GlobalCostModifiers(object context)
        {
            _modifierFns = GrabFns(context).ToArray();
            _context = context;
        }

        public static GlobalCostModifiers For(object context)
        {
            var modifiers = new GlobalCostModifiers(context);
            // Returns null instead of an instance when no condition supplies a function, so a null
            // result means no modifier applies.
            if (modifiers._modifierFns.Length == 0) return null;
            return modifiers;
        }

        [Pure]
        public static CompoundCost ApplyOnce(object context, CompoundCost cost)
        {
            return ApplyFns(GrabFns(context), cost, context);
        }

        [Pure]
        public CompoundCost Apply(CompoundCost cost)
        {
            return ApplyFns(_modifierFns, cost, _context);
        }

        private static CompoundCost ApplyFns(IEnumerable<ModifierFn> fns, CompoundCost cost, object context)
        {
            foreach (var modifier in fns)
            {
                // A modifier returning null leaves the cost unchanged, and each later modifier
                // sees the previous one's result.
                cost = modifier(cost, context) ?? cost;
            }
            return cost;
        }

        private static IEnumerable<ModifierFn> GrabFns(object context)
        {
            foreach (var condition in G.World.Only<Empires.Conds.GlobalConditions>().Supporting("global_cost_adjustment"))
            {
                // Each factory receives the context and may return null to opt out for it.
                var func = condition.GetMethod<ModifierFactoryFn>("global_cost_adjustment").Invoke(context);
                if(func != null) yield return func;
            }
        }
    }
}
