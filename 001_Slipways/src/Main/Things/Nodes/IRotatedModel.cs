namespace Slipways.Main.Things.Nodes
{
    /// <summary>
    /// A model which represents something rotated in the plane (xy)
    /// </summary>
    public interface IRotatedModel : IPositionedModel
    {
        /// <summary>
        /// Rotation of this model.
        /// </summary>
        float Rotation { get; }
    }
}
