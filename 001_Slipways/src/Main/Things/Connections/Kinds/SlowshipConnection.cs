/*
 * A connection kind that builds shiplanes. Its range and cost are fixed constants, independent of
 * length. Once the end is known, at least one of the two nodes must be a planet. It ignores
 * channels and is obstructed only by rip segments and by nodes carrying the "obstructs_hyperlanes"
 * custom data.
 */
using System;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Constants;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using Slipways.General.Permissions;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Costs;

using static Slipways.General.Localizations.Localization;
using Slipways.Main.Things.Rips;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     A slowship connection that has to start or end at a planet.
    /// </summary>
    [Transient]
    public class SlowshipConnection : Meve.Worlds.Models.Model, IConnectionKind
    {
        public string TypedID => "connection.slowship";
        public string LDescription => L(TypedID + ".desc");
        public Type PlannedViewClass => typeof(VPlannedShiplane);

        public float MaximumRange(INode a, INode _)
        {
            return World.Only<ConstantRegistry>().Distance("slowship.range");
        }

        public IConnection Build(INode from, INode to) => new Shiplane(from, to);

        public Permission ValidBetween(INode startNode, INode endNode)
        {
            // A plan without an end yet is allowed from any node; the planet rule applies only
            // once both ends exist.
            if (endNode == null)
                return Permission.Yes();

            // Refuses only when neither end is a planet.
            if (startNode is not Planet && endNode is not Planet)
                return Permission.No(LS("problem.only_from_planets"));

            return Permission.Yes();
        }

        public (CompoundCost? cost, bool discount) PotentialCost(PlannedConnection plan)
        {
            var registry = World.Only<ConstantRegistry>();
            // A flat cash amount, with no dependence on distance.
            int amt = registry.Int("slowship.cost.$");
            var time = registry.Time("slowship.cost.time");
            var baseCost = new CompoundCost(
                ResourceCost.Cash(amt),
                time
            );

            var cost = Connection.AdjustCostBasedOnNodes(plan, baseCost);
            // The discount flag is true whenever node adjustments changed the cost in either
            // direction.
            return (cost, cost != baseCost);
        }

        public Func<IObstruction, bool> ObstructionFilter(PlannedConnection plan)
        {
            // Blocks only on rip segments or on nodes marked "obstructs_hyperlanes".
            return obstruction => obstruction.Owner is RipSegment || obstruction.Owner is INode n && n.CustomData.Has("obstructs_hyperlanes");
        }
    }
}
