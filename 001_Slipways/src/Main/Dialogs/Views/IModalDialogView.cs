using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Dialogs.Views
{
    /// <summary>
    /// A view for a modal dialog box. Modal dialog boxes should
    /// select from multiple kinds of input views, and show
    /// context appropriate text.
    /// </summary>
    public interface IModalDialogView : IView
    {
        /// <summary>
        /// The transform of the dialog window itself.
        /// </summary>
        Transform Window { get; }
    }
}
