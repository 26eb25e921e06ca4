/*
 * Caches one scripted quality per expression string and attaches qualities to nodes through the
 * Exhibits relation. Get creates a ScriptedQuality and adds it to the world on the first request
 * for an expression, so later calls with the same string return the same instance. Attach and
 * Detach edit the node's related list and trigger a change. The relation-changed listener then
 * refreshes the node's state if the node is fully initialized. Globally established qualities live
 * in a separate automatic set, which other code reads through AutomaticQualities.
 */
using System.Collections.Generic;
using Meve.Collections;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.Main.Scripts;

namespace Slipways.Main.Things.Nodes.Qualities {
public class QualityRegistry: Model {

    public static class Relations {
        public static readonly RelationPair<INode, INodeQuality> Exhibiting = 
            new RelationPair<INode, INodeQuality>(
                typeof(Relations),
                Arity.One, "Exhibits",
                Arity.One, "ExhibitedBy");
        public static readonly Relation<INode, INodeQuality> 
            Exhibits = Exhibiting.LeftToRight;
        public static readonly Relation<INodeQuality, INode> 
            ExhibitedBy = Exhibiting.RightToLeft;
    }

    /// <summary>
    /// Saved map from expression to quality; a missing key is filled by RealizeQuality.
    /// </summary>
    [Saved]
    DefaultDict<string, INodeQuality> _qualities;
    /// <summary>
    /// Global qualities; this set is not saved and starts empty on construction.
    /// </summary>
    HashSet<INodeQuality> _automatic = new HashSet<INodeQuality>();

    public QualityRegistry() {
        _qualities = new DefaultDict<string, INodeQuality>(RealizeQuality);
    }

    protected override void OnInitialize() {
        // Exposes this registry to scripts under the global name "qualities".
        Services.Get<ScriptingService>().RegisterPersistentGlobal(
            "qualities", this, this);
        World.EventSystem.ListenTo<RelationEventData>(
            EventSelector.AllThings(), Relations.Exhibits.Events.Changed, this, 
            RefreshChangedNode);
    }

    void RefreshChangedNode(RelationEventData evt) {
        var node = (INode)evt.from;
        // Relation changes that arrive before the node is fully initialized do not refresh its
        // state.
        if (!node.IsFullyInitialized) return;
        node.RefreshState();
    }

    public IEnumerable<INodeQuality> AutomaticQualities => _automatic;
        
    public INodeQuality Get(string qualityExpression) => 
        _qualities[qualityExpression];

    /// <summary>
    /// Turns a script class and its arguments into an expression string first, so equal
    /// instantiations share one cached quality.
    /// </summary>
    public INodeQuality Get(object pyClass, params object[] parameters) {
        var expression = 
            Services.Get<ScriptingService>()
                .InstantiationToExpression(pyClass, parameters);
        return Get(expression);
    }

    public void Attach(INodeQuality quality, INode node) {
        node.RelatedList<INodeQuality>(Relations.Exhibits).Add(quality);
        node.TriggerChange();
    }

    public void Attach(string qualityExpression, INode node) {
        Attach(Get(qualityExpression), node);
    }
        
    /// <summary>
    /// Attaches the quality now and adds a tie. The tie detaches it when lifetimeModel is
    /// discarded, provided no other tie for the same node and quality remains.
    /// </summary>
    public void 
        AttachForTheLifetimeOf(INodeQuality quality, INode node, IModel lifetimeModel) {
        Attach(quality, node);
        World.Add(new QualityLifecycleTie(new[] { lifetimeModel }, node, quality));
    }

    public void 
        AttachForTheLifetimeOf(string qualityExpression, INode node, IModel lifetimeModel) {
        AttachForTheLifetimeOf(Get(qualityExpression), node, lifetimeModel);
    }

    public void Detach(INodeQuality quality, INode node) {
        node.RelatedList<INodeQuality>(Relations.Exhibits).Remove(quality);
        node.TriggerChange();
    }
        
    public void Detach(string qualityExpression, INode node) {
        Detach(Get(qualityExpression), node);
    }

    /// <summary>
    /// Adding a quality twice has no extra effect because the set is a HashSet. Unestablish removes
    /// it with a single call.
    /// </summary>
    public INodeQuality EstablishGlobally(object pyClass, params object[] parameters) {
        var quality = Get(pyClass, parameters);
        _automatic.Add(quality);
        return quality;
    }

    public void EstablishGlobally(INodeQuality quality) => _automatic.Add(quality);
    public void Unestablish(INodeQuality quality) => 
        _automatic.Remove(quality);

    /// <summary>
    /// Forwards to the quality's negation counter, so each true call needs a matching false call to
    /// restore it.
    /// </summary>
    public void Negate(string expression, bool negated) {
        Get(expression).Negate(negated);
    }
        
    /// <summary>
    /// Value factory for the default dict; the new quality is added to the world before it is
    /// returned.
    /// </summary>
    INodeQuality RealizeQuality(string expression) {
        var newQuality = new ScriptedQuality(expression);
        World.Add(newQuality);
        return newQuality;
    }
}
}
