namespace Slipways.Main.GameActions
{
    /// <summary>
    /// Enum representing a sentiment associated with an action.
    /// </summary>
    public enum InfluenceSentiment
    {
        /// <summary>
        /// Something negative might happen as a result of this action.
        /// </summary>
        Negative = 0,
        
        /// <summary>
        /// Something positive might happen: a need is satisfied, or a product
        /// is placed where it previously wasn't.
        /// </summary>
        Positive = 1,
        
        /// <summary>
        /// Some other kind of event worth reporting.
        /// </summary>
        Neutral = 2
    }
}
