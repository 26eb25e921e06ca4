using Meve.Worlds.Views;

namespace Slipways.General.UI.Paged.Decorations
{
    /// <summary>
    /// A decoration applies additional styling to a <see cref="PagedUI"/>.
    /// </summary>
    public interface IPageDecoration : IView
    {
        /// <summary>
        /// Show the decoration.
        /// </summary>
        /// <param name="settings">Settings to use.</param>
        void Show(params object[] settings);

        /// <summary>
        /// Change the display of the decoration.
        /// </summary>
        /// <param name="settings">Settings to use.</param>
        void Change(params object[] settings);

        /// <summary>
        /// Hide the decoration.
        /// </summary>
        void Hide();

        /// <summary>
        /// Whether this decoration is hidden.
        /// </summary>
        bool IsHidden { get; }

        /// <summary>
        /// Whether this decoration should automatically hide or show in response to page scroll events.
        /// </summary>
        bool AutoHide { get; }
    }
}
