/*
 * Binds a node to a scripted game event by its id. Start asks the GameEvents service to begin the
 * event and, when an event comes back, subscribes to its Finished notification. If that event ends
 * as Resolved, a ResolveSituation command is issued for this situation.
 */
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires;
using Slipways.Main.Events;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Things.Situations {
  public class ScriptedSituation : Element<INode> {
    [Saved]
    private string _eventId;

    public INode Node => ParentModel;
    public string EventID => _eventId;
    /// <summary>
    /// Decided only by the id's suffix, so an id such as "x_reversible" yields true.
    /// </summary>
    public bool IsEventReversible => EventID.EndsWith("_reversible");

    private ScriptedSituation() { }

    public ScriptedSituation(string eventId) {
      _eventId = eventId;
    }

    public bool Start(StartSituation startingCommand) {
      var evt = World.Only<GameEvents>().Start(Node, _eventId, startingCommand);
      // A null event means nothing started, so false is returned and no listener is attached.
      if (evt == null) return false;
      evt.ListenTo(ScriptedEvent.Events.Finished, WhenEventFinishes);
      return true;
    }

    private void WhenEventFinishes(ScriptedEvent evt) {
      if (evt.CurrentResult == ScriptedEventResult.Resolved) {
        World.Only<CommandIssuer>().Issue(new ResolveSituation(World, this));
      }
    }
  }
}
