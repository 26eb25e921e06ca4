/*
 * An offer attached as an element of a product, wrapping one candidate route for that product; the
 * saved Route can later be swapped through ReplaceRoute.
 */
using System;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Routes
{
    public class RouteOffer : Element<Product>
    {
        [Saved] public PossibleRoute Route { get; private set; }

        // ReSharper disable once UnusedMember.Local // needed for deserialization
        private RouteOffer() { }

        public Product Product => ParentModel;

        public RouteOffer(PossibleRoute route)
        {
            // An offer can only be created while the product has no export route yet.
            if (route.product.ExportRoute != null)
                throw new InvalidOperationException($"Cannot create new trade offer for '{route.product}', it already has an export route.");
            Route = route;
        }

        public void ReplaceRoute(PossibleRoute route)
        {
            Route = route;
        }
    }
}
