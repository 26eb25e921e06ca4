/*
 * Persistent model of an established trade route: one product is exported from its producer along
 * a list of connections to a consumer, fulfilling one need there. Its links to the product, the
 * need and each connection are held as relations, so each side can look up the other. On creation
 * it records which connections it uses in which direction, induces a need if none was given, and
 * notifies both ends. Once initialized, it discards itself when its product or need relation is
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Routes
{
    public class TradeRoute : Model
    {
        /// <summary>
        /// Each RelationPair defines one link between two types and is exposed as two directed
        /// relations, left to right and right to left, so either end can query the other.
        /// </summary>
        public static class Relations
        {
            private static readonly
                RelationPair<TradeRoute, Need>
                Fulfilling = new RelationPair<TradeRoute, Need>(typeof(Relations), Arity.Many, "Fulfills", Arity.One, "FulfilledVia");

            private static readonly
                RelationPair<TradeRoute, Product>
                Exporting = new RelationPair<TradeRoute, Product>(typeof(Relations), Arity.One, "Exports", Arity.One, "ExportedVia");

            /// <summary>
            /// Separate pairs for forward and backward use let a connection tell which routes
            /// travel it from From to To and which travel it from To to From.
            /// </summary>
            private static readonly
                RelationPair<TradeRoute, IConnection>
                ForwardUse = new RelationPair<TradeRoute, IConnection>(typeof(Relations), Arity.Many, "UsesForwards", Arity.Many, "ForwardUsedBy"),
                BackwardUse = new RelationPair<TradeRoute, IConnection>(typeof(Relations), Arity.Many, "UsesBackwards", Arity.Many, "BackwardUsedBy");
            
            public static readonly
                Relation<TradeRoute, Need>
                Fulfills = Fulfilling.LeftToRight;

            public static readonly
                Relation<Need, TradeRoute>
                FulfilledVia = Fulfilling.RightToLeft;

            public static readonly
                Relation<TradeRoute, Product>
                Exports = Exporting.LeftToRight;

            public static readonly
                Relation<Product, TradeRoute>
                ExportedVia = Exporting.RightToLeft;
            
            public static readonly
                Relation<TradeRoute, IConnection>
                UsesForwards = ForwardUse.LeftToRight,
                UsesBackwards = BackwardUse.LeftToRight;

            public static readonly
                Relation<IConnection, TradeRoute>
                ForwardUsedBy = ForwardUse.RightToLeft,
                BackwardUsedBy = BackwardUse.RightToLeft;
        }


        #region Accessors

        [Saved] public INode Consumer { get; private set; }

        public Product ExportedProduct
        {
            get => RelatedValue(Relations.Exports).Get();
            set => RelatedValue(Relations.Exports).ChangeTo(value);
        }

        public Need FulfilledNeed
        {
            get => RelatedValue(Relations.Fulfills).Get();
            set => RelatedValue(Relations.Fulfills).ChangeTo(value);
        }
        
        /// <summary>
        /// Producer and Resource are read through the export relation and become null once that
        /// relation is cleared.
        /// </summary>
        public INode Producer => ExportedProduct?.Producer;

        public Resource Resource => ExportedProduct?.Resource;

        [Saved] public List<IConnection> Steps { get; private set; } = new List<IConnection>();

        #endregion

        #region Construction

        // ReSharper disable once UnusedMember.Local // needed for deserialization
        private TradeRoute() { }

        /// <summary>
        /// Throws if the product already has an export route, so a product can back only one trade
        /// route built here.
        /// </summary>
        private TradeRoute(Product exportedProduct, INode consumer, Need fulfilledNeed, IEnumerable<IConnection> steps)
        {
            if (exportedProduct.ExportRoute != null)
                throw new InvalidOperationException($"Cannot re-export '{exportedProduct}', it already has a trade route attached.");
            ExportedProduct = exportedProduct;
            Consumer = consumer;
            FulfilledNeed = fulfilledNeed;
            Steps.AddRange(steps);
        }

        public static TradeRoute ForExistingNeed(Product exported, Need fulfilled, IEnumerable<IConnection> steps)
        {
            return new TradeRoute(exported, fulfilled.Consumer, fulfilled, steps);
        }

        public static TradeRoute InducingNeed(Product exported, INode consumer, IEnumerable<IConnection> steps)
        {
            return new TradeRoute(exported, consumer, null, steps);
        }

        /// <summary>
        /// Both ends are notified only after connection usage is registered and the need is in
        /// place, so listeners see the finished route.
        /// </summary>
        protected override void OnCreate()
        {
            RegisterConnectionUsage();

            InduceNeedIfNecessary();

            // Notify all parties that something changed
            Producer.TriggerChange();
            Consumer.TriggerChange();
        }

        protected override void OnInitialize()
        {
            // Either relation changing leads to an obsolescence check; the check itself ignores
            // changes while the model is still being set up.
            ListenTo(Relations.Exports.Events.Changed, CheckForObsolescence);
            ListenTo(Relations.Fulfills.Events.Changed, CheckForObsolescence);
        }

        private void RegisterConnectionUsage()
        {
            // Walks the path from the producer. A connection whose From is the current node is
            // used forwards, and one whose To is the current node is used backwards. Any other
            // connection means the steps do not form a contiguous path from the producer, and an
            // exception is thrown.
            var current = ExportedProduct.Producer;
            foreach (var connection in Steps)
            {
                if (connection.From == current)
                    connection.RelatedList(Relations.ForwardUsedBy).Add(this);
                else if (connection.To == current)
                    connection.RelatedList(Relations.BackwardUsedBy).Add(this);
                else 
                    throw new InvalidOperationException("Something went wrong - a connection is listed that doesn't match a node.");
                current = connection.OtherEnd(current);
            }
        }

        /// <summary>
        /// With no need given, attaches a quality named after the resource to the consumer for as
        /// long as this route lives. It then takes the last need on the consumer that asks for that
        /// resource as the fulfilled need. If no such need appears, construction fails with an
        /// exception.
        /// </summary>
        private void InduceNeedIfNecessary()
        {
            if (FulfilledNeed == null)
            {
                var suffix = $"InduceNeed('{Resource.ID}')";
                World.Only<QualityRegistry>().AttachForTheLifetimeOf(suffix, Consumer, this);

                FulfilledNeed = Consumer.Needs.LastOrDefault(n => n.AskingFor == Resource);
                
                if (FulfilledNeed == null)
                    throw new Exception($"Induced need ('{Resource.ID}') did not appear on the needs list.");
            }
        }

        private void CheckForObsolescence()
        {
            if (ExportedProduct == null || FulfilledNeed == null)
            {
                // Skips discarding while the model is about to exist or is initializing, when the
                // relations may still be unset.
                if (ModelState != ModelState.AboutToExist && ModelState != ModelState.Initializing)
                {
                    Debug.Log(ID + " obsoleted.");
                    Discard();
                }
            }
        }

        /// <summary>
        /// A route is not saved when its product, its need or any step is missing or discarded, so
        /// a save holds no route that points at removed objects.
        /// </summary>
        public override bool ShouldBePersisted()
        {
            if (ExportedProduct?.WasDiscarded ?? true)
                return false;
            if (FulfilledNeed?.WasDiscarded ?? true)
                return false;
            if (Steps.Any(s => s == null || s.WasDiscarded))
                return false;
            return base.ShouldBePersisted();
        }

        #endregion

        #region Functionality

        /// <summary>
        /// Maps one end of the route to the other and throws for any node that is neither the
        /// producer nor the consumer.
        /// </summary>
        public INode Other(INode oneEnd)
        {
            if (oneEnd == Consumer)
                return Producer;
            if (oneEnd == Producer)
                return Consumer;
            throw new InvalidOperationException($"{oneEnd} is not part of this trade route.");
        }

        #endregion

        public override string ToString()
        {
            return $"{Producer} -[{Resource}]-> {Consumer}";
        }
    }
}
