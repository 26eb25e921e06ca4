using Meve.Worlds.Models;
using Slipways.General.Gamepads.Emulation;

namespace Slipways.Main.Things.Nodes
{
    /// <summary>
    /// Something that's currently zoomed into a node.
    /// </summary>
    public interface INodeZoom : IModel
    {
        /// <summary>
        /// The node this controller was spawned from.
        /// </summary>
        INode Node { get; }

        /// <summary>
        /// Receive a response from the View about the actions taken by the player.
        /// </summary>
        /// <param name="action">Something from <see cref="ZoomActions"/> or the <see cref="IPad3DCursor">PAD Cursor system</see>.</param>
        void RespondToActions(object action);

        /// <summary>
        /// Quit the zoomed view.
        /// </summary>
        void Quit();
    }
}
