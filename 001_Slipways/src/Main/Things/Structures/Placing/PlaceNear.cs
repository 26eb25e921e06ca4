/*
 * Placement rule that ties a structure to nearby nodes matching a predicate. Candidate nodes are
 * collected at initialization. Each permission check finds the closest candidate within
 * MaximumDistance, records the mouse position and raises a change when the targeted node differs
 * from the last one. A non-optional instance refuses placement, with its complaint, when no node
 * is in range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures.Placing.Views;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing {
  [Transient]
  public class PlaceNear : Model, IStructurePlacement {
    private Func<INode, bool> _rule;
    private List<INode> _nodes;
    private LocalizedString _complaint;
    private string _viewType;
    private Latch<INode> _current = new Latch<INode>(null);

    public IReadOnlyList<INode> Nodes => _nodes;
    public float MaximumDistance { get; private set; }
    public INode CurrentInRange => _current.Value;

    public Vector2 PlacementPosition { get; private set; }

    public bool IsOptional { get; private set; }

    public PlaceNear(Func<INode, bool> rule, float maximumDistance, LocalizedString complaint, string viewType, bool optional = false) {
      _rule = G.Scripting.WrapWithGuard(rule);
      _complaint = complaint;
      _viewType = viewType;
      IsOptional = optional;
      MaximumDistance = maximumDistance;
    }

    protected override void OnInitialize() {
      // The predicate runs once here, so nodes added later are never candidates.
      _nodes = World.All<INode>().Where(_rule).ToList();
    }

    protected override void OnFullyInitialized() {
      // Any other view type string spawns no view.
      if (_viewType == "VPlaceNear") {
        Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnView<VPlaceNear>(this, true);
      } else if (_viewType == "VPlaceNearRay") {
        Services.Get<Meve.Worlds.Views.ViewSystem>().SpawnView<VPlaceNearRay>(this, true);
      }
    }

    public INode FindTargetedNode(Vector2 position) {
      // Picks the nearest node by squared distance, then drops it if the true distance exceeds the
      // maximum. With a maximum of 3, a nearest node at distance 4 gives null even though it is
      // the closest.
      var node = _nodes.MinByOrDefault(n => (n.Position - position).sqrMagnitude);
      if (node != null) {
        if ((node.Position - position).magnitude > MaximumDistance) {
          node = null;
        }
      }

      return node;
    }

    public Vector2 MouseToActualPosition(Vector2 position, PlannedStructure ps) {
      return position;
    }

    public Permission IsLocationPermitted(Vector2 position, PlannedStructure ps) {
      var node = FindTargetedNode(position);
      // Stored for VPlaceNearRay, which reads it every frame to place the end of its ray.
      PlacementPosition = position;
      // The change event fires only when the targeted node differs from the previous check, so
      // listeners such as VPlaceNear react to transitions and not to every mouse move.
      if (_current.WasNot(node)) {
        TriggerChange();
      }

      // An optional rule still tracks the node in range but never blocks placement.
      if (!IsOptional) {
        return node != null ? Permission.Yes() : Permission.No(_complaint);
      }

      return Permission.Yes();
    }

    public float? RotationAt(Vector2 position, PlannedStructure structure) {
      return null;
    }
  }
}
