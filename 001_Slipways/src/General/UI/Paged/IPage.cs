using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.General.UI.Paged
{
    /// <summary>
    /// Represents a page in a paged menu.
    /// </summary>
    public interface IPage : IModel
    {
        /// <summary>
        /// The paged UI that hosts this page; it is set by the host.
        /// </summary>
        PagedUI PagedUI { get; set; }

        /// <summary>
        /// Initialize this page just before it activates. Forgetful.
        /// </summary>
        void Begin();

        /// <summary>
        /// Resets this page.
        /// </summary>
        void Reset();

        /// <summary>
        /// Complete this page.
        /// </summary>
        object Complete();

        /// <summary>
        /// Go back one step within the page, and return true, or 
        /// return false if the controller should handle the
        /// back button event.
        /// </summary>
        /// <returns>true if a back press was consumed by the page.</returns>
        bool BackOut();

        /// <summary>
        /// Move in this <see cref="IPageView"/> as soon as possible. This is called just after <see cref="IPage.Begin"/> and before <see cref="IPage.Delay"/>.
        /// </summary>
        void MoveIn();

        /// <summary>
        /// How long too wait before emitting a callback to indicate continuing on. Use for partial 
        /// animations or other processes that should leave a little time to complete.
        /// </summary>
        float Delay();

        /// <summary>
        /// Feed in a breadcrumb destination to a page.
        /// </summary>
        /// <returns>Result determining if the breadcrumb is consumed or should carry over.</returns>
        BreadcrumbResult FeedBreadcrumb(string breadcrumb);

        /// <summary>
        /// Can be set to true if this page was auto-skipped by the deciding code. If false, the decision has not been made yet.
        /// </summary>
        bool IsAutoSkipped { get; }

        /// <summary>
        /// An enumeration of the page bar buttons that this page is currently offering.
        /// </summary>
        IEnumerable<PageBarButton> OfferedButtons { get; }
    }
}
