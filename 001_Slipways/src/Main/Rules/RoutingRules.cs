using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Scripts.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Rules
{
	/// <summary>
	/// Each method here decides which possible routes are set up automatically and which are only
	/// offered to the player.
	/// </summary>
	public static class RoutingRules
	{
		[Expose]
		public static RouteChanges RoutingDefault(INode node, IList<PossibleRoute> routes)
		{
			// Returning null, unlike an offer, means no route changes at all.
			if (routes.Count == 0)
			{
				// Don't know how we got here, but just don't do anything.
				return null;
			}
			else if (routes.Count == 1)
			{
				// There's only one possibile route. No harm in automatically establishing
				// this route as there are no multiple routes to confuse the player about.
				return !routes[0].product.Resource.IsManuallyRouted && !routes[0].offerOnly ?
					RouteChanges.EstablishAll(routes) :
					RouteChanges.OfferAll(routes);
			}
			
			// There is more than one potential route for the product
			// -- we only need to look at one product's routes at the time.
			foreach (var group in routes.GroupBy(r => r.product))
			{
				// All routes in a group share the same product, so the first route's resource
				// stands for the whole group.
				var groupRoutes = group.ToArray();
				
				var resource = groupRoutes[0].product.Resource;
				
				// Any routes that are manual or are set to offer only, the whole set will be offer-only.
				if (resource.IsManuallyRouted || groupRoutes.Any(r => r.offerOnly))
				{
					// This offers every route, across all groups, and not just this group's
					// routes.
					return RouteChanges.OfferAll(routes);
				}

				// Check if there are multiple products of the same kind.
				foreach (var route in groupRoutes)
				{
					// For each need, we check if we have enough spare products to satisfy any
					// other need as well, which is of the same kind.
					var hasEnough = node.Products.Count(p => p.Resource == resource && p.IsAvailable)
					                >= groupRoutes.Length
					                || routes.Any(r => r.need == route.need && r.product.Resource != resource);
					// A need can be served from spare units of the same resource, or another
					// resource could satisfy it. Either way the choice is ambiguous, so it is left
					// to the player.
					if (hasEnough)
					{
						// We might have enough, but we don't know how the player wants to preserve this product
						// for the needs of other producers. So we must leave the choice entirely up to them.
						return RouteChanges.OfferAll(routes);
					}
				}
			}

			// If every group is still unambiguous, just go ahead & connect them all.
			return RouteChanges.EstablishAll(routes);
		}
		/// <summary>
		/// Never sets up routes itself and always hands the choice to the player.
		/// </summary>
		[Expose]
		public static RouteChanges RoutingManualOnly(INode node, IList<PossibleRoute> routes)
		{
			if (routes.Count == 0)
			{
				// Don't know how we got here, but just don't do anything.
				return null;
			}

			return RouteChanges.OfferAll(routes);
		}
	}
}
