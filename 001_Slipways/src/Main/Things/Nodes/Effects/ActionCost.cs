/*
 * Wraps a delegate as a node effect that rewrites the cost of a node action; Adjust passes the
 * action and its current cost to the delegate.
 */
using Slipways.Main.Costs;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Nodes.Qualities;

namespace Slipways.Main.Things.Nodes.Effects;

public class ActionCost : INodeEffect
{
    public delegate CompoundCost AdjustmentFn(NodeAction action, CompoundCost currentCost);
    private AdjustmentFn _costFn;

    private ActionCost(AdjustmentFn costFn)
    {
        _costFn = costFn;
    }

    public static ActionCost Calling(AdjustmentFn fn)
    {
        return new ActionCost(fn);
    }

    public CompoundCost Adjust(NodeAction action, CompoundCost currentCost)
    {
        // A null result from the delegate means no change, so the incoming cost is returned as is.
        return _costFn(action, currentCost) ?? currentCost;
    }

    public string ShortText => "";
    public int EffectHash => 0;

}
