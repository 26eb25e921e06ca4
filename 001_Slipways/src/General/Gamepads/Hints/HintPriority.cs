using System;

namespace Slipways.General.Gamepads.Hints
{
    /// <summary>
    /// Hint priority levels to determine which hints get picked.
    /// </summary>
    public enum HintPriority
    {
        /// <summary>
        /// An active target is available.
        /// </summary>
        Action = 100,
        /// <summary>
        /// This usually has the similar effect as Help... but sometimes can represent an action.
        /// </summary>
        Contextual1 = 90,
        /// <summary>
        /// Unusued.
        /// </summary>
        Contextual2 = 80,
        /// <summary>
        /// Unused.
        /// </summary>
        Contextual3 = 70,
        /// <summary>
        /// A target previous to the currently selected one.
        /// </summary>
        Previous = 50,
        /// <summary>
        /// A target after the currently selected one.
        /// </summary>
        Next = 51,
        /// <summary>
        /// A cancel action.
        /// </summary>
        Cancel = 10,
        /// <summary>
        /// Something globally relevant.
        /// </summary>
        GlobalDefault = 0,
        /// <summary>
        /// Something about scrolling. Not really used.
        /// </summary>
        Scrolling = -1,
        /// <summary>
        /// Tooltip-like help descriptions that appear next to a target.
        /// </summary>
        Help = -50,
        /// <summary>
        /// Prompts to switch focus to whatever you want.
        /// </summary>
        AccessHUD = -60,
    }
}
