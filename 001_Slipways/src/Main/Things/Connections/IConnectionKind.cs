using System;
using Meve.Worlds.Models;
using Slipways.General.Permissions;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;

namespace Slipways.Main.Things.Connections
{
    /// <summary>
    /// A type of connection. Predicates the way connections are built.
    /// </summary>
    public interface IConnectionKind : IModel
    {
        /// <summary>
        /// Unique identifier for this connection kind.
        /// </summary>
        string TypedID { get; }

        /// <summary>
        /// The view class that should be instantiated when instantiating the plan for
        /// building a connection of this kind.
        /// </summary>
        Type PlannedViewClass { get; }

        /// <summary>
        /// The maximum range that a connection of this kind can travel between two nodes.
        /// </summary>
        /// <param name="startNode">The start node of the connection.</param>
        /// <param name="endNode">The end node of the connection.</param>
        /// <returns>The maximum range of the given kind of connection between the two given nodes.</returns>
        float MaximumRange(INode startNode, INode endNode);

        /// <summary>
        /// Determines if a connection between two nodes is valid and reports permissions. These permission
        /// should not pertain to overall health, i.e. don't report input permission violations, etc.
        /// </summary>
        Permission ValidBetween(INode startNode, INode endNode);

        /// <summary>
        /// Creates the connection between two nodes; call ValidBetween first to check it is
        /// allowed.
        /// </summary>
        IConnection Build(INode from, INode to);

        /// <summary>
        /// Returns the cost of a connection, and whether or not capital should be considered
        /// income for this project.
        /// </summary>
        (CompoundCost cost, bool discount) PotentialCost(PlannedConnection planned);

        /// <summary>
        /// Returns a predicate that decides which obstructions block the planned connection.
        /// </summary>
        Func<IObstruction, bool> ObstructionFilter(PlannedConnection plan);

        /// <summary>
        /// The description of this connection kind.
        /// </summary>
        string LDescription { get; }

    }
}
