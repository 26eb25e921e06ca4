/*
 * Applies the change-list effects of one type to a list in ascending Order and reports whether any
 * were applied.
 */
using System.Collections.Generic;
using System.Linq;
using Slipways.Main.Things.Nodes.Effects;

namespace Slipways.Main.Things.Nodes.Qualities {

public static class NodeQualities {
        
    public static bool ApplyListChanges<TElem, TEffect>(
        INode node, IList<TElem> list, 
        IEnumerable<INodeEffect> cachedEffects)
        where TEffect: ChangeList<TElem>
    {
        // OfType keeps only TEffect instances, and OrderBy is stable, so effects with equal Order
        // keep their cached sequence. The result is true whenever at least one effect matched,
        // even if Apply left the list as it was.
        var orderedEffects = 
            cachedEffects.OfType<TEffect>().OrderBy(e => e.Order);
        var changed = false;
        foreach (var effect in orderedEffects) {
            effect.Apply(list);
            changed = true;
        }
        return changed;
    }
}
}
