/*
 * Holds a fractional reduction with its kind and localized reason, and applies it to a single
 * ResourceCost.
 */
using JetBrains.Annotations;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Costs
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class Discount
    {
        public string Kind { get; }
        public LocalizedString Reason { get; }

        /// Discount, expressed from 0 to 1.0. A discount of 1.0 would mean
        /// a cost of 0 for the resource affected.
        public float Fraction { get; }

        public Discount(string kind, LocalizedString reason, float fraction)
        {
            Kind = kind;
            Reason = reason;
            Fraction = fraction;
        }

        public ResourceCost Apply(ResourceCost cost)
        {
            // Rounds up, keeping any fractional unit in the cost: 10 at 0.25 becomes 7.5 and then
            // 8.
            var newAmount = Mathf.CeilToInt(cost.Amount * (1.0f - Fraction));
            return new ResourceCost(cost.Resource, newAmount);
        }
    }
}
