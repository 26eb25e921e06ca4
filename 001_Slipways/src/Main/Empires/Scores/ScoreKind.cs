namespace Slipways.Main.Empires.Scores
{
    /// <summary>
    /// As of yet unimplemented.
    /// </summary>
    public enum ScoreKind
    {
        /// <summary>
        /// The numeric values are fixed and should not be changed.
        /// </summary>
        Addition = 0,
        Quest = 1,
        Combined = 2,
        Multiplier = 3,
    }
}
