using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.Main.Costs
{
    /// <summary>
    /// Dispatches a set of costs for a particular action, if it were taken.
    /// </summary>
    public interface IReportsCost : IModel
    {
        /// <summary>
        /// Returns the costs the action would incur if it were taken now.
        /// </summary>
        IEnumerable<ISingleCost> GetReportedCosts();
    }
}
