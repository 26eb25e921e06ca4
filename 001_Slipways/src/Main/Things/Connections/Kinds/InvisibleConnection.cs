/*
 * A connection kind with no planned view, unlimited range, zero cost and no validity restrictions
 * that builds InvisibleLink connections. Its obstruction filter accepts nothing, so no obstruction
 * ever blocks it.
 */
using System;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Costs;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Constants;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using Slipways.General.Permissions;
using Slipways.Main.Things.Obstructions;

using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     A connection kind that is invisible.
    /// </summary>
    [Transient]
    public class InvisibleConnection : Meve.Worlds.Models.Model, IConnectionKind
    {
        public string TypedID => "connection.invisible";
        public Type PlannedViewClass => null;

        // can have infinite range
        public float MaximumRange(INode a, INode _) => float.PositiveInfinity;
        public IConnection Build(INode from, INode to) => new InvisibleLink(from, to);

        /// <summary>
        /// An empty compound cost with no discount.
        /// </summary>
        public (CompoundCost? cost, bool discount) PotentialCost(PlannedConnection planned) =>
            (new(), false);
        /// <summary>
        /// Returns false for every obstruction, so nothing counts as blocking.
        /// </summary>
        public Func<IObstruction, bool> ObstructionFilter(PlannedConnection plan) => obstruction => false;
        public Permission ValidBetween(INode startNode, INode endNode) => Permission.Yes();

        public string LDescription => "";
    }
}
