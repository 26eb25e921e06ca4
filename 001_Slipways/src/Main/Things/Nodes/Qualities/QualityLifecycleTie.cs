/*
 * Keeps a quality attached to a node only while its target models live, using a counter in the
 * node's custom data keyed by the quality's expression. Creating a tie increments the counter.
 * When a target is about to be discarded, the tie decrements the counter, detaches the quality
 * once the counter reaches zero, and discards itself. Several ties for the same node and quality
 * therefore share one counter.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;

namespace Slipways.Main.Things.Nodes.Qualities {
public class QualityLifecycleTie : Model {
    [Saved] public List<IModel> TargetModels { get; private set; }
    [Saved] public INode Node { get; private set; }
    [Saved] public INodeQuality Quality { get; private set; }

    QualityLifecycleTie() { }

    public QualityLifecycleTie(IEnumerable<IModel> targetModels, INode node, INodeQuality quality) {
        TargetModels = targetModels.ToList();
        Node = node;
        Quality = quality;
    }

    protected override void OnCreate() {
        Node.CustomData.Inc(PropertyName(Quality));
    }
        
    /// <summary>
    /// Subscribes to BeforeDiscarded on every target, so with several targets the first discard
    /// ends the tie.
    /// </summary>
    protected override void OnInitialize() {
        foreach (var target in TargetModels) 
            target.ListenTo<Model>(Model.Events.BeforeDiscarded, BreakAttachmentAndDisappear, this);
    }

    void BreakAttachmentAndDisappear() {
        var refcount = Node.CustomData.Dec(PropertyName(Quality));
        if (refcount <= 0) World.Only<QualityRegistry>().Detach(Quality, Node);
        Discard();
    }
        
    static string PropertyName(INodeQuality quality) => 
        "quality_life_" + quality.ScriptExpression;

    /// <summary>
    /// Checks only that the counter key exists, not what value it holds.
    /// </summary>
    public static bool IsQualityLifecycleTied(INode node, INodeQuality quality) {
        var prop = PropertyName(quality);
        return node.CustomData.Has(prop);
    }
}
}
