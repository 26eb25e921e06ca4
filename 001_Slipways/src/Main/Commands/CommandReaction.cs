namespace Slipways.Main.Commands
{
    /// <summary>
    /// A reaction a listener of the commmands sent.
    /// (Internal note: Right now, it can only stop, unless Allow was specified earlier.)
    /// </summary>
    public enum CommandReaction
    {
        /// <summary>
        /// OK with the player's action.
        /// </summary>
        Allow = 0,

        /// <summary>
        /// Not OK with a particular player action.
        /// </summary>
        Stop = 1
    }
}
