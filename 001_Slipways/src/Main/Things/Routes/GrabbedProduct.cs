/*
 * Models a product the player is dragging from its producer toward one of its offered trade
 * routes. On creation it adds one target element for each distinct consumer among the product's
 * route offers. UpdateDropTarget moves the highlight from the previous target to the new one. Drop
 * issues a manual route selection for the highlighted offer, blinks that route's connections and
 * plays a sound, then discards the grabbed product; Cancel only discards it. While the grabbed
 * product exists, it asks the game state for a winch cursor and suppressed tooltips.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Slipways.General.Cursors;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Routes.Views;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.States;
using UnityEngine;

namespace Slipways.Main.Things.Routes
{
    [Transient, SpawnsView(typeof(VGrabbedProduct), selectable: true)]
    public class GrabbedProduct : Slipways.Main.Things.Nodes.Positioned, IStateSource
    {
        #region Accessors

        public Product Product { get; }

        public IEnumerable<RouteOffer> OfferedRoutes => Product.Elements<RouteOffer>();

        public GrabbedProductTarget CurrentDropTarget { get; private set; }

        #endregion

        #region Construction

        public GrabbedProduct(Product product)
            : base(product.Producer.NodeView.Center)
        {
            Product = product;
        }

        /// <summary>
        /// Offers count as duplicates when they lead to the same consumer, so several offers to one
        /// node produce a single target; Distinct keeps the first offer seen for each consumer.
        /// </summary>
        private static readonly DestinationComparer CompareDestinations = new DestinationComparer();

        protected override void OnCreate()
        {
            foreach (var offer in OfferedRoutes.Distinct(CompareDestinations))
                AddElement(new GrabbedProductTarget(offer));
        }

        private class DestinationComparer : IEqualityComparer<RouteOffer>
        {
            public bool Equals(RouteOffer x, RouteOffer y)
            {
                return x.Route.consumer == y.Route.consumer;
            }

            public int GetHashCode(RouteOffer obj)
            {
                return obj.Route.consumer.GetHashCode();
            }
        }

        #endregion

        public void UpdateDropTarget(GrabbedProductTarget target)
        {
            // Returning early for an unchanged target avoids switching its highlight off and then
            // on again.
            if (target == CurrentDropTarget)
                return;
            // The old target is unhighlighted before the field changes, and a null target leaves
            // nothing highlighted.
            CurrentDropTarget?.Trigger(GrabbedProductTarget.Events.Highlighted, false);
            CurrentDropTarget = target;
            CurrentDropTarget?.Trigger(GrabbedProductTarget.Events.Highlighted, true);
        }

        public void Drop()
        {
            if (CurrentDropTarget != null)
            {
                var route = CurrentDropTarget.Offer;

                World.Only<CommandIssuer>()
                     .Issue(new SelectManualRoute(World, route));
                
                foreach(var connection in route.Route.path)
                    connection.TriggerAnimation("Blink");

                SoundCue.ManualRouteSelected.Play();
            }

            // Discards whether or not a target was chosen, so dropping with no target behaves like
            // Cancel.
            Discard();
        }

        public void Cancel()
        {
            Discard();
        }
        
        public GameStateOverrides DesiredGameState()
        {
            return GameStateOverrides.Make(GameStatePriority.WinchingTradeRoute)
                                     .Cursor(new CursorState(MouseCursor.WinchHand))
                                     .SuppressTooltips();
        }
    }
}
