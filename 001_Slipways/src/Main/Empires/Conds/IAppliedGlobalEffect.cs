namespace Slipways.Main.Empires.Conds
{
    /// <summary>
    /// An effect that is attenuated to something about the condition it came from
    /// so that it can be properly reverted when either the condition is forgotten about, (e.g.
    /// reverted) or when it is reapplied (e.g. due to some condition effect change).
    /// As such, two <see cref="IAppliedGlobalEffect"/>s that are <see cref="M:Slipways.Main.Empires.Conds.IAppliedGlobalEffect.IsSame(Slipways.Main.Empires.Conds.IAppliedGlobalEffect)">IsSame</see> should have
    /// an equal effect(!).
    /// </summary>
    public interface IAppliedGlobalEffect : IGlobalEffect
    {
        /// <summary>
        /// Applies this effect on behalf of the given condition.
        /// </summary>
        void Apply(GlobalCondition cond);

        /// <summary>
        /// Undoes what Apply did for the same condition.
        /// </summary>
        void Revert(GlobalCondition cond);

        /// <summary>
        /// Returns true when the two effects would have the same result, so reapplying one can be
        /// skipped.
        /// </summary>
        bool IsSame(IAppliedGlobalEffect other);
    }
}
