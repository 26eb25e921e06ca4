/*
 * Keeps queryable indexes over the game world's nodes and potentials: two spatial indexes by
 * position, one by node type, one by level for planets only, and one of resource production. Each
 * nested auto-index loads what the world already holds when OnInitialize builds it. It then
 * subscribes to model events to stay current: adding on full initialization, removing on discard,
 * and re-evaluating on change or move. The public query methods only read these indexes, so they
 * depend on OnInitialize having run. The indexes share no state with one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Collections;
using Meve.Extensions;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Potentials;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Empires.Indexing
{
  public class NodeIndexer : Meve.Worlds.Elements.Element<IGameGovernor>
  {
    private SpatialAutoIndex<INode> _nodesByPosition;
    private SpatialAutoIndex<Potential> _potentialsByPosition;
    private ProductionAutoIndex _production;
    private NodeTypeAutoIndex _nodeTypes;
    private NodeLevelAutoIndex _planetLevels;

    protected override void OnInitialize()
    {
      // Create and initialize indices
      _nodesByPosition = new SpatialAutoIndex<INode>(this);
      _potentialsByPosition = new SpatialAutoIndex<Potential>(this);
      _production = new ProductionAutoIndex(this);
      _nodeTypes = new NodeTypeAutoIndex(this);
      // The predicate keeps every non-Planet node out of the level index, so the level queries
      // only ever see planets.
      _planetLevels = new NodeLevelAutoIndex(this, node => node is Planet);
    }
    
#region Query API

    public IEnumerable<INode> Within(INode sourceNode, float maximumDistance)
    {
      return _nodesByPosition.Index.WithinRangeFrom(sourceNode, maximumDistance);
    }
    
    public IEnumerable<INode> Within(Vector2 point, float maximumDistance)
    {
      return _nodesByPosition.Index.WithinRangeFromPoint(point, maximumDistance);
    }

    public INode Closest(Vector2 point, float maximumDistance)
    {
      // Squared magnitude ranks candidates the same way as true distance without taking a square
      // root.
      return Within(point, maximumDistance)
        .MinByOrDefault(n => (n.Position - point).sqrMagnitude);
    }
    
    public INode ClosestWith(Vector2 point, float maximumDistance, Func<INode, bool> filterFn)
    {
      // The filter runs before ranking, so the nearest node that passes it is chosen even when a
      // nearer one fails.
      return Within(point, maximumDistance)
        .Where(filterFn)
        .MinByOrDefault(n => (n.Position - point).sqrMagnitude);
    }

    public INode ClosestOfType(Vector2 point, string nodeType, float maximumEuclideanDistance,
      Func<INode, float> distanceFn = null)
    {
      // distanceFn only ranks the candidates; which nodes are candidates is still decided by the
      // Euclidean radius. The default ranking is squared distance to point.
      distanceFn = distanceFn ?? (n => (n.Position - point).sqrMagnitude);
      
      return Within(point, maximumEuclideanDistance)
        .Where(node => node.NodeType == nodeType)
        .MinByOrDefault(distanceFn);
    }
    
    public IEnumerable<Potential> PotentialsWithin(Vector2 point, float maximumDistance)
    {
      return _potentialsByPosition.Index.WithinRangeFromPoint(point, maximumDistance);
    }

    public Potential PotentialAt(Vector2 point)
    {
      // A potential counts as being at the point only within 0.01 units; if several qualify, the
      // nearest is picked.
      return _potentialsByPosition.Index.WithinRangeFromPoint(point, 0.01f)
        .MinByOrDefault(pot => (pot.Position - point).sqrMagnitude);
    }

    public IEnumerable<INode> Producing(Resource resource)
    {
      return _production.NodesProducing(resource);
    }
    
    public int TotalProduction(Resource resource)
    {
      return _production.TotalProduction(resource);
    }
    
    public IReadOnlyCollection<INode> WithType(string nodeType)
    {
      return _nodeTypes.AllWith(nodeType);
    }
    
    public INode FirstWithType(string nodeType)
    {
      // Which node comes first depends on the order of the type's collection.
      return _nodeTypes.AllWith(nodeType).FirstOrDefault();
    }
    
    public IEnumerable<INode> PlanetsWithLevel(int level)
    {
      return _planetLevels.AllWith(level);
    }
    
    public int CountPlanetsWithLevel(int level)
    {
      return _planetLevels.CountWith(level);
    }

    public IEnumerable<INode> PlanetsWithLevelOrHigher(int level)
    {
      // Levels come in the multimap's key order, unsorted, and the method is lazy, so it reads the
      // index as it stands when enumerated. For level 3 with planets at levels 1, 3 and 5, the
      // planets at 3 and 5 are yielded.
      foreach (var (lv, nodeSet) in _planetLevels.AllLevels())
      {
        if (lv >= level)
        {
          foreach (var node in nodeSet)
            yield return node;
        }
      }
    }

    public int CountPlanetsWithLevelOrHigher(int level)
    {
      int result = 0;
      // Sums the per-level counts instead of enumerating planets; counts {1: 4, 3: 2, 5: 1} with
      // level 3 give 3.
      foreach (var (lv, count) in _planetLevels.AllCounts())
      {
        if (lv >= level)
        {
          result += count;
        }
      }

      return result;
    }
    
#endregion

#region Internal Representations

    /// <summary>
    /// Spatial index for a positioned model type T, kept in step with initialization, discard and
    /// move events.
    /// </summary>
    private class SpatialAutoIndex<T> where T : class, IPositionedModel
    {
      public SpatialIndex<T> Index => _index;
      
      private SpatialIndex<T> _index;
      
      public SpatialAutoIndex(NodeIndexer owner)
      {
        var world = owner.World;
        float range = G.Constants.Distance("slipway.range") * 2.5f;
        
#region Index initialization

        // The index is built with 2.5 times the configured slipway range and reads each item's
        // position through the given selector.
        _index = new SpatialIndex<T>(range, node => node.Position);
        
        _index.AddAll(world.All<T>());

#endregion
        
#region Index synchronization

        var events = world.EventSystem;
        
        // Casting through object is needed because the compiler allows no direct cast from Model
        // to the type parameter T; the move listener can cast directly because its argument is an
        // interface.
        events.ListenTo<Model>(EventSelector.ThingsOfType<T>(),
          Model.Events.AfterFullyInitialized, owner,
          m => _index.Add((T)(object)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<T>(),
          Model.Events.AfterDiscarded, owner,
          m => _index.Remove((T)(object)m));

        events.ListenTo<IPositionedModel>(EventSelector.ThingsOfType<T>(),
          Positioned.Events.Moved, owner,
          m => _index.Move((T)m));
        
#endregion
      }
    }

    /// <summary>
    /// Maps each node type string to its nodes. A reverse map records the type each node was last
    /// stored under, so the old entry can be found when the type changes or the node is discarded.
    /// </summary>
    private class NodeTypeAutoIndex
    {
      public NodeTypeAutoIndex(NodeIndexer owner)
      {
        _nodesByType = new MultiMap<string, INode>();
        _storedTypes = new Dictionary<INode, string>();
        
        var world = owner.World;
        
#region Index initialization
        
        // Nodes already in the world are indexed here, and the listeners below send every later
        // initialization, discard and change through the same Reindex.
        foreach (var node in world.All<INode>())
          Reindex(node);
        

#endregion
        
#region Index synchronization

        var events = world.EventSystem;
        
        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterFullyInitialized, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterDiscarded, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterChanged, owner,
          m => Reindex((INode)m));
        
#endregion
      }

      private MultiMap<string, INode> _nodesByType;
      private Dictionary<INode, string> _storedTypes;
      
      public IReadOnlyCollection<INode> AllWith(string nodeType)
      {
        return _nodesByType.GetValues(nodeType);
      }

      private void Reindex(INode node)
      {
        // A discarded node gets null as its live type, so it is removed below and nothing is added
        // back.
        string liveType = node.WasDiscarded ? null : node.NodeType;
        string storedType = _storedTypes.GetOrDefault(node);
        
        // An unchanged type returns early, so repeated events for the same node leave the index
        // untouched.
        if (storedType == liveType)
          return;

        // The old entry goes before the new one is added, so a node is never listed under two
        // types; a change from A to B drops it from A, then files it under B.
        if (storedType != null)
        {
          _nodesByType.Remove(storedType, node);
          _storedTypes.Remove(node);
        }
        
        if (liveType != null)
        {
          _nodesByType.Add(liveType, node);
          _storedTypes[node] = liveType;
        }
      }
      
    }

    /// <summary>
    /// Same scheme as the type index, but keyed by int level and limited to nodes the filter
    /// accepts; int.MinValue stands for no stored level.
    /// </summary>
    private class NodeLevelAutoIndex
    {
      private Func<INode, bool> _nodeFilter;
      
      public NodeLevelAutoIndex(NodeIndexer owner, Func<INode, bool> nodeFilter)
      {
        _nodesByLevel = new MultiMap<int, INode>();
        _storedLevels = new Dictionary<INode, int>();
        _nodeFilter = nodeFilter;
        
        var world = owner.World;
        
#region Index initialization
        
        foreach (var node in world.All<INode>())
          Reindex(node);
        

#endregion
        
#region Index synchronization

        var events = world.EventSystem;
        
        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterFullyInitialized, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterDiscarded, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterChanged, owner,
          m => Reindex((INode)m));
        
#endregion
      }

      private MultiMap<int, INode> _nodesByLevel;
      private Dictionary<INode, int> _storedLevels;

      public IEnumerable<(int Level, HashSet<INode> Nodes)> AllLevels()
      {
        return _nodesByLevel.Keys.Select(lv => (lv, AllWith(lv)));
      }

      public IEnumerable<(int Level, int Count)> AllCounts()
      {
        return _nodesByLevel.Keys.Select(lv => (lv, CountWith(lv)));
      }

      public HashSet<INode> AllWith(int level)
      {
        return _nodesByLevel.GetValues(level);
      }

      public int CountWith(int level)
      {
        // required: false together with the null checks makes a level with no nodes count as zero.
        return _nodesByLevel.GetValues(level, required: false)?.Count ?? 0;
      }

      private void Reindex(INode node)
      {
        // Nodes the filter rejects are never indexed, whatever the event.
        if (!_nodeFilter(node))
          return;
        
        int liveLevel = node.WasDiscarded ? int.MinValue : node.Level;
        // A node that was never stored also reads as int.MinValue, so discarding an unindexed node
        // returns at the next check.
        int storedLevel = _storedLevels.GetOr(node, int.MinValue);
        
        if (storedLevel == liveLevel)
          return;

        // As in the type index, a discarded node maps to int.MinValue, so it is removed and
        // nothing is re-added.
        if (storedLevel != int.MinValue)
        {
          _nodesByLevel.Remove(storedLevel, node);
          _storedLevels.Remove(node);
        }
        
        if (liveLevel != int.MinValue)
        {
          _nodesByLevel.Add(liveLevel, node);
          _storedLevels[node] = liveLevel;
        }
      }
      
    }


    /// <summary>
    /// Tracks which resources each node really produces and how much, along with the reverse map
    /// from resource to nodes and a running total for each resource.
    /// </summary>
    private class ProductionAutoIndex
    {
      public ProductionAutoIndex(NodeIndexer owner)
      {
        _productionByNode = new MultiMap<INode, (Resource resource, int amount)>();
        _nodesProducing = new MultiMap<Resource, INode>();
        _productionTotals = new DefaultDict<Resource, int>(0);

        var world = owner.World;
        
#region Index initialization
        
        foreach (var node in world.All<INode>())
          Reindex(node);
        

#endregion
        
#region Index synchronization

        var events = world.EventSystem;
        
        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterFullyInitialized, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterDiscarded, owner,
          m => Reindex((INode)m));

        events.ListenTo<Model>(EventSelector.ThingsOfType<INode>(),
          Model.Events.AfterChanged, owner,
          m => Reindex((INode)m));
        
#endregion
      }
      
      private MultiMap<INode, (Resource resource, int amount)> _productionByNode;
      private MultiMap<Resource, INode> _nodesProducing;
      /// <summary>
      /// Created with a default of 0 and moved up and down by Reindex, so each entry is the sum of
      /// the per-node amounts.
      /// </summary>
      private DefaultDict<Resource, int> _productionTotals;

      public IEnumerable<INode> NodesProducing(Resource resource)
      {
        // A resource that no node produces yields an empty sequence instead of null.
        return _nodesProducing.GetValues(resource, required: false) 
               ?? Enumerable.Empty<INode>();
      }
      public int TotalProduction(Resource resource)
      {
        return _productionTotals[resource];
      }
      public bool IsNodeProducing(INode node, Resource resource)
      {
        // An unknown resource gives false.
        return _nodesProducing.GetValues(resource, required: false)?.Contains(node) ?? false;
      }
      
      public void Reindex(INode node)
      {
        // The node's previous contribution is always undone first, so Reindex can run any number
        // of times without double counting.
        if (_productionByNode.ContainsKey(node))
        {
          foreach ((Resource resource, int amount) in _productionByNode[node])
          {
            _productionTotals[resource] -= amount;
            // Each resource appears at most once per node, because entries are built from the
            // aggregated bag, so one removal from the resource's set is enough.
            _nodesProducing[resource].Remove(node);
          }
          
          _productionByNode.RemoveAll(node);
        }
        
        // This check comes after the removal, so a discarded node loses all its entries and its
        // share of the totals.
        if (node.WasDiscarded)
          return;

        // Real products are counted per resource: Food (real), Food (real) and Ore (not real) give
        // {Food: 2}, so the node is listed under Food and the Food total rises by 2.
        var bag = new DefaultDict<Resource, int>(0);
        
        foreach (var product in node.Products)
        {
          if (product.IsReal)
            bag[product.Resource]++;
        }

        foreach (var entry in bag)
        {
          var resource = entry.Key;
          var amount = entry.Value;
          _productionByNode.Add(node, (resource, amount));
          _nodesProducing.Add(resource, node);
          _productionTotals[resource] += amount;
        }
      }
    }
    
#endregion
  }
}
