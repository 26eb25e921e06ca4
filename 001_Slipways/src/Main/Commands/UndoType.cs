namespace Slipways.Main.Commands
{
    /// <summary>
    /// Tells an undo made by the player apart from one the game makes on its own.
    /// </summary>
    public enum UndoType
    {
        /// <summary>
        /// Manual undo by the player.
        /// </summary>
        Manual,
        
        /// <summary>
        /// Silent undo by the game.
        /// </summary>
        Silent
    }
}
