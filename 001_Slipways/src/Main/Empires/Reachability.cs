/*
 * Answers connectivity questions over the world's nodes and connections, and works out which nodes
 * a change influences. A private auto-index builds a ReachabilityIndex from every existing
 * connection, then keeps it current by listening for connections that finish initializing or are
 * discarded; all queries read that index. InfluencedNodes combines a node itself, everything
 * reachable from it, the nodes its GetNodesAffectedByChanges returns, and any nodes listed under
 * its dependent_nodes custom data.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Empires.Reachables;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using static Slipways.Main.Empires.Reachables.ReachabilityIndex;

namespace Slipways.Main.Empires
{
    public class Reachability : Element<Empire>
    {
        private ReachabilityAutoIndex _state;

        protected override void OnInitialize()
        {
            _state = new ReachabilityAutoIndex(this);
        }

        /// <summary>
        /// Takes the union over all changed nodes of the single-node set below. The HashSet drops
        /// nodes reached from several sources, so two changed nodes on the same network contribute
        /// that network once.
        /// </summary>
        public HashSet<INode> InfluencedNodes(IEnumerable<INode> changedNodes)
        {
            var influencedNodes = new HashSet<INode>();
            foreach (var changedNode in changedNodes)
            {
                influencedNodes.Add(changedNode);
                influencedNodes.UnionWith(ReachableNodes(changedNode));
                influencedNodes.UnionWith(IndirectlyAffected(changedNode));
                if (changedNode.CustomData.Has("dependent_nodes"))
                {
                    // The stored list is untyped, and Cast throws if an entry is not an INode.
                    influencedNodes.UnionWith(changedNode
                        .CustomData.GetAs<System.Collections.IList>("dependent_nodes").Cast<INode>());
                }
            }

            return influencedNodes;
        }
        
        public HashSet<INode> InfluencedNodes(INode node)
        {
            var influencedNodes = new HashSet<INode>();
            influencedNodes.Add(node);
            influencedNodes.UnionWith(ReachableNodes(node));
            influencedNodes.UnionWith(IndirectlyAffected(node));
            if (node.CustomData.Has("dependent_nodes"))
            {
                influencedNodes.UnionWith(node
                    .CustomData.GetAs<System.Collections.IList>("dependent_nodes").Cast<INode>());
            }

            return influencedNodes;
        }

        public IConnection[] PathBetween(INode source, INode destination)
        {
            return _state.Index.ShortestPath(source, destination);
        }

        public bool AreConnected(INode sourceNode, INode destination)
        {
            // Tests membership against the full set of nodes reachable from the source.
            return _state.Index.ReachableFrom(sourceNode).Contains(destination);
        }

        public IEnumerable<INode> ReachableNodes(INode sourceNode)
        {
            return _state.Index.ReachableFrom(sourceNode);
        }
        
        /// <summary>
        /// Evaluated lazily: a shortest path is computed for each target as the sequence is
        /// enumerated, and again on each re-enumeration.
        /// </summary>
        public IEnumerable<(INode, IConnection[])> ReachableNodesWithPaths(INode sourceNode)
        {
            var index = _state.Index;
            return index.ReachableFrom(sourceNode)
                .Select(target => (target, index.ShortestPath(sourceNode, target)));
        }

        /// <summary>
        /// Find all Nodes that "have access" to another node, i.e. are in
        /// charge of the affected node's state in some way.
        /// </summary>
        public IEnumerable<INode> IndirectlyAffected(INode changedNode)
        {
            return changedNode.GetNodesAffectedByChanges();
        }

        private class ReachabilityAutoIndex
        {
            private ReachabilityIndex _index;

            public ReachabilityIndex Index => _index;

            public ReachabilityAutoIndex(IModel owner)
            {
                var world = owner.World;
                // Seeded from the connections already in the world before the listeners are
                // attached, so connections that exist at initialization are included.
                _index = new ReachabilityIndex();
                foreach (var connection in world.All<IConnection>())
                    _index.AddLink(connection);

                var es = world.EventSystem;
                // A link is added only after a connection is fully initialized and removed when it
                // is discarded. The empire is passed as the owner of both listeners.
                es.ListenTo<Model>(
                    EventSelector.ThingsOfType<IConnection>(),
                    Model.Events.AfterFullyInitialized,
                    owner,
                    m => _index.AddLink((IConnection)m));
                es.ListenTo<Model>(
                    EventSelector.ThingsOfType<IConnection>(),
                    Model.Events.AfterDiscarded,
                    owner,
                    m => _index.RemoveLink((IConnection)m));
            }
        }
    }
}
