/*
 * Bundles resource, time and upkeep costs into one value and derives adjusted copies of it: each
 * transform builds a new CompoundCost from a filtered or mapped sequence instead of editing Costs.
 * Specification strings go through Cost.ParseMultiple, per-context constants rewrite amounts in
 * IncludingModifiers, and IsAffordable, Pay and Return hand each entry to its own single-cost
 * logic against an Empire. Description orders entries as time, then resources, then the rest.
 */
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Things.Nodes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JetBrains.Annotations;
using Meve.Extensions;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Costs
{
    public class CompoundCost
    {
        public ISingleCost[] Costs;

        /// <summary>
        /// ToArray forces a lazy sequence, so parse errors from Cost.ParseMultiple surface in this
        /// constructor rather than on later use.
        /// </summary>
        public CompoundCost(IEnumerable<ISingleCost> costs)
        {
            Costs = costs.ToArray();
        }

        public CompoundCost(params ISingleCost[] costs)
        {
            Costs = costs;
        }

        public static CompoundCost Free()
        {
            return new CompoundCost();
        }

        public static CompoundCost Parse(string costSpecification)
        {
            return new CompoundCost(Cost.ParseMultiple(costSpecification));
        }

        public CompoundCost IncludingModifiers(string context)
        {
            return new CompoundCost(Costs.Select(cost => ModifyCost(context, cost)));
        }

        /// <summary>
        /// Contexts apply in order, each lookup defaulting to the amount left by the previous
        /// context, so a constant for the last context wins.
        /// </summary>
        public CompoundCost IncludingModifiers(params string[] contexts)
        {
            return new CompoundCost(Costs.Select(cost => ModifyCost(contexts, cost)));
        }

        private static ISingleCost ModifyCost(string[] contexts, ISingleCost cost)
        {
            foreach (var context in contexts)
            {
                cost = ModifyCost(context, cost);
            }

            return cost;
        }

        /// <summary>
        /// The constant named by context and cost kind replaces the amount, with the current amount
        /// as default; for example context "x" and a 6-month TimeCost read "x.cost.time" with
        /// default 6. Cost types other than these three throw.
        /// </summary>
        private static ISingleCost ModifyCost(string context, ISingleCost cost)
        {
            switch (cost)
            {
                case ResourceCost resourceCost:
                    var multiplier = G.Constants.Int(context + ".cost." + resourceCost.Resource.ID, resourceCost.Amount);
                    return new ResourceCost(resourceCost.Resource, multiplier);
                case TimeCost timeCost:
                    return new TimeCost(G.Constants.Int(
                        context + ".cost.time", timeCost.Months)).Rounded();
                case UpkeepCost upkeepCost:
                    var upkeepValue = G.Constants.Int(context + ".upkeep." + upkeepCost.Resource.ID, upkeepCost.BaseAmount);
                    return new UpkeepCost(upkeepCost.Resource, upkeepValue);
            }

            throw new InvalidOperationException($"Unrecognized cost type: {cost.GetType()}");
        }


        public static CompoundCost operator +(CompoundCost costs, ISingleCost addedCost)
            => new CompoundCost(costs.Costs.Append(addedCost).ToArray());

        public static implicit operator CompoundCost(ResourceCost cost)
            => new CompoundCost(cost);

        public static implicit operator CompoundCost(TimeCost cost)
            => new CompoundCost(cost);

        public override string ToString() => "[" + Costs.Select(c => c.ToString()).JoinToString(" + ") + "]";


        /// <summary>
        /// True only when every entry is affordable; an empty cost, as from Free, is affordable.
        /// </summary>
        public bool IsAffordable(Main.Empires.Empire empire)
        {
            return Costs.All(c => c.IsAffordable(empire));
        }

        /// <summary>
        /// Pays each entry in array order without checking IsAffordable.
        /// </summary>
        public void Pay(Main.Empires.Empire empire)
        {
            Costs.ForEach(c => c.Pay(empire));
        }

        public void Return(Empires.Empire empire)
        {
            Costs.ForEach(c => c.Return(empire));
        }

        public bool Has<T>() where T : ISingleCost => Costs.Any(c => c is T);

        /// <summary>
        /// Returns the first entry of type T, or null when there is none.
        /// </summary>
        public T Extract<T>() where T : class, ISingleCost
        {
            return (T) Costs.FirstOrDefault(c => c is T);
        }

        public IEnumerable<T> ExtractAll<T>()
        {
            return Costs.OfType<T>();
        }

        public CompoundCost LimitTo<T>() where T : class, ISingleCost
        {
            return new CompoundCost(Costs.OfType<T>());
        }

        public CompoundCost Without<T>() where T : class, ISingleCost
        {
            return new CompoundCost(Costs.Where(c => !(c is T)));
        }

        /// <summary>
        /// Scales only ResourceCost entries of the given resource, rounding to nearest: 5 at 1.5
        /// becomes 8. A resource not present stays absent, unlike Modify.
        /// </summary>
        public CompoundCost Multiply(Resource resource, float multiplier)
        {
            return new CompoundCost(Costs.Select(c =>
            {
                if (c is ResourceCost rc && rc.Resource == resource)
                {
                    var newAmount = Mathf.RoundToInt(rc.Amount * multiplier);
                    return new ResourceCost(resource, newAmount);
                }

                return c;
            }));
        }

        public CompoundCost Add(Resource resource, int amount)
        {
            return Modify(resource, r => r + amount);
        }

        public CompoundCost Replace(Resource resource, int newAmount)
            => Modify(resource, _ => newAmount);

        /// <summary>
        /// Every matching ResourceCost passes through editor; when none matches, editor(0) becomes
        /// a new entry at the front, so Add(resource, 3) on a free cost yields a single cost of 3.
        /// </summary>
        public CompoundCost Modify(Resource resource, Func<int, int> editor)
        {
            bool found = false;
            var costs = new List<ISingleCost>();
            foreach (var cost in Costs)
            {
                if (cost is ResourceCost rc && rc.Resource == resource)
                {
                    var newAmount = editor(rc.Amount);
                    found = true;
                    costs.Add(new ResourceCost(resource, newAmount));
                }
                else
                {
                    costs.Add(cost);
                }
            }

            if (!found) costs.Insert(0, new ResourceCost(resource, editor(0)));

            return new CompoundCost(costs);
        }

        /// <summary>
        /// Removes every TimeCost and appends a new one only for positive months, so 0 or a
        /// negative value leaves no time entry.
        /// </summary>
        public CompoundCost ChangeTime(int months)
        {
            var costs = Costs.Where(c => !(c is TimeCost));
            if (months > 0)
            {
                costs = costs.Append(TimeCost.Of(months));
            }

            return new CompoundCost(costs);
        }

        public CompoundCost ModifyTime(Func<int, int> modifyFn)
        {
            // A missing TimeCost counts as 0 months.
            int original = Extract<TimeCost>()?.Months ?? 0;
            int modified = modifyFn(original);
            return ChangeTime(modified);
        }

        /// <summary>
        /// The first cash ResourceCost counts; zero when there is none.
        /// </summary>
        public int Cash => ExtractAll<ResourceCost>()
            .FirstOrDefault(rc => rc.Resource == Resource.Cash)?.Amount ?? 0;

        public int Science => ExtractAll<ResourceCost>()
            .FirstOrDefault(rc => rc.Resource == Resource.Science)?.Amount ?? 0;

        /// <summary>
        /// Unlike ModifyTime this has no zero fallback, so it needs a TimeCost among Costs.
        /// </summary>
        public int Time => Extract<TimeCost>().Months;

        /// <summary>
        /// Sums the scaled per-turn amounts of all cash upkeep entries, not their BaseAmount.
        /// </summary>
        public int CashUpkeep => ExtractAll<UpkeepCost>()
            .Where(uc => uc.Resource == Resource.Cash)
            .Sum(uc => uc.AmountPerTurn);

        public string Description(CostDescriptionFlags flags = CostDescriptionFlags.None,
            string separator = " ")
        {
            // OrderBy is stable, so entries of equal CostOrdering rank keep their array order;
            // empty descriptions are dropped so the separator is never doubled.
            return Costs
                .OrderBy(CostOrdering)
                .Select(c => c.Description(flags))
                .Where(str => !string.IsNullOrEmpty(str))
                .JoinToString(separator);
        }

        private int CostOrdering(ISingleCost cost)
        {
            switch (cost)
            {
                case TimeCost _:
                    return -100;
                case ResourceCost _:
                    return 0;
                default:
                    return 100;
            }
        }
    }
}
