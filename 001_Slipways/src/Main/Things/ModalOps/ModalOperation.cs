/*
 * Base for an operation that a starting command opens and that stays pending until a subclass
 * calls Complete or the player cancels. Initializing it attaches a ModalUI whose cancel callback
 * is this operation's Cancel, and it dismisses open UI and tooltips. Complete and Cancel both
 * return early once the operation is completed or discarded, so only the first of them takes
 * effect.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.States;
using Slipways.Main.States.Interactions;

namespace Slipways.Main.Things.ModalOps
{
	[Transient]
	public abstract class ModalOperation : Model, IReportsCost
	{
		public delegate IList <INode> OperationReverter ();
		/// <summary>
		/// Passed to the CompleteModalOp command. It holds two revert callbacks, each returning the
		/// nodes it touched, and the list of nodes the operation changed.
		/// </summary>
		public struct Completion
		{
			[UsedImplicitly]
			public OperationReverter revertFn;
			[UsedImplicitly]
			public OperationReverter emergencyRevertFn;
			public IList <INode> changedNodes;
		}

		protected abstract LocalizedString UIExplanationText { get; }

		public Command StartingCommand { get; }
		private Completion? StoredCompletion { get; set; }

		protected ModalOperation (Command startingCommand) {
			StartingCommand = startingCommand;
		}

		protected override void OnInitialize () {
			this.AddElement (new ModalUI (UIExplanationText, Cancel));
			Trigger (GameState.Events.UIDismissed, this);
			Trigger (GameState.Events.TooltipsDismissed, this);
		}

		public IEnumerable <ISingleCost> GetReportedCosts () => StartingCommand.Costs ();

		public bool IsCompleted => StoredCompletion != null;

		public virtual bool IsCancellable { get; } = true;

		public bool Cancel () {
			if (!IsCancellable)
				return false;

			if (IsCompleted || WasDiscarded)
				return false;

			// The hook can refuse, and then the operation stays open. If it agrees, the starting
			// command is rewound only when history recorded it, and then the operation is
			// discarded.
			var cancelled = WhenCancelled ();

			if (cancelled) {
				// Was it recorded into history?  Rewind to get rid of that.
				if (World.Only <CommandIssuer> ().RecordedCommands.Contains (StartingCommand))
					World.Only <CommandIssuer> ().RevertToBefore (StartingCommand);

				Discard ();
			}

			return cancelled;
		}

		protected void Complete (Completion completion) {
			if (IsCompleted || WasDiscarded)
				return;

			// Costs are captured only for commands that defer them, so in every other case
			// CompleteModalOp receives an empty array.
			ISingleCost[] startingCosts = {};
			if (StartingCommand.DeferCosts) {
				startingCosts = StartingCommand.Costs ().ToArray ();
			}

			World.Only <CommandIssuer> ().Issue (new CompleteModalOp (World, completion, startingCosts));
			StoredCompletion = completion;
			Discard ();
		}

		protected virtual bool WhenCancelled () => IsCancellable;
	}
}
