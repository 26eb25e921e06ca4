/*
 * Owns a world's connection kinds and tracks which of them the player may pick. On initialization
 * it adds four kind models to the world and keeps three of them, all but Invisible, in a static
 * list. It filters that list by the unlock registry and selects the first available kind. Unlock
 * changes whose IDs start with "connection." rebuild the filter and move the selection off any
 * kind that is no longer available. Static helpers test whether a connection between two nodes is
 * feasible and list the nodes a source could reach.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.Scripts;
using Slipways.General.Templates.Processors;
using Slipways.General.Localizations;
using Slipways.Main.Things.Connections.Kinds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Unlocks;
using Slipways.General;

namespace Slipways.Main.Things.Connections
{
  public class ConnectionKinds : Model {
    /// <summary>
    /// Static, so every instance shares it and each OnInitialize overwrites it; ForTypedID and the
    /// availability filter see only these three kinds.
    /// </summary>
    static IConnectionKind[] s_all;

    public IConnectionKind Slipway { get; private set; }
    public IConnectionKind EvertedSlipway { get; private set; }
    public IConnectionKind Shiplane { get; private set; }
    public IConnectionKind Invisible { get; private set; }

    public IReadOnlyList<IConnectionKind> AvailableTypes { get; private set; }

    protected override void OnInitialize() {
      Services.Get<ScriptingService>().RegisterPersistentGlobal("connection_kinds", this, this);

      Slipway = World.Add<SlipwayConnection>(new());
      EvertedSlipway = World.Add<EvertedConnection>(new());
      Shiplane = World.Add<SlowshipConnection>(new());
      Invisible = World.Add<InvisibleConnection>(new());

      s_all = new[] { Slipway, Shiplane, EvertedSlipway };
      UpdateAvailable();
      // Indexing element 0 requires at least one of the three kinds to be unlocked;
      // UpdateAvailable has already selected it through SwitchAwayIfInvalid, since Selected starts
      // out null.
      Selected = AvailableTypes[0];

      // Some connections types should only become available after a certain unlock
      World.EventSystem.ListenTo<UnlockRegistry.UnlockChange>(
        EventSelector.ThingsOfType<UnlockRegistry>(), UnlockRegistry.Events.UnlockChanged, this,
        WhenUnlocksChange);
    }

    void WhenUnlocksChange(UnlockRegistry.UnlockChange change) {
      if (change.unlockID.StartsWith("connection.")) {
        UpdateAvailable();
      }
    }

    void UpdateAvailable() {
      UnlockRegistry unlocks = World.Only<UnlockRegistry>();
      AvailableTypes = s_all.Where(c => unlocks.IsUnlocked(c.TypedID)).ToArray();
      SwitchAwayIfInvalid();
      TriggerChange();
    }

    void SwitchAwayIfInvalid() {
      if (!AvailableTypes.Contains(Selected)) {
        SwitchTo(AvailableTypes[0]);
      }
    }

    public IConnectionKind Selected { get; private set; }
    public bool AreMultipleAvailable => AvailableTypes.Count > 1;

    public IConnectionKind NextAfter(IConnectionKind kind) {
      var all = AvailableTypes.ToArray();
      // Wraps around: with available kinds [Slipway, Shiplane], the kind after Shiplane sits at (1
      // + 1) % 2 = 0, which is Slipway.
      int index = (all.IndexOf(kind) + 1) % all.Length;
      return AvailableTypes[index];
    }

    public IConnectionKind SwitchToNext() {
      var newKind = NextAfter(Selected);
      SwitchTo(newKind);
      return newKind;
    }

    public void SwitchTo(IConnectionKind kind) {
      Selected = kind;
      TriggerChange();
    }

    public static bool IsConnectionPossible(IConnectionKind kind, INode source, INode other) {
      var debugConnection = PlannedConnection.SpawnVirtual(kind.World, source, other, kind);
      // The virtual connection serves only to read these checks and is discarded before any
      // return.
      bool feasible = debugConnection.IsInRange
        && debugConnection.IsObstructed == false
        && debugConnection.AlreadyExists == false
        && debugConnection.CrossesFogOfWar == false
        && debugConnection.GlobalCustomRulesCheckOut == true
        && debugConnection.StartCustomRulesCheckOut == true
        && debugConnection.EndCustomRulesCheckOut == true;
      debugConnection.Discard();

      if (feasible == false) {
        return false;
      }

      // Both directions must accept: the source must not ignore the other node, and the other node
      // must not ignore the source.
      bool existingTuruwaConnectivity = source.GetConnectivity(other).status != ConnectivityStatus.IgnoresConnections;
      bool newTuruwaConnectivity = other.GetConnectivity(source).status != ConnectivityStatus.IgnoresConnections;
      return existingTuruwaConnectivity && newTuruwaConnectivity;
    }

    /// <summary>
    /// Evaluated lazily; each yielded node lies within twice the maximum range of the source and
    /// has passed IsConnectionPossible.
    /// </summary>
    public static IEnumerable<INode> DeterminePossibleConnections(IConnectionKind kind, INode source) {
      float radius = kind.MaximumRange(source) * 2f;
      var others = kind.World.Only<NodeIndexer>().Within(source, radius);

      foreach (var other in others) {
        if (IsConnectionPossible(kind, source, other)) {
          yield return other;
        }
      }
    }

    public static RefExpander.ResolvedInfo ConnectionKindReference(string kindId) {
      string typedId = "connection." + kindId;
      var connection = G.World.Only<ConnectionKinds>().ForTypedID(typedId);
      return new()
      {
        shortExplanation = Localization.L("menus.connections.new_type", "a new connection type: *{1}*", Localization.L(typedId)),
        descriptionTitle = Localization.L(typedId),
        fullDescription = connection.LDescription,
      };
    }

    /// <summary>
    /// First throws InvalidOperationException when no kind in the static list has this ID, and that
    /// includes the Invisible kind.
    /// </summary>
    public IConnectionKind ForTypedID(string typedId)
      => s_all.First(ck => ck.TypedID == typedId);
  }
}
