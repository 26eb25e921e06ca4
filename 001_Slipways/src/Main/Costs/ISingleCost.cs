using Slipways.Main.Empires;

namespace Slipways.Main.Costs
{
    /// <summary>
    /// A cost to do something. All of the methods taking an empire may take one empire. They are just
    /// passed there in case the cost wants to know things about the empire.
    /// </summary>
    public interface ISingleCost
    {
        /// <summary>
        /// Returns if the current empire can afford this cost.
        /// </summary>
        /// <param name="empire">The empire to act on. If null, it should act on all empires.</param>
        bool IsAffordable(Empire empire);

        /// <summary>
        /// Pays this cost.
        /// </summary>
        /// <param name="empire">The empire to act on. If null, it should act on all empires.</param>
        void Pay(Empire empire);

        /// <summary>
        /// Returns this cost.
        /// </summary>
        /// <param name="empire">The empire to act on. If null, it should act on all empires.</param>
        void Return(Empire empire);

        /// <summary>
        /// The user-readable description of this cost.
        /// </summary>
        /// <param name="flags">Display flags to change the display of the cost.</param>
        string Description(CostDescriptionFlags flags = CostDescriptionFlags.None);
    }
}
