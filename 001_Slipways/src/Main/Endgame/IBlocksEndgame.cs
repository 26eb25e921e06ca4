namespace Slipways.Main.Endgame
{
    /// <summary>
    /// An interface replying indicating whether we should delay endgame
    /// through the delaying mechanism if that objective can't be
    /// satisfied at time of entering the end of endgame.
    /// If there isn't any interface like this for some part of endgame,
    /// then it can't be delayed for any amount of time.
    /// </summary>
    public interface IBlocksEndgame
    {
        /// <summary>
        /// Returns whether or not this element is blocking endgame completion right now.
        /// </summary>
        bool IsBlockingEndgameNow { get; }
    }
}
