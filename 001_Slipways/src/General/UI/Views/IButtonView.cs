using Meve.Worlds.Events;
using Meve.Worlds.Views;

namespace Slipways.General.UI.Views
{
    /// <summary>
    /// A view for a button that can be clicked programmatically.
    /// </summary>
    public interface IButtonView : IView, IListenerOwner
    {
        /// <summary>
        /// Act as if the button had been clicked.
        /// </summary>
        void SimulateClick();
    }
}
