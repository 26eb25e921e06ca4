namespace Slipways.Main.States.Interactions
{
    /// <summary>
    /// Something that belongs to an interaction layer.
    /// </summary>
    public interface IInteractionLayerMember
    {
        /// <summary>
        /// The layer this member belongs to.
        /// </summary>
        InteractionLayer InteractionLayer { get; }
    }
}
