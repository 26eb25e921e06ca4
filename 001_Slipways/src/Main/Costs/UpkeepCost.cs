/*
 * A recurring per-turn cost that is always affordable and whose Pay and Return do nothing, so
 * paying a CompoundCost leaves its upkeep entries untouched.
 */
using Slipways.General;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Costs
{
    public class UpkeepCost : ISingleCost
    {
        public Resource Resource { get; }

        public int BaseAmount { get; }

        /// <summary>
        /// Recomputed on every read from the "upkeep.scaling" constant: with scaling 0.8, a
        /// BaseAmount of 5 gives 4.
        /// </summary>
        public int AmountPerTurn => Mathf.RoundToInt(G.Constants.Float("upkeep.scaling") * BaseAmount);

        /// <summary>
        /// The argument becomes BaseAmount; AmountPerTurn applies the scaling on top.
        /// </summary>
        public UpkeepCost(Resource resource, int amountPerTurn)
        {
            Resource = resource;
            BaseAmount = amountPerTurn;
        }

        public static UpkeepCost Cash(int amount) => new UpkeepCost(Resource.Cash, amount);

        public bool IsAffordable(Empire empire)
        {
            return true;
        }

        public void Pay(Empire empire)
        {
        }

        public void Return(Empire empire)
        {
        }

        public string Description(CostDescriptionFlags flags = CostDescriptionFlags.None)
        {
            // Zero is judged after scaling, so a small BaseAmount that rounds to 0 is also skipped
            // under SkipZero.
            if (AmountPerTurn == 0 && flags.HasFlag(CostDescriptionFlags.SkipZero)) return "";
            var suf = "cost.suffix.per_year".L();
            return $"-{AmountPerTurn}<sprite name=\"{Resource.Icon}\">{suf}";
        }

        public override string ToString()
        {
            return $"({AmountPerTurn}{Resource.ID}/turn)";
        }
    }
}
