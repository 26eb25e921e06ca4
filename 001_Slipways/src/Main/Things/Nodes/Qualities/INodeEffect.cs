namespace Slipways.Main.Things.Nodes.Qualities
{
    /// <summary>
    /// As something applied by qualities, effects are sort of like <see cref="INodeQuality">INodeQualities</see> but only represent the
    /// possible outcomes of a calculation or simulation step. Not things the player should be aware of, per se.
    /// </summary>
    /// <example>
    /// A full pool of effects might be the place a game outcome is determined, but may say nothing about running out of resources.
    /// </example>
    public interface INodeEffect
    {
        /// <summary>
        /// A short text shown for this effect.
        /// </summary>
        string ShortText { get; }

        /// <summary>
        /// Used to tell apart effects that have the same text.
        /// </summary>
        int EffectHash { get; }
    }
}
