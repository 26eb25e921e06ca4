using System;

namespace Slipways.Main.Technologies
{
    /// <summary>
    /// Determination of if a technology is locked.
    /// </summary>
    [Flags]
    public enum InventabilityConditions
    {
        /// <summary>
        /// Whether or not the technology is reachable by tier.
        /// </summary>
        TierRange = 1,

        /// <summary>
        /// Whether or not the scripted activation cause tries to skip this tech.
        /// </summary>
        ScriptedModifiers = 2,

        /// <summary>
        /// Whether or not the parent technology has been invented.
        /// </summary>
        ParentTechInvented = 4,

        /// <summary>
        /// Nothing will count against this tech, so don't lock it.
        /// </summary>
        None = 0,

        /// <summary>
        /// Considers any sort of scripting stuff imaginable, the one that matters most.
        /// </summary>
        All = TierRange | ScriptedModifiers | ParentTechInvented,
    }
}
