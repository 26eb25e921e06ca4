/*
 * A slipway kind whose cash cost is the normal slipway cost multiplied by a constant, which
 * defaults to 2.0 when the registry lacks "everted.cost_increase". Slipways it builds are tagged
 * "everted" in custom data, and that tag is what makes Slipway.Kind report the everted kind. They
 * also get material_offset 2.
 */
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Costs;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using UnityEngine;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     A variant of the slipway connection with an increased cost.
    /// </summary>
    public class EvertedConnection : SlipwayConnection
    {
        public override string TypedID => "connection.everted";
        /// <summary>
        /// Shows the increase as a percentage: a multiplier of 2.0 gives 200 - 100 = 100.
        /// </summary>
        public override string LDescription => L("connection.everted.desc", null, Mathf.RoundToInt(GetCostIncrease() * 100 - 100));

        public float GetCostIncrease()
        {
            // The registry is looked up on first use and then cached in _constants.
            _constants = _constants ?? World.Only<ConstantRegistry>();
            if (!_constants.IsPresent("everted.cost_increase"))
                return 2.0f;
            return _constants.Float("everted.cost_increase");
        }

        public override (CompoundCost? cost, bool discount) PotentialCost(PlannedConnection plan)
        {
            // Same cost rule as the normal slipway, only with the cost increased
            var start = plan.AdjustedStart;
            var end = plan.AdjustedEnd;
            var length = plan.AdjustedLength;
            // Floors after multiplying: a rule result of 37.5 times 2 gives 75.
            int amt = Mathf.FloorToInt(_slipwayCostRule(start, end, length) * GetCostIncrease());
            // Unlike the base kind, this cost has no time part and skips IncludingModifiers.
            var baseCost = new CompoundCost(
                ResourceCost.Cash(amt)
            );

            var cost = Connection.AdjustCostBasedOnNodes(plan, baseCost);
            // The discount flag is true whenever node adjustments changed the cost at all.
            return (cost, cost != baseCost);
        }

        public override IConnection Build(INode from, INode to)
        {
            // The base Build plays the slipway sound and creates the Slipway; the tags are added
            // afterwards.
            IConnection conn = base.Build(from, to);
            conn.CustomData.Set("everted", true);
            conn.CustomData.Set("material_offset", 2);
            return conn;
        }

        ConstantRegistry _constants;
    }
}
