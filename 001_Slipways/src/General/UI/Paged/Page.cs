using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Models;
using Slipways.General.Permissions;
using UnityEngine;

namespace Slipways.General.UI.Paged {
    /// <summary>
    /// A single page.
    /// </summary>
    public abstract class Page : Model, IPage {
        /// <summary>
        /// The page system this page is displayed in.
        /// </summary>
        public PagedUI PagedUI {
            // Assigned by the page system that displays this page; it is unset until then.
            get;
            set;
        }

        /// <summary>
        /// Run once at the beginning
        /// </summary>
        public virtual void Begin() {
        }

        /// <summary>
        /// Run on re-entry while selecting the results of another page
        /// </summary>
        public virtual void Reset() {
        }

        /// <summary>
        /// Called when pressing the 'OK' button. Return null to abort movement and keep focus on this page.
        /// </summary>
        /// <returns>Any object implementing this page's expected result</returns>
        public virtual object Complete() {
            // The default null keeps focus here, so subclasses must override this to let OK
            // advance.
            return null;
        }

        /// <summary>
        /// Called when the page is brought into view for the first time
        /// </summary>
        public virtual void MoveIn() {
        }

        /// <summary>
        /// Called when the user presses the 'Back' button.
        /// </summary>
        /// <returns>true to show the previous page; false to pop the page down</returns>
        public virtual bool BackOut() {
            // The default pops the page down instead of returning to the previous one.
            return false;
        }

        /// <summary>
        /// Called to determine the length of a timeout on initial entry to the page.
        /// </summary>
        /// <returns>Time in seconds</returns>
        public virtual float Delay() {
            // Zero means no timeout on first entry.
            return 0;
        }

        /// <summary>
        /// Feed a breadcrumb to mutate state and decide how the page should behave.
        /// </summary>
        public virtual BreadcrumbResult FeedBreadcrumb(string breadcrumb) {
            // By default every breadcrumb skips this page.
            return BreadcrumbResult.SkipPage;
        }

        /// <summary>
        /// When true, the page is treated as skippable without user input.
        /// </summary>
        public virtual bool IsAutoSkipped => false;

        /// <summary>
        /// Defines custom footer buttons shown while this page is active.
        /// </summary>
        public virtual IEnumerable<PageBarButton> OfferedButtons => Enumerable.Empty<PageBarButton>();
    }

    /// <summary>
    /// A custom button a page can offer in the footer.
    /// </summary>
    public class PageBarButton {
        /// <summary>Whether the button can currently be used.</summary>
        public Permission Available { get; set; } = Permission.Yes();
        /// <summary>
        /// Order sets the position among the footer buttons and IsRightAligned picks the side; both
        /// are read by the footer.
        /// </summary>
        public string Label { get; set; }
        public int Order { get; set; }
        public bool IsRightAligned { get; set; }

        /// <summary>
        /// Gamepad button bound to this button, null to not have a gamepad button.
        /// </summary>
        public int? PadButton { get; set; }

        /// <summary>
        /// Action to perform when this button is used.
        /// </summary>
        public System.Action Callback { get; set; }
    }
}
