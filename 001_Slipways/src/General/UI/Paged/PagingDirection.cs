namespace Slipways.General.UI.Paged
{
    /// <summary>
    /// The direction paging controller is changing pages in.
    /// </summary>
    public enum PagingDirection
    {
        /// <summary>
        /// The values are signed (+1 and -1), so they can scale an offset or an animation
        /// direction.
        /// </summary>
        Forward = 1,
        /// <summary>
        /// Moving back through the pages.
        /// </summary>
        Back = -1
    }
}
