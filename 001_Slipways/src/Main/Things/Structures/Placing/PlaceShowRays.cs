/*
 * Placement rule that permits any location but records the structure and mouse position on each
 * MouseToActualPosition call, so its view can draw rays from that position. Ray targets come from
 * a supplied resolver, whose list may mix positioned models and plain Vector2 values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Permissions;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Structures.Placing.Views;
using Slipways.Main.Things.Structures.Views;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Slipways.Main.Things.Structures.Placing {
  [Transient]
  [SpawnsView(typeof(VPlacementCustomRays), true)]
  public class PlaceShowRays : Model, IStructurePlacement {
    private PlannedStructure _structure;
    private Vector2 _position;
    private Func<Vector2, PlannedStructure, IList> _rayResolver;

    public Vector2 Position => _position;
    public PlannedStructure PlannedStructure => _structure;

    /// <summary>
    /// False until the first MouseToActualPosition call supplies a structure; after that it follows
    /// whether the planned structure's view shows as valid.
    /// </summary>
    public bool CurrentlyValid => _structure?.View<VPlannedStructure>().ShowsAsValid ?? false;

    public PlaceShowRays(Func<Vector2, PlannedStructure, IList> rayResolver) {
      _rayResolver = rayResolver;
    }

    public IEnumerable<Vector2> GetRayTargets() {
      var all = _rayResolver(_position, _structure);
      // Positioned models come first, then raw vectors, and entries of any other type are ignored.
      // A list holding a node and (1,2), for example, yields the node's position and then (1,2).
      return all.OfType<IPositionedModel>().Select(pm => pm.Position)
        .Concat(all.OfType<Vector2>());
    }

    public Vector2 MouseToActualPosition(Vector2 position, PlannedStructure structure) {
      _structure = structure;
      _position = position;
      return position;
    }

    public Permission IsLocationPermitted(Vector2 position, PlannedStructure structure) {
      return Permission.Yes();
    }

    public float? RotationAt(Vector2 position, PlannedStructure structure) {
      return null;
    }
  }
}
