using Meve.Worlds.UI;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views
{
    /// <summary>
    /// A view for a node in 3D
    /// </summary>
    public interface INodeView : IView, IViewWithRadius, IUIAware
    {
        /// <summary>
        /// The node this view shows.
        /// </summary>
        INode Node { get; }

        /// <summary>
        /// The slipway radius as drawn, compared with the node's EffectiveSlipwayRadius.
        /// </summary>
        float SlipwayRadius { get; }
        
        /// <summary>
        /// Indicates that this site should get gates when connections are established or removed.
        /// </summary>
        bool NeedsGates { get; }
    }
}
