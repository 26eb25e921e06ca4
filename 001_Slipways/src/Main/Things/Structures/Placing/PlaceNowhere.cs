/*
 * Placement rule that refuses every location with the reason given at construction. The mouse
 * position passes through unchanged and no rotation is imposed.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Permissions;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing {
  [Transient]
  public class PlaceNowhere : Model, IStructurePlacement {
    private Reason _reason;

    public PlaceNowhere(Reason reason) {
      _reason = reason;
    }

    public Vector2 MouseToActualPosition(Vector2 position, PlannedStructure ps) {
      return position;
    }

    public Permission IsLocationPermitted(Vector2 position, PlannedStructure ps) {
      return Permission.No(_reason);
    }

    public float? RotationAt(Vector2 position, PlannedStructure structure) {
      return null;
    }
  }
}
