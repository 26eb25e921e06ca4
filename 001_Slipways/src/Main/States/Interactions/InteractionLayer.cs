namespace Slipways.Main.States.Interactions
{
    /// <summary>
    /// Layers of interaction in the game.
    /// </summary>
    public enum InteractionLayer
    {
        /// <summary>
        /// Layers are compared by number, so gaps between values leave room for new layers to be
        /// inserted.
        /// </summary>
        None = 0,
        Dialogs = 12,
        HUD = 13,
        Tutorials = 14,
        MapObjects = 100,
        CloseUp = 101,
        MapScrolling = 102,
        Hotkeys = 103,
        AlwaysAvailable = 400,
    }
}
