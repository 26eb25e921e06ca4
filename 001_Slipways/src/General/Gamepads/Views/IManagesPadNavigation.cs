using Meve.Worlds.Events;

namespace Slipways.General.Gamepads.Views
{
    /// <summary>
    /// View that implements this interface is the owner of the <see cref="PadNavGroup"/>.
    /// </summary>
    public interface IManagesPadNavigation : IEventSource
    {
        /// <summary>
        /// Refreshes every <see cref="PadNavWidget"/> with fresh programmatic input hints. Relays
        /// into <see cref="ISupportsPadNavigation.SetupGamepadControls"/>
        /// </summary>
        void RefreshGamepad();
    }
}
