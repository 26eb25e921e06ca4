/*
 * A drop target for one route offer, attached as an element of a GrabbedProduct. It stores the
 * offer's consumer node and defines the Highlighted event, which the grabbed product raises with
 * true or false as the cursor's target changes.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Routes.Views;

namespace Slipways.Main.Things.Routes
{
    [Transient, SpawnsView(typeof(VGrabbedProductTarget), selectable: true)]
    public class GrabbedProductTarget : Element<GrabbedProduct>
    {
        public RouteOffer Offer { get; }

        public INode Node { get; }

        public GrabbedProductTarget(RouteOffer offer)
        {
            Offer = offer;
            Node = offer.Route.consumer;
        }

        public static class Events
        {
            public static readonly Event<bool> Highlighted = new Event<bool>("Highlighted");
        }
    }
}
