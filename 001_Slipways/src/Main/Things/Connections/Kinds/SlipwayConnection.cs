/*
 * The standard slipway kind. Cash cost comes from the scripted rule "slipway_cost_between_points",
 * which is loaded in OnInitialize, so PotentialCost needs initialization first. A time cost from
 * constants is added, then IncludingModifiers keyed by TypedID and the node-based adjustments.
 * Range is a constant scaled by the larger range bonus of the two ends. The obstruction filter
 * uses the channel a built slipway would receive.
 */
using System;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.General.Audio;
using Slipways.General.Permissions;
using Slipways.Main.Costs;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Constants;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Scripts;
using UnityEngine;
using Slipways.Main.Things.Obstructions;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     The connection kind that builds slipways
    /// </summary>
    [Transient]
    public class SlipwayConnection : Model, IConnectionKind
    {
        /// <summary>
        /// Maps start, end and length to a cash amount; EvertedConnection reuses it with its
        /// multiplier.
        /// </summary>
        protected Func<Vector2, Vector2, float, float> _slipwayCostRule;

        protected override void OnInitialize()
        {
            var scripting = Services.Get<ScriptingService>();
            _slipwayCostRule = scripting.GetDefinedRule<Func<Vector2, Vector2, float, float>>("slipway_cost_between_points");
        }

        public virtual string TypedID => "connection.slipway";

        public virtual string LDescription => L(TypedID + ".desc");

        public virtual IConnection Build(INode from, INode to)
        {
            SoundCue.SlipwayBuilt.Play();
            return new Slipway(from, to);
        }

        public virtual Type PlannedViewClass => typeof(VPlannedSlipway);

        public Permission ValidBetween(INode startNode, INode endNode) => Permission.Yes();

        public virtual (CompoundCost? cost, bool discount) PotentialCost(PlannedConnection plan)
        {
            var start = plan.AdjustedStart;
            var end = plan.AdjustedEnd;
            var length = plan.AdjustedLength;
            // The scripted result is floored to whole cash.
            int amt = Mathf.FloorToInt(_slipwayCostRule(start, end, length));
            var time = World.Only<ConstantRegistry>().Time("slipway.cost.time");
            var baseCost = new CompoundCost(
                ResourceCost.Cash(amt),
                time
            );

            var modified = baseCost.IncludingModifiers(TypedID);
            var cost = Connection.AdjustCostBasedOnNodes(plan, modified);
            // Flags a discount only when node adjustments lowered cash below the modified cost;
            // increases do not count.
            return (cost, cost.Extract<ResourceCost>().Amount > modified.Extract<ResourceCost>().Amount);
        }

        public Func<IObstruction, bool> ObstructionFilter(PlannedConnection plan)
        {
            // Uses the same channel rule as the Slipway constructor, so a plan is blocked by
            // exactly what would block the built slipway.
            var channel = Slipway.ImpliedChannel(plan.StartNode, plan.EndNode);
            return o => o.ObstructsConnections(channel);
        }

        public float MaximumRange(INode start, INode end)
        {
            var staticRange = World.Only<ConstantRegistry>().Distance("slipway.range");
            // Takes the larger bonus rather than the sum, so the two ends' bonuses do not stack.
            // Example: range 10 with bonuses 0.5 and 0.2 gives 10 × 1.5 = 15.
            var additional = Mathf.Max(
                start != null ? PercentageBonus.GetBonus(start, "slipway.range") : 0,
                end != null ? PercentageBonus.GetBonus(end, "slipway.range") : 0
            );
            return staticRange * (1 + additional);
        }
    }
}
