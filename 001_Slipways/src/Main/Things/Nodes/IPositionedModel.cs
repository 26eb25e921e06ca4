using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.Main.Things.Nodes
{
    /// <summary>
    /// A model which has a physical position.
    /// </summary>
    public interface IPositionedModel : IModel
    {
        /// <summary>
        /// The position of the model.
        /// </summary>
        Vector2 Position { get; }

        /// <summary>
        /// Move to a new point in space.
        /// </summary>
        /// <param name="newPosition">Where to move to.</param>
        void MoveTo(Vector2 newPosition);
    }
}
