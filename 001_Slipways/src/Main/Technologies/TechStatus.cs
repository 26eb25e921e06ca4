namespace Slipways.Main.Technologies
{
    /// <summary>
    /// The status of a technology is meant to exist in the view context.
    /// </summary>
    public enum TechStatus
    {
        /// <summary>
        /// Not yet revealed. Requirements not met.
        /// </summary>
        Unknown,

        /// <summary>
        /// Ready to be invented, but not inveneted yet.
        /// </summary>
        Unlocked,

        /// <summary>
        /// Invented and active.
        /// </summary>
        Invented,
    }
}
