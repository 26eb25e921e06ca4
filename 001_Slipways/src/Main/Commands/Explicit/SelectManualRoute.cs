/*
 * Accepts a route offer by issuing a separate EstablishRoute command for its route, then plays the
 * RouteConnected animation on the consumer. Apply records the producer and consumer so that Revert
 * can report them as the affected nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Routes;
using UnityEngine;

namespace Slipways.Main.Commands.Explicit
{
    public class SelectManualRoute : Command
    {
        public RouteOffer Offer { get; }

        /// <summary>
        /// Set in Apply and returned by Revert; null until Apply has run.
        /// </summary>
        public INode[] _endNodes;
        
        public SelectManualRoute(World world, RouteOffer offer) : base(world)
        {
            Offer = offer;
        }

        public override bool IsReversible => true;
        public override bool IsImplicit => false;

        public override IEnumerable<INode> Apply()
        {
            RelevantLocation = Offer.Route.Producer.Position;
            _endNodes = new [] { Offer.Route.Producer, Offer.Route.consumer };
            // The route itself is established by a separate command issued through CommandIssuer,
            // not by this one.
            World.Only<CommandIssuer>().Issue(new EstablishRoute(World, Offer.Route));
            General.Animations.AnimationEvents.TriggerAnimation(Offer.Route.consumer, 
                "RouteConnected");
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            return _endNodes;
        }

        /// <summary>
        /// Produces strings of the form select_route/&lt;producer id&gt;/&lt;resource
        /// id&gt;/&lt;consumer id&gt;.
        /// </summary>
        public override string CommandString 
            => "select_route/" + Offer.Route.Producer.NodeIdentifier + "/" 
               + Offer.Product.Resource.ID + "/" + Offer.Route.consumer.NodeIdentifier;

        public override General.Localizations.LocalizedString UndoDescription => 
            Localization.LS("ui.command.select_manual_route", null, 
                Offer.Product.Resource.SpriteText);
    }
}
