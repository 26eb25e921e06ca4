/*
 * Bundles proposed route changes as either routes to establish or routes only to offer. Each
 * factory fills one list and leaves the other null, which the Has properties treat as empty. Every
 * method returns a new instance rather than altering this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Routes
{
    public class RouteChanges
    {
        public List<PossibleRoute> Established { get; private set; }

        public List<PossibleRoute> Offered { get; private set; }

        public bool HasEstablished => Established != null && Established.Count > 0;

        public bool HasOffered => Offered != null && Offered.Count > 0;

        public static RouteChanges EstablishOne(PossibleRoute route)
        {
            return new RouteChanges { Established = new List<PossibleRoute> { route } };
        }

        public static RouteChanges EstablishAll(IEnumerable<PossibleRoute> routes)
        {
            return new RouteChanges { Established = routes.ToList() };
        }

        public static RouteChanges OfferAll(IEnumerable<PossibleRoute> routes)
        {
            var offered = routes.ToList();
            return new RouteChanges { Offered = offered };
        }

        public static RouteChanges EmptyOffer()
        {
            return new RouteChanges { Offered = new List<PossibleRoute>() };
        }

        /// <summary>
        /// Needs Offered to be non-null; on an instance made by EstablishOne or EstablishAll,
        /// Offered is null.
        /// </summary>
        public RouteChanges WithMoreOffers(IEnumerable<PossibleRoute> routes)
        {
            return new RouteChanges { Offered = Offered.Concat(routes).ToList() };
        }

        public RouteChanges WithMoreOffers(PossibleRoute route)
        {
            return new RouteChanges { Offered = Offered.Append(route).ToList() };
        }

        /// <summary>
        /// Turns an establish change into an offer-only change by copying its established routes
        /// into Offered.
        /// </summary>
        public RouteChanges DowngradeToOffer()
        {
            if (!HasEstablished)
                throw new InvalidOperationException("Only 'establish' changes can be downgraded.");
            
            return new RouteChanges { Offered = Established.ToList() };
        }

        /// <summary>
        /// Two changes conflict when one of this change's established routes serves a need that a
        /// route in the other change, established or offered, serves with a different resource.
        /// Routes without a need never conflict. Example: this change establishes Food for need N
        /// and the other offers Ore for N, so the result is true; if the other offered Food for N,
        /// it would be false.
        /// </summary>
        public bool ConflictsWith(RouteChanges other)
        {
            if (!HasEstablished)
                return false;

            foreach (var route in Established)
            {
                var resource = route.product.Resource;
                if (other.HasEstablished && other.Established.Any(r => route.need == r.need && resource != r.product.Resource && route.need != null))
                    return true;
                if (other.HasOffered && other.Offered.Any(r => route.need == r.need && resource != r.product.Resource && route.need != null))
                    return true;
            }

            return false;
        }
    }
}
