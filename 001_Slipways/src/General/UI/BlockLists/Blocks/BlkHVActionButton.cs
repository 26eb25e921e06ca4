/*
 * A costed button that takes its costs from an attached node action. It reports no costs when no
 * action is set or when the action was already executed.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Costs;
using Slipways.Main.GameActions;

namespace Slipways.General.UI.BlockLists.Blocks
{
    public class BlkHVActionButton : BlkHVCostedButton
    {
        private NodeAction NodeAction { get; set; }

        public void SetNodeAction(NodeAction action)
        {
            NodeAction = action;
        }

        protected override IEnumerable<ISingleCost> GrabCosts()
        {
            if (NodeAction?.WasExecuted ?? true)
                return Enumerable.Empty<ISingleCost>();
            return NodeAction.Cost.Costs;
        }
    }
}
