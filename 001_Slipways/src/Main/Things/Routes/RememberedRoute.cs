/*
 * Captures a trade route as the sequence of nodes it passes through, plus the resources of its
 * product and of the need it fulfilled. Later it can rebuild the route from whatever live objects
 * then sit at those places. RestoreIfPossible finds a matching available product, relinks each
 * pair of consecutive hops, and falls back to an induced need when the consumer has no matching
 * need. FixUpCommand lets an EstablishRoute command swap the old route instance for the restored
 * one.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Commands.Implicit;

namespace Slipways.Main.Things.Routes
{
    /// <summary>
    /// Storage for a TradeRoute that had to be deleted
    /// (e.g. due to a planet becoming obsolete). When the
    /// planet is later restored, this can be used to re-
    /// create the route.
    /// </summary>
    public class RememberedRoute
    {
        private TradeRoute _oldRoute;
        private Resource _productResource;
        private Resource _needAsking;
        private INode[] _hops;

        public static RememberedRoute Store(TradeRoute existing)
        {
            // Walks the steps from the producer, taking each connection's other end, so hops runs
            // from producer to consumer; a route with n steps yields n + 1 hops.
            var hops = new List<INode>();
            hops.Add(existing.Producer);
            var current = existing.Producer;
            foreach (var step in existing.Steps)
            {
                var next = step.OtherEnd(current);
                hops.Add(next);
                current = next;
            }

            return new RememberedRoute
                   {
                       _oldRoute = existing,
                       _hops = hops.ToArray(),
                       _needAsking = existing.FulfilledNeed.AskingFor,
                       _productResource = existing.ExportedProduct.Resource
                   };
        }

        public PossibleRoute? RestoreIfPossible()
        {
            // A single discarded node anywhere along the way makes the route unrestorable.
            if (_hops.Any(n => n.WasDiscarded)) return null;

            var producer = _hops.First();
            var consumer = _hops.Last();
            var product = producer.Products
                                  .FirstOrDefault(p => p.IsAvailable && p.Resource == _productResource);
            var need = consumer.Needs
                               .FirstOrDefault(n => n.AskingFor == _needAsking);

            // A missing product ends restoration, while a missing need does not; the route then
            // induces the need instead.
            if (product == null) return null;

            var steps = new List<IConnection>();
            var current = producer;
            foreach (var target in _hops.Skip(1))
            {
                // Takes the first connection from the current hop that reaches the next hop; if
                // that link no longer exists, restoration fails.
                var match = current.Connections.FirstOrDefault(c => c.OtherEnd(current) == target);
                if (match == null)
                    return null;
                steps.Add(match);
                current = target;
            }
            
            if (need != null)
                return PossibleRoute.ForNeed(product, need, steps.ToArray());
            else
                return PossibleRoute.InducingNeed(product, consumer, steps.ToArray());
        }

        public void FixUpCommand(EstablishRoute cmd, TradeRoute restoredRoute)
        {
            cmd.FixUpRouteInstance(_oldRoute, restoredRoute);
        }
    }
}
