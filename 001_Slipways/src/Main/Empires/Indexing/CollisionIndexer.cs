/*
 * Answers whether a shape or a point overlaps any obstruction in the empire's world, using one
 * collision index over every IObstruction. The nested auto-index fills that index from the world
 * when OnInitialize runs. It then follows model events: obstructions are added once fully
 * initialized, removed when discarded and rebucketed when their shape changes. Queries read only
 * from that index, so OnInitialize must have run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Events;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Obstructions;
using UnityEngine;

namespace Slipways.Main.Empires.Indexing
{
  public class CollisionIndexer : Meve.Worlds.Elements.Element<Empire>
  {
    private CollisionAutoIndex _obstructions;
    
    public CollisionIndex<IObstruction> Index => _obstructions.Index;

    protected override void OnInitialize()
    {
      _obstructions = new CollisionAutoIndex(this);
    }

    public IEnumerable<IObstruction> FindCollidingObstructions(CollidingShape shape,
      Func<IObstruction, bool> filterFn = null)
    {
      // A null filterFn is never passed on; without a filter the unfiltered overload is called.
      return filterFn == null 
        ? _obstructions.Index.FindAllCollisions(shape) 
        : _obstructions.Index.FindAllCollisions(shape, filterFn);
    }

    public bool IsObstructed(CollidingShape shape)
    {
      return FindCollidingObstructions(shape).Any();
    }
    
    public bool IsObstructed(Vector2 point)
    {
      // A point is tested as a circle of radius 0.0001, so the same shape-based collision query
      // serves both overloads.
      return FindCollidingObstructions(new CollidingCircle(point, 0.0001f)).Any();
    }
    
#region Internal Representations

    private class CollisionAutoIndex
    {
      public CollisionIndex<IObstruction> Index => _index;
      
      private CollisionIndex<IObstruction> _index;
      
      public CollisionAutoIndex(CollisionIndexer owner)
      {
        var world = owner.World;
        
#region Index initialization

        _index = new CollisionIndex<IObstruction>(13f, ObstructionToShape);
        
        // Obstructions already in the world are loaded here, and later ones arrive through the
        // listeners below.
        _index.AddAll(world.All<IObstruction>());

#endregion
        
#region Index synchronization

        var events = world.EventSystem;
        
        events.ListenTo<Meve.Worlds.Models.Model>(EventSelector.ThingsOfType<IObstruction>(),
          Meve.Worlds.Models.Model.Events.AfterFullyInitialized, owner,
          m => _index.Add((IObstruction)m));

        events.ListenTo<Meve.Worlds.Models.Model>(EventSelector.ThingsOfType<IObstruction>(),
          Meve.Worlds.Models.Model.Events.AfterDiscarded, owner,
          m => _index.Remove((IObstruction)m));
        
        // A shape change rebuckets the existing entry rather than removing it and adding it back.
        events.ListenTo<IObstruction>(EventSelector.ThingsOfType<IObstruction>(),
          CollidingShape.Events.ShapeChanged, owner, 
          o => _index.Rebucket(o));
        
#endregion
      }

      private static CollidingShape ObstructionToShape(IObstruction o) => o.Shape;
    }
    
#endregion
  }
}
