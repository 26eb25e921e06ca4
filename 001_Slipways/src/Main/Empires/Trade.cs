using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IronPython.Runtime;
using JetBrains.Annotations;
using Meve.Extensions;
using Meve.Worlds.Elements;
using Slipways.General;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Empires {
    /// <summary>
    /// Works out trade routes and offers for the empire, including extra routes from scripted
    /// global conditions.
    /// </summary>
    public class Trade : Element<Empire> {
        public Empire Empire => ParentModel;

        private List<AdditionalTradeRoutesGC> _tradeRouteAdders = new List<AdditionalTradeRoutesGC>();

        /// <summary>
        /// Each pass either establishes one route and returns at once, leaving offer cleanup and
        /// afterTradeResolution undone, or records the producer and resource pairs that received
        /// offers so the next pass skips them. The loop ends when a pass finds nothing to change.
        /// </summary>
        public void RefreshRoutes(HashSet<INode> changedNodes) {
            var locallyResolved = new HashSet<(INode producer, Resource resource)>() {};

            foreach (var node in changedNodes) {
                node.Industry?.Kind.Rules.beforeTradeResolution?.Invoke(node);
            }
            
            while (true) {
                RouteChanges changes = UpdateRoutesIfPossible(changedNodes, locallyResolved);
                
                if (changes != null && changes.HasEstablished) {// One Establishment was enough to advance the loop
                    return;
                }
                
                if (changes == null || !changes.HasOffered) {
                    break;
                }

                foreach (var product in changes.Offered.Select(offer => offer.product)) {
                    locallyResolved.Add((product.Producer, product.Resource));
                }
            }

            // Runs only when no route was established; pairs that got fresh offers this call keep
            // them, the rest are cleared.
            RemoveStaleOffers(changedNodes, locallyResolved);

            foreach (var node in changedNodes) {
                node.Industry?.Kind.Rules.afterTradeResolution?.Invoke(node);
            }
        }

        /// <summary>
        /// After a revert no routes are established; offers are only recalculated, and any offer
        /// not renewed is cleared.
        /// </summary>
        public void CleanAfterReversion(HashSet<INode> changedNodes) {
            var pairsWithOffers = new HashSet<(INode producer, Resource resource)>() {};

            UpdateOffersOnly(changedNodes, pairsWithOffers);
            RemoveStaleOffers(changedNodes, pairsWithOffers);
        }
        
        /// <returns>Establishment of that route was possible.</returns>
        [CanBeNull]
        private RouteChanges UpdateRoutesIfPossible(HashSet<INode> changedNodes, HashSet<(INode producer, Resource resource)> fullyHandled) {
            // Custom rules are applied once per product and append to the shared list, so routes
            // from script conditions can repeat across products.
            List<PossibleRoute> validRoutes = [];
            
            foreach (INode node in changedNodes) {
                var reachableWithPaths = Empire.Reachability.ReachableNodesWithPaths(node).ToArray();

                // One product per resource is considered per node; pairs already offered in an
                // earlier pass are skipped.
                foreach (var product in node.Products
                             .Where(p => p.IsAvailable)
                             .Distinct(Product.SameResource)
                             .Where(p => !fullyHandled.Contains((node, p.Resource)))
                         ) {
                    var resource = product.Resource;
                    IEnumerable<PossibleRoute> possibleRoutes = reachableWithPaths.SelectMany(consumerPath => resource.GenerateRoutes(product, consumerPath.Item1, consumerPath.Item2));
                    possibleRoutes = possibleRoutes.Where(IsNewRouteValid);
                    validRoutes.AddRange(possibleRoutes);
                    
                    ApplyCustomRouteRules(reachableWithPaths, validRoutes, product);
                }
            }

            if (validRoutes.Count > 0) {
                RouteChanges changes = ResolveChanges(validRoutes);
            
                if (changes != null) {
                    if (changes.HasEstablished) {
                        // Only the first established route is issued as a command; the caller then
                        // stops, and later establishments wait for another refresh.
                        World.Only<CommandIssuer>().Issue(new EstablishRoute(World, changes.Established.First(), changedNodes));
                        return RouteChanges.EstablishOne(changes.Established.First());
                    } 

                    if (changes.HasOffered) {
                        foreach (var offers in changes.Offered.GroupBy(o => o.product)) {
                            var producer = offers.Key.Producer;
                            // Offers are stored on the last available product of that resource on
                            // the producer, so one product holds them for all.
                            var offerProduct = OfferAnchorProduct(producer, offers.Key);
                            offerProduct.ChangeOffers(offers.ToArray());
                        }
                    }

                    return changes;
                }
            }
            return null;
        }

        private void UpdateOffersOnly(HashSet<INode> changedNodes, HashSet<(INode producer, Resource resource)> pairsWithOffers) {
            List<PossibleRoute> validRoutes = [];
            
            foreach (INode node in changedNodes) {
                var reachableWithPaths = Empire.Reachability.ReachableNodesWithPaths(node).ToArray();

                foreach (var product in node.Products
                             .Where(p => p.IsAvailable)
                             .Distinct(Product.SameResource)
                        ) {
                    var resource = product.Resource;
                    IEnumerable<PossibleRoute> possibleRoutes = reachableWithPaths.SelectMany(consumerPath => resource.GenerateRoutes(product, consumerPath.Item1, consumerPath.Item2));
                    possibleRoutes = possibleRoutes.Where(IsNewRouteValid);
                    validRoutes.AddRange(possibleRoutes);
                    
                    ApplyCustomRouteRules(reachableWithPaths, validRoutes, product);
                }
            }

            if (validRoutes.Count > 0) {
                RouteChanges changes = ResolveChanges(validRoutes, offersOnly: true);
            
                if (changes != null) {
                    // Assumption: Establishments will be handled normally, I think it's impossible otherwise
                    
                    if (changes.HasOffered) {
                        foreach (var offers in changes.Offered.GroupBy(o => o.product)) {
                            var producer = offers.Key.Producer;
                            Product offerProduct = OfferAnchorProduct(producer, offers.Key);
                            offerProduct.ChangeOffers(offers.ToArray());
                            // Records the pair so RemoveStaleOffers keeps these offers.
                            pairsWithOffers.Add((producer, offerProduct.Resource));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes all custom rules that are no longer true
        /// </summary>
        private void CleanCustomRules() {
            // Conditions that are no longer active are dropped for good; they are not re-added if
            // they activate again.
            _tradeRouteAdders.RemoveAll(tra => tra.condition.IsActive == false);
        }

        private void ApplyCustomRouteRules(
            (INode, IConnection[])[] reachableWithPaths, 
            List<PossibleRoute> validRoutes, 
            Product product) {
            
            CleanCustomRules();
            
            foreach (var tra in _tradeRouteAdders) {
                // A script may return null, which counts as no extra routes.
                IEnumerable<PossibleRoute> validRoutes2 = reachableWithPaths.SelectMany(cp => 
                    tra.additionalTradeRoutes(product, cp.Item1, cp.Item2)?.Cast<PossibleRoute>() ?? Enumerable.Empty<PossibleRoute>()
                );
                validRoutes.AddRange(validRoutes2);
            }
        }

        /// <summary>
        /// Now, we need to check for cyclic dependencies.
        /// What used to be offers that caused establishment will only have older offers for them now.
        /// Such offered can't be fulfilled though and will be ignored by the node producers.
        /// So any two routes that offer the same route but with different consumers and the same
        /// conqueror are conflicting and can't be all fulfilled.
        /// With that in mind, the check is then just if any of the establishments causes
        /// the other to no longer be establishes, or there are no non-excluded offers.
        /// Any of them is ok and has priority.
        /// This means that you can have an establishment and an offer if the offer exists to the node
        /// that would not be fulfilled but could be in an alternative reality. 
        /// </summary>
        /// <param name="routes"></param>
        /// <returns></returns>
        [CanBeNull]
        private RouteChanges ResolveChanges(IList<PossibleRoute> routes, bool offersOnly = false) {
            // Each producer decides its own changes; producers returning null propose nothing.
            var nodeChanges = new List<RouteChanges>();

            foreach (var routesOfOneProducer in routes.GroupBy(r => r.Producer)) {
                var nodeChange = routesOfOneProducer.Key.GetRouteChanges(routesOfOneProducer.ToArray());
                if (nodeChange != null) {
                    nodeChanges.Add(nodeChange);
                }
            }
            
            // An establishment that conflicts with another producer's change is turned into an
            // offer instead, so two producers never both establish from conflicting routes.
            var conflicting = nodeChanges
                .Where(c => 
                    c.HasEstablished && 
                    nodeChanges.Any(c2 => c2 != c && c.ConflictsWith(c2)))
                .ToSet();
            
            var solutions = nodeChanges.Select(c => conflicting.Contains(c) ? c.DowngradeToOffer() : c).ToArray();
            
            // Only the first establishment is returned; in offers-only mode establishments are
            // ignored and all offers are merged.
            var established = solutions.FirstOrDefault(c => c.HasEstablished);
            
            if (established != null && !offersOnly) {
                return established;
            }
            
            // With no offers at all this still returns an empty, non-null RouteChanges.
            return solutions.Where(rc => rc.HasOffered).Aggregate(
                RouteChanges.EmptyOffer(),
                (left, right) => left.WithMoreOffers(right.Offered)
            );
        }

        /// <summary>
        /// Changed nodes can change the offers they send.
        /// So any old offers that are not offered on the Product cause an offer reset.
        /// Anything that has the same offer except to a new consumer can have the same offer,
        /// being inefficient by sending means that the source has to produce more
        /// than it would in the better scenario of importing.
        /// 
        /// Should not ever be a cycle.
        /// </summary>
        /// <param name="changedNodes"></param>
        /// <param name="fullyHandled">Clean up offers with any products that don't have a product in here.</param>
        private void RemoveStaleOffers(HashSet<INode> changedNodes, HashSet<(INode producer, Resource)> fullyHandled) {
            foreach (var node in changedNodes) {
                // Only products whose pair is not in fullyHandled are visited; every product of
                // that resource on the node then has its offers cleared.
                foreach (var product in node.Products.Where(p => p.IsAvailable).Distinct(Product.SameResource).Where(p => !fullyHandled.Contains((node, p.Resource)))) {
                    if (!fullyHandled.Contains((node, product.Resource))) {
                        foreach (var p in node.Products.Where(p => p.Resource == product.Resource)) {
                            if (p.HasElement<RouteOffer>()) {
                                p.ChangeOffers([]);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Throws if the node has no available product of that resource; callers pass a product
        /// from that producer.
        /// </summary>
        private Product OfferAnchorProduct(INode node, Product productOfThatType) {
            return node.Products.Last(p => p.Resource == productOfThatType.Resource && p.IsAvailable);
        }
        
        /// <summary>
        /// Don't send offers to somewhere where there is an export route on the source already.
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        private bool IsNewRouteValid(PossibleRoute route) {
            var sourceResource = route.product.Resource;
            var source = route.product.Producer;
            var destination = route.consumer;

            // A route is rejected when the source already exports that resource to the same
            // consumer.
            if (source.Products.Any(p => p.Resource == sourceResource && p.ExportRoute?.Consumer == destination)) {
                return false;
            }

            return true;
        }
        
        public void RegisterCondition(GlobalCondition gc) {
            // Only conditions whose script defines additional_trade_routes are registered; others
            // are ignored here.
            if (G.Scripting.HasMember(gc.PythonObject, "additional_trade_routes")) {
                var actions = G.Scripting.SetupMethodAccess(new AdditionalTradeRoutesGC(), gc.PythonObject);
                actions.condition = gc;
                _tradeRouteAdders.Add(actions);
            }
        }

        /// <summary>
        /// Binds a script condition's additional_trade_routes function so it can be called as a
        /// delegate; the condition is kept to check whether it is still active.
        /// </summary>
        class AdditionalTradeRoutesGC {
            [OptionalRule]
            public GlobalCondition condition;
            public System.Func<Product, INode, IConnection[], IList> additionalTradeRoutes;
        }
    }
}
