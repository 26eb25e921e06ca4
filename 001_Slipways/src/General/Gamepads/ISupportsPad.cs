using Meve.Worlds.Events;
using Meve.Worlds.Views;

namespace Slipways.General.Gamepads
{
    /// <summary>
    /// Marker interface indicating a View has PAD Support.
    /// </summary>
    public interface ISupportsPad : IView, IListenerOwner
    {
        /// <summary>
        /// The PadAware that provides PAD Support.
        /// </summary>
        PadAware PadLogic { get; }
    }
}
