namespace Slipways.Main.Empires.HUDs
{
    /// <summary>
    /// For combatibility reasons.
    /// </summary>
    public enum HUDPart
    {
        /// <summary>
        /// The resource visualization part of the HUD.
        /// </summary>
        Resources = 0,
        /// <summary>
        /// The tabbing UI
        /// </summary>
        Tabs = 1,
        /// <summary>
        /// The part that actually never got implemented, that's currently empty.
        /// </summary>
        Conditions = 2,
        /// <summary>
        /// The message area and message queue popup.
        /// </summary>
        Messages = 3,
        /// <summary>
        /// The "Shelf", where elements (eventually!) could get dropped.
        /// </summary>
        Shelf = 4,
    }
}
