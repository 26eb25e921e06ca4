using Meve.Worlds.Models;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;

namespace Slipways.General.Gamepads.Emulation
{
    /// <summary>
    /// A pad-controlled cursor to select and use objects in the 3D world.
    /// </summary>
    public interface IPad3DCursor : IPositionedModel
    {
        /// <summary>
        /// The currently selected model.
        /// </summary>
        IPositionedModel Selected { get; }

        /// <summary>
        /// The view created for the currently selected model.
        /// </summary>
        IViewWithRadius SelectedView { get; }

        /// <summary>
        /// The PAD awareness for this cursor.
        /// </summary>
        PadCursorControl PadAware { get; }
    }
}
