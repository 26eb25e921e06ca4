namespace Slipways.General.GameData
{
#pragma warning disable 0618
    /// <summary>
    /// A singleton loaded from game data that should be reloaded when the game data is reloaded.
    /// </summary>
    public interface IReloadableData
    {
        /// <summary>
        /// Implementations are called when game data is reloaded and should rebuild their cached
        /// state from it.
        /// </summary>
        void ReloadData();
    }
#pragma warning restore 0618
}
