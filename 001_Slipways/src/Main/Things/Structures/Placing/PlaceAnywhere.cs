/*
 * Placement rule with no restrictions: the mouse position is used unchanged, every location is
 * permitted and no rotation is imposed.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Permissions;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing {
  [Transient]
  public class PlaceAnywhere : Model, IStructurePlacement {
    public Vector2 MouseToActualPosition(Vector2 position, PlannedStructure ps) {
      return position;
    }

    public Permission IsLocationPermitted(Vector2 position, PlannedStructure ps) {
      return Permission.Yes();
    }

    public float? RotationAt(Vector2 position, PlannedStructure structure) {
      return null;
    }
  }
}
