/*
 * Holds a live ScriptedEvent as a modal operation that cannot be cancelled while the player picks
 * choices. Select passes the choice to the event and acts on the result. A GoTo turns the event
 * into the target ID and a restart reruns its spec; both raise ContentsChanged so the view
 * rebuilds. Any other result finishes the event and discards the operation. The operation also
 * listens for win/loss changes and closes the event once the scenario is complete.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Empires.WinLose;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Events
{
	[Transient, SpawnsView(typeof(VScriptedEventOp))]
	public class ScriptedEventOp : ModalOperation
	{
		public static class Events
		{
			public static readonly Event<ScriptedEvent> ContentsChanged =
				new Event<ScriptedEvent>(nameof(ContentsChanged));
		}

		public ScriptedEvent Event { get; }
		public INode Node => Event.Node;
		public RunEvent RunEventCommand { get; }

		/// <summary>
		/// Set on the first Select and read when the scenario completes, to tell whether the player
		/// made any choice.
		/// </summary>
		private bool _alreadyDidSomething;

		public ScriptedEventOp(ScriptedEvent evt, RunEvent startingCommand) : base(startingCommand)
		{
			Event = evt;
			RunEventCommand = startingCommand;
			// Binding here makes the event's RunCommand point at the command that started this
			// operation.
			Event.BindCommand(startingCommand);
		}

		protected override void OnFullyInitialized()
		{
			World.Only<WinningLosing>().ListenTo(Model.Events.AfterChanged, OnWinLossChanges, this);
			// Called once directly so a scenario that is already complete closes the event at
			// once, without waiting for a change.
			OnWinLossChanges();
		}

		public override bool IsCancellable => false;

		public void Select(ScriptedChoice choice)
		{
			_alreadyDidSomething = true;
			
			ScriptedEventResult result = Event.Select(choice, this);

			if (result is ScriptedEventResult.GoToResult goTo)
			{
				Event.TransformInto(goTo.TargetEventID);
				Trigger(Events.ContentsChanged, Event);
			}
			else if (result == ScriptedEventResult.ShouldRestart)
			{
				Event.SetupFromSpec();
				Trigger(Events.ContentsChanged, Event);
			}
			else
			{
				Event.Finish();
				Discard();
			}
		}

		protected override LocalizedString UIExplanationText => null;

		private void OnWinLossChanges()
		{
			// The WasDiscarded check stops a win/loss change from finishing an event that Select
			// has already finished and discarded.
			if (World.Only<WinningLosing>().IsScenarioComplete && !WasDiscarded)
			{
				if (!_alreadyDidSomething)
				{
					// If the player never chose anything, the run command becomes implicit, and a
					// StartSituation source also becomes reversible and implicit.
					RunEventCommand.MakeImplicit();
					if (Event.SourceCommand is StartSituation startSituation)
						startSituation.MakeReversibleAndImplicit();
				}
				
				Event.Finish();
				Discard();
			}
		}
	}
}
