/*
 * Placement rule whose three decisions are delegated to a script object. On create, the scripting
 * service wires the script's methods onto a Script instance, and each interface method forwards to
 * the matching delegate.
 */
using System;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Permissions;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Placing {
  [Transient]
  public class ScriptedPlacement : Model, IStructurePlacement {
    private Script _script;
    private object _pyScript;

    public ScriptedPlacement(object pyObject) {
      _pyScript = pyObject;
    }
    
    /// <summary>
    /// The delegates are bound here, so these methods cannot be used until the model has been
    /// created.
    /// </summary>
    protected override void OnCreate() {
      _script = Services.Get<ScriptingService>().SetupMethodAccess(new Script(), _pyScript);
    }

    public Vector2 MouseToActualPosition(Vector2 position, PlannedStructure ps) {
      return _script.adjustPosition(position, ps);
    }

    public Permission IsLocationPermitted(Vector2 position, PlannedStructure ps) {
      return _script.isPermitted(position, ps);
    }

    public float? RotationAt(Vector2 position, PlannedStructure ps) {
      return _script.rotationAt(position, ps);
    }
    
    /// <summary>
    /// The field defaults keep the position unchanged, permit every location and impose no
    /// rotation. SetupMethodAccess may replace them with the script's own methods.
    /// </summary>
    private class Script {
      [OptionalRule]
      public Func<Vector2, PlannedStructure, Vector2> adjustPosition = (v, ps) => v;

      [OptionalRule]
      public Func<Vector2, PlannedStructure, Permission> isPermitted = (v, ps) => Permission.Yes();

      [OptionalRule]
      public Func<Vector2, PlannedStructure, float?> rotationAt = (v, ps) => null;
    }
  }
}
