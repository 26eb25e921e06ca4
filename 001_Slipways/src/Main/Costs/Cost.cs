/*
 * Turns cost text into ISingleCost objects: ParseMultiple splits a comma list, and Parse reads
 * each item as a signed integer followed by a unit, choosing a time, upkeep or resource cost by
 * that unit.
 */
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dorsadex.Exceptions;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Costs
{
    public static class Cost
    {
        /// <summary>
        /// Group 1 takes digits and minus signs, group 2 the rest after optional whitespace; a unit
        /// may contain no digits.
        /// </summary>
        private static readonly Regex RCostParts = new Regex("^([-0-9]+)\\s*(\\D+)$");
        private static readonly Regex RUpkeepUnit = new Regex("^([^/]+)/t$");
        private static readonly Regex RBracketedUnit = new Regex(@"^\[([^]]+)\]$");

        public static LocalizedString LSCantAfford => Localization.LS("problem.cant_afford", "can't afford");

        public static ISingleCost Parse(string costString)
        {
            var match = RCostParts.Match(costString);
            if (!match.Success)
            {
                throw new ParseException($"'{costString}' is not a valid cost definition.");
            }

            var amount = int.Parse(match.Groups[1].Value);
            var unit = match.Groups[2].Value;

            switch (unit)
            {
                case "mo":
                    return new TimeCost(amount);
                // Years convert to months: "3y" gives a TimeCost of 36.
                case "y":
                    return new TimeCost(amount * 12);
            }

            // A unit ending in "/t" marks upkeep; the part before it is the resource ID.
            var match2 = RUpkeepUnit.Match(unit);
            if (match2 != null && match2.Success)
            {
                unit = match2.Groups[1].Value;
                return new UpkeepCost(General.GameData.StackedDataDriven<Resource>.All[unit], amount);
            }

            if (General.GameData.StackedDataDriven<Resource>.All.ContainsKey(unit))
            {
                return new ResourceCost(General.GameData.StackedDataDriven<Resource>.All[unit], amount);
            }

            throw new ParseException($"'{costString}' is not a valid cost - don't know what '{unit}' is.");
        }

        public static IEnumerable<ISingleCost> ParseMultiple(string costsString)
        {
            // Null, empty or whitespace input yields no costs; the method is lazy, so items parse
            // only as the sequence is enumerated.
            if (string.IsNullOrWhiteSpace(costsString)) yield break;
            foreach (var c in costsString.Split(','))
            {
                yield return Parse(c.Trim());
            }
        }
    }
}
