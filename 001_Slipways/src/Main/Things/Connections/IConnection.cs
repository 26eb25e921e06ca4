using System.Collections.Generic;
using Meve.Worlds.Models;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Things.Connections
{
    /// <summary>
    /// A connection between two nodes. Most typically, it's a vector from one node to another, but it need not be.
    /// </summary>
    public interface IConnection : IPositionedModel, IMarkable
    {
        /// <summary>
        /// Source node of connection.
        /// </summary>
        INode From { get; }

        /// <summary>
        /// Destination node of connection.
        /// </summary>
        INode To { get; }

        /// <summary>
        /// The kind of connection attributed to this connection.
        /// </summary>
        IConnectionKind Kind { get; }

        /// <summary>
        /// All of the routes carried on this connection.
        /// </summary>
        IEnumerable<TradeRoute> Routes { get; }

        /// <summary>
        /// Find the other end of the connection on the node specified.
        /// </summary>
        /// <param name="oneEnd">One of the connection's ends.</param>
        /// <returns>The other end of the connection.</returns>
        INode OtherEnd(INode oneEnd);

        /// <summary>
        /// Change the marking of the connection.
        /// </summary>
        /// <param name="mark">Mark to change the marking to.</param>
        void Mark(ConnectionMark mark);

        /// <summary>
        /// Whether or not the connection has trade routes traveling along it starting at a given node.
        /// </summary>
        /// <param name="source">Source node for traffic.</param>
        /// <returns>Whether or not the connection has trade routes traveling along it starting at a given node.</returns>
        bool HasOutboundTraffic(INode source);

        /// <summary>
        /// Whether or not the connection has trade routes traveling along it ending at a given node.
        /// </summary>
        /// <param name="destination">Destination node for traffic.</param>
        /// <returns>Whether or not the connection has trade routes traveling along it ending at a given node.</returns>
        bool HasInboundTraffic(INode destination);

        /// <summary>
        /// Builds a new connection that matches this one.
        /// </summary>
        IConnection Recreate();
    }
}
