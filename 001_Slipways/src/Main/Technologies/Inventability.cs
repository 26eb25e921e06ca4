namespace Slipways.Main.Technologies
{
    /// <summary>
    /// Whether a technology can be invented. Skipped techs still work if the player has them.
    /// </summary>
    public enum Inventability
    {
        /// <summary>
        /// Can be invented.
        /// </summary>
        Available = 0,

        /// <summary>
        /// May be available for invention, but requirements not met.
        /// </summary>
        Locked = 1,

        /// <summary>
        /// May not be available for invention due to scripted conditions taking effect.
        /// Yet, the user may make use of these technologies, since they will function normally.
        /// </summary>
        Skipped = 2,
    }
}
