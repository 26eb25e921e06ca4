using System;

namespace Slipways.General.UI.Paged
{
    /// <summary>
    /// Determines if a page chooses to consume a breadcrumb provided by a link.
    /// </summary>
    [Flags]
    public enum BreadcrumbResult
    {
        /// <summary>
        /// Consume and DoNotConsume use bit 0; SkipPage and DoNotSkip use bit 1. Combine one of
        /// each, for example Consume | SkipPage (3).
        /// </summary>
        Consume = 1,
        /// <summary>
        /// Zero, so it adds nothing when combined with other values.
        /// </summary>
        DoNotConsume = 0,
        /// <summary>
        /// Set to skip this page while the breadcrumb is passed on.
        /// </summary>
        SkipPage = 2,
        /// <summary>
        /// Zero, so it adds nothing when combined with other values.
        /// </summary>
        DoNotSkip = 0,
    }
}
