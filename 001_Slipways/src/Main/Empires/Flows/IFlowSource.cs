using System.Collections.Generic;
using Meve.Worlds.Models;

namespace Slipways.Main.Empires.Flows
{
    /// <summary>
    /// Produces resource flows for a particular model.
    /// </summary>
    public interface IFlowSource : IModel
    {
        /// <summary>
        /// Returns the resource flows this model produces right now.
        /// </summary>
        IEnumerable<ResourceFlow> GetCurrentFlows();
    }
}
