/*
 * Keeps, for every pair of nodes that can reach each other, the paths between them, with the
 * shortest at the front of the list. AddLink extends paths already known through relaying nodes
 * across a new connection. AddPath stores each new path in both directions. RemoveLink drops every
 * path that uses a connection. An entry only exists for reachable pairs, so ShortestPath must only
 * be asked about those, and ReachableFrom lists exactly the keys that are stored.
 */
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slipways.Main.Empires.Reachables {
    public class ReachabilityIndex {
        /// <summary>
        /// Start node → target node → alternative paths. Each stored path is strictly shorter than
        /// the one at the front when it is added, so the list stays ordered from shortest to
        /// longest.
        /// </summary>
        private Dictionary<INode, Dictionary<INode, List<ReachPath>>> _paths = new Dictionary<INode, Dictionary<INode, List<ReachPath>>>();

        public IEnumerable<INode> ReachableFrom(INode node) {
            if (!_paths.TryGetValue(node, out var connected)) {
                return Enumerable.Empty<INode>();
            }
            return connected.Keys;
        }

        /// <summary>
        /// A relaying node passes on everything it reaches; a node that does not relay stands only
        /// for itself.
        /// </summary>
        private IEnumerable<INode> ReachableThrough(INode node) {
            if (node.RelaysConnections) {
                return ReachableFrom(node).Append(node);
            }
            return new[] { node };
        }

        public IConnection[] ShortestPath(INode from, INode to) {
            if (from == to) {
                return Array.Empty<IConnection>();
            }
            // Throws through the dictionary indexer when no path between the two nodes is stored.
            return _paths[from][to][0].connections;
        }

        public void AddLink(IConnection connection) {
            var a = connection.From;
            var b = connection.To;
            foreach (var a2 in ReachableThrough(a)) {
                foreach (var b2 in ReachableThrough(b)) {
                    // Joins the known route from a2 to a, the new connection and the route from b
                    // to b2. Example: with A–B stored and B relaying, adding B–C yields A→C = [AB,
                    // BC] and B→C = [BC].
                    var path = ShortestPath(a2, a).Append(connection).Concat(ShortestPath(b, b2)).ToArray();
                    AddPath(a2, b2, new ReachPath { connections = path });
                }
            }
        }

        /// <summary>
        /// Drops every path that uses the connection, so the next remaining alternative
        /// becomes the shortest. A target with no alternatives left becomes unreachable.
        /// </summary>
        public void RemoveLink(IConnection connection) {
            var a = connection.From;
            var b = connection.To;
            // Only paths starting from nodes reachable through either end of the connection can
            // contain it.
            var endpoints = new HashSet<INode>(ReachableThrough(a));
            endpoints.UnionWith(ReachableThrough(b));
            foreach (var endpoint in endpoints) {
                if (!_paths.ContainsKey(endpoint)) {
                    continue;
                }

                var reachedFromEndpoint = _paths[endpoint];
                List<INode> broken = null;
                foreach (var (node, alternatives) in reachedFromEndpoint) {
                    // Every alternative is checked, so no remaining path runs through the
                    // removed connection.
                    if (alternatives.RemoveAll(p => p.Uses(connection)) == 0) {
                        continue;
                    }
                    if (alternatives.Count != 0) {
                        continue;
                    }
                    if (broken == null) {
                        broken = new List<INode>();
                    }
                    broken.Add(node);
                }

                // Targets left with no alternatives are removed after the loop, because the
                // dictionary cannot be changed while it is being enumerated.
                if (broken != null) {
                    foreach (var broke in broken) {
                        reachedFromEndpoint.Remove(broke);
                    }
                }
            }
        }

        private void AddPath(INode a, INode b, ReachPath path, bool reflectInverse = true) {
            if (a == b) {
                // No path is kept from a node to itself.
                return;
            }

            if (!_paths.TryGetValue(a, out var paths)) {
                paths = new Dictionary<INode, List<ReachPath>>();
                _paths[a] = paths;
            }

            if (!paths.TryGetValue(b, out var alts)) {
                alts = new List<ReachPath>();
                paths[b] = alts;
            }

            if (alts.Count > 0) {
                // A new path is kept only when it is strictly shorter than the current shortest;
                // an equal or longer one is dropped, and so is its reverse.
                if (alts[0].Length > path.Length) {
                    alts.Insert(0, path);
                } else {
                    return;
                }
            } else {
                alts.Add(path);
            }

            if (reflectInverse) {
                // The reverse is stored with reflection turned off, which stops the recursion
                // after one step.
                AddPath(b, a, path.Inverted(), false);
            }
        }
    }
}
