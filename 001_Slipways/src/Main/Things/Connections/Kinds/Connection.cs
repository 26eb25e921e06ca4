/*
 * Defines the shared base for built links between two nodes. On creation a connection adds both
 * ends to its Connects relation and tells each end's industry about the node at the far end. When
 * it is discarded, it discards every trade route that uses it. Traffic direction comes from the
 * forward and backward trade-route relations, where forward means From to To. Connection kinds
 * call the static cost helper to apply both end nodes' industry cost rules and cash percentage
 * bonuses to a base cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Costs;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Nodes.Effects;
using UnityEngine;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Connections.Kinds
{
    /// <summary>
    ///     A connection between two nodes
    /// </summary>
    public abstract class Connection : Model, IConnection, IMarkable
    {
        [Saved]
        public INode From { get; private set; }

        [Saved]
        public INode To { get; private set; }

        public abstract IConnectionKind Kind { get; }

        /// <summary>
        /// True when at least one trade route runs From to To; UsedBackward covers routes running
        /// To to From.
        /// </summary>
        public bool UsedForward => RelatedList(TradeRoute.Relations.ForwardUsedBy).Count > 0;

        public bool UsedBackward => RelatedList(TradeRoute.Relations.BackwardUsedBy).Count > 0;

        /// <summary>
        /// Lists forward routes first, then backward ones, read live from the relation lists.
        /// </summary>
        public IEnumerable<TradeRoute> Routes =>
            RelatedList(TradeRoute.Relations.ForwardUsedBy).Concat(RelatedList(TradeRoute.Relations.BackwardUsedBy));

        protected Connection()
        {
        }

        protected Connection(INode from, INode to)
        {
            From = from;
            To = to;
        }

        protected override void OnCreate()
        {
            // The relation is filled before the industries are notified, so it already holds both
            // ends when their callbacks run.
            RelatedList(Node.Relations.Connects).AddRange(new[] { From, To });
            From.Industry?.WhenConnected(To, this);
            To.Industry?.WhenConnected(From, this);
        }

        protected override void OnInitialize()
        {
            // Any change in the obstruction relation re-fires this model's own change event.
            ListenTo(Obstruction.Relations.Obstructs.Events.Changed, TriggerChange);
        }

        protected override void OnDiscard()
        {
            // Routes reads live relation lists, so it is copied before any route is discarded.
            foreach (var route in Routes.ToList())
                route.Discard();
        }

        /// <summary>
        ///     Given [an end of] this connection, returns the attached node going the other way
        /// </summary>
        public INode OtherEnd(INode oneEnd)
        {
            // Only the two exact ends are accepted; any other node throws instead of returning
            // null.
            if (oneEnd == From)
                return To;
            if (oneEnd == To)
                return From;
            throw new ArgumentException($"Provided node {oneEnd} is not one of the ends of this connection ({From} -> {To}).");
        }

        public void Mark(ConnectionMark mark) => Trigger(Events.MarkChanged, mark);

        public static class Events
        {
            public static readonly Event<ConnectionMark> MarkChanged = new("MarkChanged");
        }

        /// <summary>
        /// Example: with source == To, outbound traffic runs To to From, so only a backward route
        /// counts.
        /// </summary>
        public bool HasOutboundTraffic(INode source) =>
            source == From && UsedForward || source == To && UsedBackward;

        public bool HasInboundTraffic(INode destination) =>
            destination == From && UsedBackward || destination == To && UsedForward;

        public IConnection Recreate()
        {
            var conn = Kind.Build(From, To);
            // Only material_offset carries over to the rebuilt connection; other custom data is
            // not copied.
            if (CustomData.Has("material_offset"))
                conn.CustomData.Set("material_offset", CustomData.Get("material_offset"));
            return conn;
        }

        /// <summary>
        /// The midpoint of the two ends, so it follows whenever either node moves.
        /// </summary>
        public Vector2 Position => (From.Position + To.Position) * .5f;
        public void MoveTo(Vector2 newPosition)
        {
            throw new NotSupportedException("Connections cannot be moved directly.");
        }

        public virtual IModel MakeMarker(IDictionary<object, object> props) => AddElement(new ConnectionMarker());

        public static CompoundCost AdjustCostBasedOnNodes(PlannedConnection plan, CompoundCost baseCost)
        {
            var cost = baseCost;

            // The start industry's rule and the end industry's rule are read separately; EndNode
            // may be absent for an open plan.
            var func = plan.StartNode.Industry?.Kind.Rules.connectionCost;
            var func2 = plan.EndNode?.Industry?.Kind.Rules.connectionCost;
            // Adds up the Amount of every "slipway.cost" percentage bonus found on either end
            // node.
            var modifier = (plan.StartNode?.GetCachedEffects() ?? Enumerable.Empty<INodeEffect>())
                .Concat(plan.EndNode?.GetCachedEffects() ?? Enumerable.Empty<INodeEffect>())
                .Where(eff => eff is PercentageBonus pb && pb.Key == "slipway.cost")
                .Sum(eff => ((PercentageBonus)eff).Amount);

            // The start rule runs before the end rule, and each one receives the cost produced by
            // the step before it.
            if (func != null)
                cost = func(plan.StartNode, plan, cost);
            if (func2 != null)
                cost = func2(plan.EndNode, plan, cost);
            if (modifier != 0)
            {
                // Example: a summed modifier of -30 gives a multiplier of 0.7. A modifier of -150
                // is clamped to 0, so cash never goes negative. Only the cash part is scaled.
                float mult = Mathf.Max(0, 1 + (modifier * 0.01f));
                cost = cost.Multiply(Resource.Cash, mult);
            }

            return cost;
        }
    }
}
