using Meve.Worlds.Views;

namespace Slipways.General.UI.Paged
{
    /// <summary>
    /// Represents a page in the Paged UI Controller.
    /// </summary>
    public interface IPageView : IView
    {
        /// <summary>
        /// Thie method will be called on the page about to be closed when a switch happens. The return value
        /// is used to back off the amount a page will stay open to complete any animations that are required.
        /// </summary>
        /// <param name="direction">The paging direction the animation should follow.</param>
        /// <returns>Any amount of time that must be waited before allowing the page to be unloaded.</returns>
        float AnimateClosing(PagingDirection direction);
    }
}
