using System;

namespace Slipways.Main.Costs
{
    /// <summary>
    /// Cost display flags.
    /// </summary>
    [Flags]
    public enum CostDescriptionFlags
    {
        /// <summary>
        /// No special settings.
        /// </summary>
        None = 0,

        /// <summary>
        /// Skips counting time.
        /// </summary>
        SkipTime = 1 << 0,

        /// <summary>
        /// Skip displaying "Free."
        /// </summary>
        SkipZero = 1 << 1,

        /// <summary>
        /// Use long form time descriptions.
        /// </summary>
        LongForm = 1 << 2,

        /// <summary>
        /// Use a terse cost description. Applies to Cash costs.
        /// </summary>
        Terse = 1 << 3,
    }
}
