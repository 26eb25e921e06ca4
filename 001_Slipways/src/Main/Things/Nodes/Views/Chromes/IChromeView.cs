using System;
using System.Collections;
using System.Collections.Generic;
using Meve.Worlds.UI;
using Meve.Worlds.Views;
using Slipways.General.Gamepads;

namespace Slipways.Main.Things.Nodes.Views.Chromes
{
    /// <summary>
    /// These values can be combined; OverridesEverything is both override bits set (3).
    /// </summary>
    [Flags]
    public enum ChromeDisplay
    {
        /// <summary>
        /// The chrome replaces the node's level indicator.
        /// </summary>
        OverridesLevelIndicator = 1 << 0,
        /// <summary>
        /// The chrome replaces the node pills.
        /// </summary>
        OverridesNodePills = 1 << 1,
        /// <summary>
        /// The chrome overrides nothing.
        /// </summary>
        NothingSpecial = 0,
        OverridesEverything = OverridesLevelIndicator | OverridesNodePills,
    }

    /// <summary>
    /// A visual treatment for a site, typically attached in a way that permits swapping out
    /// the content inside. Useful for things like the Site Situations representation on a node.
    /// </summary>
    public interface IChromeView : IView
    {
        /// <summary>
        /// Sets up the chrome from its property dictionary.
        /// </summary>
        void InitializeChromeFrom(IDictionary<object, object> dict);

        /// <summary>
        /// Applies changes to chrome that has already been set up.
        /// </summary>
        void UpdateChromeFrom(IDictionary<object, object> dict);

        /// <summary>
        /// Which parts of the node display this chrome replaces.
        /// </summary>
        ChromeDisplay DisplayProperties { get; }
    }
}
