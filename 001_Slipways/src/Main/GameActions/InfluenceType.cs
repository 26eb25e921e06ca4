namespace Slipways.Main.GameActions
{
    /// <summary>
    /// Describes an action on how it interacts with a neighbor node.
    /// </summary>
    public enum InfluenceType
    {
        /// <summary>
        /// Action has no effect on this node.
        /// </summary>
        Inactive = 0,

        /// <summary>
        /// Action will introduce a product to this node.
        /// This is over on the node, while the node is introducing this need to the action.
        /// </summary>
        Input = 1,

        /// <summary>
        /// Action will captures this product from the node.
        /// This is over on the node, while the action is receiving it.
        /// </summary>
        Output = 2,

        /// <summary>
        /// The removal of this product will affect something about the action.
        /// </summary>
        PotentialInput = 3,

        /// <summary>
        /// The removal of this product will affect something about the action.
        /// </summary>
        PotentialOutput = 4
    }
}
