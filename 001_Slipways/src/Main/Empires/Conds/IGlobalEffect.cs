namespace Slipways.Main.Empires.Conds
{
    /// <summary>
    /// Anything a global condition's script lists among its effects: resource flows, texts, or
    /// effects that are applied and reverted (<see cref="IAppliedGlobalEffect"/>). Readers pick the
    /// kinds they handle by type.
    /// </summary>
    public interface IGlobalEffect
    {
    }
}
