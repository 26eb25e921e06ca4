using System.Collections.Generic;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.Holes
{
    /// <summary>
    /// A node shaped as a hole, outlined by a polygon of points.
    /// </summary>
    public interface IHoleModel : INode
    {
        /// <summary>
        /// The outline points of the hole.
        /// </summary>
        IReadOnlyList<Vector2> Points { get; }

        /// <summary>
        /// Whether views of this hole should use inverted meshes.
        /// </summary>
        bool UseInvertedMeshesForViews { get; }
    }
}
