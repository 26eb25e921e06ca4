/*
 * Represents an amount of one resource: it checks, takes and returns that amount through the
 * empire's Stock, and formats it as a number followed by a sprite tag for the resource icon.
 * Comparisons only work between costs of the same resource.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Costs
{
    public class ResourceCost : ISingleCost, IComparable<ResourceCost>, IComparable
    {
        public Resource Resource { get; }

        public int Amount { get; }

        public ResourceCost(Resource resource, int amount)
        {
            Resource = resource;
            Amount = amount;
        }

        public static ResourceCost Cash(int amount) => new ResourceCost(Resource.Cash, amount);
        public static ResourceCost Science(int amount) => new ResourceCost(Resource.Science, amount);

        public bool IsAffordable(Empire empire)
        {
            return empire.Stock.Has(Resource, Amount);
        }

        public void Pay(Empire empire)
        {
            empire.Stock.Pay(Resource, Amount);
        }

        public void Return(Empire empire)
        {
            empire.Stock.Receive(Resource, Amount);
        }

        public string Description(CostDescriptionFlags flags = CostDescriptionFlags.None)
        {
            // With SkipZero a zero amount yields an empty string, which CompoundCost.Description
            // then drops.
            if (Amount == 0 && flags.HasFlag(CostDescriptionFlags.SkipZero)) return "";
            var str = $"{Amount}<sprite name=\"{Resource.Icon}\">";
            if (flags.HasFlag(CostDescriptionFlags.LongForm))
            {
                str = "cost.resource.verbose".L("pay {1}", str);
            }

            return str;
        }

        /// <summary>
        /// Tints the text and its sprites when this amount is below baseCost, marking a discounted
        /// price. baseCost must use the same resource or be null; a null baseCost makes CompareTo
        /// return 1, so no tint.
        /// </summary>
        public string ColoredDescription(Empire empire, ResourceCost baseCost)
        {
            var desc = Description(CostDescriptionFlags.None);

            var affordable = IsAffordable(empire);
            var tint = default(UnityEngine.Color?);
            var discountedTint = default(UnityEngine.Color?);
            if (CompareTo(baseCost) < 0)
            {
                tint = UIColors.DiscountedCost;
                discountedTint = UIColors.DiscountedTint;
            }

            if (tint != null)
                desc = desc.WithColor(tint.Value);
            if (discountedTint != null)
                desc = desc.TintSprites(discountedTint.Value);

            return desc;
        }


        /// <summary>
        /// Clamps at minimum: 10 reduced by 15 gives 0, or 2 with a minimum of 2.
        /// </summary>
        public ResourceCost ReducedBy(int reduction, int minimum = 0)
        {
            return new ResourceCost(Resource, Math.Max(Amount - reduction, minimum));
        }

        public int CompareTo(ResourceCost other)
        {
            // Identity is checked first, then a null other sorts below this cost; different
            // resources throw rather than compare amounts.
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;

            if (other.Resource != Resource)
            {
                throw new InvalidOperationException(
                    "These costs use different resources, they are not comparable.");
            }

            return Amount.CompareTo(other.Amount);
        }

        public int CompareTo(object obj)
        {
            // Here the null check runs before the identity check, unlike the typed overload;
            // arguments that are not ResourceCost throw ArgumentException.
            if (ReferenceEquals(null, obj)) return 1;
            if (ReferenceEquals(this, obj)) return 0;

            var rc = obj as ResourceCost;
            if (rc == null)
            {
                throw new ArgumentException($"Object must be of type ResourceCost");
            }
            return CompareTo(rc);
        }

        public override string ToString()
        {
            return $"{Amount}{Resource.ID}";
        }
    }
}
