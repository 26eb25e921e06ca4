using Meve.Worlds.Events;
using Meve.Worlds.Views;

namespace Slipways.General.Gamepads.Views
{
    /// <summary>
    /// A view that adds its own widgets to a pad navigation group when the managing view refreshes
    /// gamepad controls.
    /// </summary>
    public interface ISupportsPadNavigation : IView, IListenerOwner
    {
        /// <summary>
        /// Set up Pad navigation controls and attach to the nav group!
        /// </summary>
        /// <param name="png">Navigation group to set up.</param>
        /// <param name="mpn">Pad Nav Manager that owns this navigation group. It is popped at the end of with the <see cref="IManagesPadNavigation.RefreshGamepad"/> method
        /// that sets up the group.</param>
        void SetupGamepadControls(PadNavGroup png, IManagesPadNavigation mpn);
    }
}
