/*
 * Previews which nodes a connection of a given kind could reach from an arbitrary point. One
 * CheckingNode is added to the world when this model is created and is discarded along with it.
 * Each query moves that node to the origin and tests a temporary virtual connection to every
 * nearby node. The result list is rebuilt on every call, and listeners are notified through
 * TriggerChange.
 */
using System.Collections.Generic;
using UnityEngine;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Models;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Things.Connections
{
  [Transient]
  public class ConnectionChecker : Model {
    public struct Connection {
      public Vector2 from;
      public INode to;
      public bool invalid;
    }

    public IReadOnlyList<Connection> Connections => _connections;

    public INode CheckNode { get; private set; }
    public float SlipwayRadius { get; private set; }
    public bool NeedsGates { get; private set; }
    public int Channel { get; private set; }

    List<Connection> _connections = new();

    public ConnectionChecker(float slipwayRadius, bool needsGates, int channel) {
      SlipwayRadius = slipwayRadius;
      NeedsGates = needsGates;
      Channel = channel;
    }

    protected override void OnCreate() {
      CheckNode = World.Add(new CheckingNode(Vector2.zero, SlipwayRadius, NeedsGates, Channel));
    }

    protected override void OnDiscard() {
      CheckNode.Discard();
    }

    public IReadOnlyList<Connection> UpdatePossibleConnections(IConnectionKind kind, Vector2 origin) {
      CheckNode.MoveTo(origin);

      // The search area is twice the kind's maximum range, so nodes just beyond reach still show
      // up, flagged invalid by IsInRange; e.g. a range of 5 searches within 10.
      float radius = kind.MaximumRange(CheckNode) * 2f;
      var others = World.Only<NodeIndexer>().Within(CheckNode, radius);

      _connections.Clear();

      foreach (var other in others) {
        var connection = PlannedConnection.SpawnVirtual(World, CheckNode, other, kind);
        // Nodes that ignore connections from the check node are left out entirely, while
        // candidates that fail a check stay in the list marked invalid.
        if (other.GetConnectivity(CheckNode).status != ConnectivityStatus.IgnoresConnections) {
          bool invalid =
            connection.IsInRange == false
            || connection.IsObstructed
            || connection.CrossesFogOfWar
            || connection.GlobalCustomRulesCheckOut == false
            || connection.StartCustomRulesCheckOut == false
            || connection.EndCustomRulesCheckOut == false;
          _connections.Add(new() { from = origin, to = other, invalid = invalid });
        }

        connection.Discard();
      }

      TriggerChange();

      // The same list object is cleared on the next call, so callers holding it will see its
      // contents change.
      return _connections;
    }
  }
}
