/*
 * Runs game commands through one reentrant queue, records them in a history list, and reverts them
 * for undo. Issue drains its queue in batches. Each command is recorded, its costs become PayCost
 * commands held in a separate list, and then it is applied. After each batch, non-quiet changes
 * make the empire react to the influenced nodes. The held-back costs then run as the next batch,
 * and only after that do commands deferred with IssueAfterCurrentBatch run. Undo reverts history
 * back to the last explicit command and keeps that command in a redo buffer, which redo re-issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.General.Permissions;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Commands.Views;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Scripts;
using Slipways.Main.States;
using Slipways.Main.Things.Nodes;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Commands
{
    /// <summary>
    /// A model that issues in-game commands, keeps track of command history and undos them when requested.
    /// </summary>
    [SpawnsView(typeof(VUndoGlitch), isMainView = false)]
    public class CommandIssuer : Model
    {
        /// <summary>
        /// History in application order; child commands are inserted next to their parent rather
        /// than appended, see RecordCommand.
        /// </summary>
        private List<ICommand> _commands = new List<ICommand>();
        /// <summary>
        /// Undone explicit commands, most recent undo first; Issue drops the head when it is
        /// re-issued and clears the buffer when another explicit command runs.
        /// </summary>
        private List<ICommand> _redoBuffer = new List<ICommand>();

        /// <summary>
        /// Incremented by every Issue that passes the game-state check and by every RevertToBefore;
        /// RunWithIntegrityCheck compares it.
        /// </summary>
        private volatile int _changeCounter;

        // updated during command issuing
        private List<ICommand> _issueQueue = new List<ICommand>();
        /// <summary>
        /// Commands from IssueAfterCurrentBatch; they run only once both the issue queue and the
        /// cost queue are empty, and the finally block in Issue does not clear them.
        /// </summary>
        private List<ICommand> _delayedQueue = new List<ICommand>();
        /// <summary>
        /// PayCost commands made from command costs, queued as their own batch after the batch that
        /// produced them.
        /// </summary>
        private List<ICommand> _delayedCosts = new List<ICommand>();
        /// <summary>
        /// True while the outermost Issue is draining; nested Issue calls then only enqueue.
        /// </summary>
        private bool _commandExecuting;
        /// <summary>
        /// True during RevertToBefore; while set, Issue throws and ReexamineNode records instead of
        /// issuing.
        /// </summary>
        private bool _commandsReverting;
        /// <summary>
        /// Run once and then cleared after the next RevertToBefore that completes without an
        /// exception.
        /// </summary>
        private List<Action> _afterRevertCallbacks = new List<Action>();

        private Empire Empire => World.Only<Empire>();

        protected override void OnInitialize()
        {
            // Exposes this issuer to scripts under the global name commands.
            Services.Get<ScriptingService>().RegisterPersistentGlobal("commands", this, this);
        }

        /// <summary>
        /// The newest explicit command is the point an undo returns to, because reverting it also
        /// reverts the implicit commands recorded after it; null when history holds only implicit
        /// commands.
        /// </summary>
        public ICommand LastExplicitCommand => _commands.LastOrDefault(c => !c.IsImplicit);
        public ICommand UndoCheckpoint => LastExplicitCommand;
        public bool IsReverting => _commandsReverting;
        /// <summary>
        /// Ignores the delayed queue; AreAllQueuesEmpty includes it.
        /// </summary>
        public bool IsCommandQueueEmpty => _issueQueue.Count == 0 && _delayedCosts.Count == 0;
        public bool AreAllQueuesEmpty => _issueQueue.Count == 0 && _delayedCosts.Count == 0 && _delayedQueue.Count == 0;

        /// <summary>
        /// Returns commands in the same order they were issued (first -> last).
        /// </summary>
        public IEnumerable<ICommand> RecordedCommands => _commands;
        public int CommandCount => _commands.Count;

        /// <summary>
        /// Refuses when there is no explicit command to undo, or when the checkpoint or any command
        /// after it cannot be reverted; the second message names the checkpoint's undo description.
        /// </summary>
        public Permission IsUndoAllowed()
        {
            if (UndoCheckpoint is null)
            {
                return Permission.No(LS("menus.undo.disabled.no_action"));
            }

            if (!CanRevertBefore(UndoCheckpoint))
            {
                return Permission.No(LS("menus.undo.disabled.hidden_info", null, UndoCheckpoint.UndoDescription));
            }

            return Permission.Yes();
        }

        /// <summary>
        /// Walks history from newest to oldest, so every command from the end down to and including
        /// the target must be reversible, or emergency-reversible while the game state allows
        /// emergency reverts. Example: in [A, B, Barrier, C] with an irreversible barrier, the
        /// result is true for C and false for B, because the barrier is met first.
        /// </summary>
        public bool CanRevertBefore(ICommand targetCommand)
        {
            var emergencyOk = GameState.Current.EmergencyRevertsAllowed();
            for (int i = _commands.Count - 1; i >= 0; i--)
            {
                var c = _commands[i];
                if (!c.IsReversible && !(emergencyOk && c.IsEmergencyReversible))
                {
                    return false;
                }

                if (ReferenceEquals(c, targetCommand))
                {
                    return true;
                }
            }

            // Reached only when the target is absent and every command was reversible; an
            // irreversible command met earlier returns false instead.
            throw new InvalidOperationException($"Command {targetCommand} is not part of the command history.");
        }

        public bool HasQueued<TCommand>() where TCommand : ICommand
        {
            return _issueQueue.Any(c => c is TCommand) || _delayedQueue.Any(c => c is TCommand);
        }

        /// <summary>
        /// Retrieves a value that ticks up everytime a change is made.
        /// </summary>
        public int GetChangeCounter()
        {
            return _changeCounter;
        }

        /// <summary>
        /// Executes an action while guarding against modifications happening concurrently.
        /// </summary>
        public bool RunWithIntegrityCheck(Action action)
        {
            // The result is false if the action issued or reverted anything, since both bump the
            // counter.
            var valueBefore = _changeCounter;

            action();

            return _changeCounter == valueBefore;
        }

        /// <summary>
        /// Returns false only when the game state stops an explicit command; a call made while
        /// another Issue is draining just enqueues and returns true before the command has run.
        /// </summary>
        public bool Issue(ICommand command)
        {
            if (_commandsReverting)
            {
                throw new InvalidOperationException("A new command issued while a revert operation is in progress - that's not gonna work.");
            }

            if (!command.IsImplicit && GameState.Current.ReactToCommand(command) == CommandReaction.Stop)
            {
                return false;
            }
            
            _changeCounter++;
            _issueQueue.Add(command);

            if (!_commandExecuting)
            {
                // Only the outermost call drains; commands issued from Apply, triggers or
                // reactions land in the same queue and are handled by this loop.
                _commandExecuting = true;
                try
                {
                    var empire = World.Only<Empire>();

                    while (_issueQueue.Count > 0)
                    {
                        // Collects nodes changed by the whole batch so the empire reacts once per
                        // batch rather than once per command.
                        var batchThingChanges = new HashSet<INode>();
                        // Stays true only if every command in the batch is quiet, in which case no
                        // reaction runs.
                        bool final = true;
                        
                        while (_issueQueue.Count > 0)
                        {
                            command = _issueQueue[0];
                            _issueQueue.RemoveAt(0);
                            
                            // Recorded first, so history already holds the command when triggers
                            // and Apply run and when queued child commands look up their parent.
                            RecordCommand(command);

                            if (!command.IsImplicit)
                            {
                                World.Only<Triggering>().Activate(Slipways.Main.Empires.Triggers.Trigger.BeforeExplicitAction, "command", command);
                            }
                            
                            IEnumerable<INode> thingChanges;
                            // Costs are paid later as PayCost commands after the current batch,
                            // not now; commands with DeferCosts skip this step.
                            if (!command.DeferCosts)
                            {
                                var costCommands = command.Costs()
                                    .Select(cost => new PayCost(World, cost));
                                _delayedCosts.AddRange(costCommands);
                            }

                            thingChanges = command.Apply();

                            batchThingChanges.UnionWith(thingChanges);

                            if (!command.IsQuiet)
                            {
                                final = false;
                            }

                            // Re-issuing the head of the redo buffer, as AttemptRedo does,
                            // consumes it; any other explicit command invalidates the whole redo
                            // buffer.
                            if (ReferenceEquals(command, _redoBuffer.FirstOrDefault()))
                            {
                                _redoBuffer.PopFirst();
                            }
                            else if (!command?.IsImplicit ?? false)
                            {
                                _redoBuffer.Clear();
                            }
                        }

                        if (!final)
                        {
                            var influencedThings = Empire.Reachability.InfluencedNodes(batchThingChanges);
                            empire.React(influencedThings);
                        }

                        // When a batch ends, pending costs form the next batch; the delayed queue
                        // moves in only when no costs are pending, so costs raised by a batch are
                        // paid before delayed commands run.
                        if (_issueQueue.Count == 0)
                        {
                            if (_delayedCosts.Count > 0)
                            {
                                _issueQueue.AddRange(_delayedCosts);
                                _delayedCosts.Clear();
                            }
                            else if (_delayedQueue.Count > 0)
                            {
                                _issueQueue.AddRange(_delayedQueue);
                                _delayedQueue.Clear();
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even when a command throws, so a later Issue starts a fresh drain; the
                    // delayed queue is kept.
                    _commandExecuting = false;

                    // clean up in case issuing was aborted due to an exception.
                    _issueQueue.Clear();
                    _delayedCosts.Clear();
                }

                // Reached only when draining finished without an exception.
                TriggerChange();

                Trigger(Events.CommandCompleted, this);
            }

            return true;
        }
        
        /// <summary>
        /// During a drain the command waits until the current batch and its costs are done;
        /// otherwise it is issued at once.
        /// </summary>
        public void IssueAfterCurrentBatch(ICommand command)
        {
            if (_commandExecuting)
            {
                _delayedQueue.Add(command);
            }
            else
            {
                Issue(command);
            }
        }
        
        /// <summary>
        /// Adds a command to the command history, injecting it so that it lines up with any parent command
        /// regardless of how late its issued.
        /// </summary>
        private void RecordCommand(ICommand command)
        {
            var parent = command.ParentCommand;
            if (parent is null)
            {
                _commands.Add(command);
                return;
            }

            // go back from the end until you find the parent, remember point visited prior.
            var index = _commands.Count;
            // index ends as the position of the oldest explicit command after the parent, or the
            // end of history if there is none. Example: for history [P, i1, E1, i2, E2] and a
            // child of P, E2 sets 4, E1 sets 2 and P stops the walk, so the child lands at 2,
            // after i1 and before E1. If the parent is absent, the walk covers all history.
            for (var i = _commands.Count - 1; i >= 0 ; i--)
            {
                var c = _commands[i];
                if (ReferenceEquals(c, parent))
                {
                    break;
                }
                
                if (!c.IsImplicit)
                {
                    index = i;
                }
            }
            
            // the order for consecutive implicit commands doesn't matter.
            _commands.Insert(index, command);
        }

        /// <summary>
        /// Pops and reverts commands from the end of history until the target itself has been
        /// reverted; Issue throws if it is called meanwhile.
        /// </summary>
        public void RevertToBefore(ICommand targetCmd)
        {
            if (!CanRevertBefore(targetCmd))
            {
                throw new InvalidOperationException("Cannot revert to this command, there are irreversible commands in between.");
            }

            _changeCounter++;
            _commandsReverting = true;

            // Stays -1 until the target is popped, so the loop cannot stop early; after that it is
            // the history length that marks completion.
            var targetCount = -1;
            try
            {
                var empire = World.Only<Empire>();

                // The condition checks length rather than whether the target was reached, so
                // BackwardNodeChange entries appended by ReexamineNode during the revert are
                // popped and reverted too.
                do
                {
                    var command = _commands.PopLast();
                    if (ReferenceEquals(command, targetCmd))
                    {
                        targetCount = _commands.Count;
                    }

                    if (!command.IsQuiet)
                    {
                        var thingInfluence = command.Revert().ToSet();

                        var influencedThings = Empire.Reachability.InfluencedNodes(thingInfluence);
                        empire.ReactToReversion(influencedThings);
                    }
                    else
                    {
                        command.Revert();
                    }
                    // Brings back routes and lifetime qualities the command stored, after the
                    // command's own revert.
                    command.RestorePoint?.RestoreEverything();
                } while (_commands.Count != targetCount);

                TriggerChange();
            }
            finally
            {
                _commandsReverting = false;
            }

            // Callbacks run after the flag is cleared, so they may issue commands; they are
            // skipped if reverting threw.
            foreach (var callback in _afterRevertCallbacks)
            {
                callback();
            }
            _afterRevertCallbacks.Clear();
        }

        /// <summary>
        /// Reverts the last explicit command together with the implicit commands recorded after it,
        /// then puts it at the front of the redo buffer.
        /// </summary>
        public bool AttemptUndo(UndoType type = UndoType.Manual)
        {
            if (GameState.Current.ShouldBePrevented(PreventableAction.Undo))
            {
                return false;
            }

            var checkpoint = UndoCheckpoint;

            if (checkpoint is not null && CanRevertBefore(checkpoint))
            {
                Trigger(Events.UndoStarted, new UndoData { command = checkpoint, type = type });
                
                RevertToBefore(checkpoint);

                Trigger(Events.UndoPerformed, type);
                
                // Front insertion keeps the most recently undone command first, so redo replays
                // undos in reverse order.
                _redoBuffer.Insert(0, checkpoint);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-issues the same command object, and Issue then drops it from the buffer by reference;
        /// returns true whenever the buffer was non-empty.
        /// </summary>
        public bool AttemptRedo()
        {
            if (_redoBuffer.Count == 0)
            {
                return false;
            }

            var command = _redoBuffer.First();

            Issue(command);

            return true;
        }

        /// <summary>
        /// While reverting, a BackwardNodeChange is appended to history without being applied, and
        /// the revert loop then pops and reverts it; otherwise a ForwardNodeChange is issued
        /// normally.
        /// </summary>
        public void ReexamineNode(INode node)
        {
            if (_commandsReverting)
            {
                _commands.Add(new BackwardNodeChange(World, node));
            }
            else
            {
                Issue(new ForwardNodeChange(World, node));
            }
        }

        /// <summary>
        /// Returns the command even when the game state declined it or it is still queued behind a
        /// running drain.
        /// </summary>
        public ICommand IssueScriptedConsequence(object pythonCommand)
        {
            var command = new ScriptedConsequence(World, pythonCommand);
            this.Issue(command);
            return command;
        }
        
        /// <summary>
        /// Both barrier methods issue and return an IrreversibleBarrier; they differ only in the
        /// boolean passed to it.
        /// </summary>
        public ICommand MakeIrreversible()
        {
            var command = new IrreversibleBarrier(World, false);
            this.Issue(command);
            return command;
        }

        public ICommand MakeIrreversibleExceptEmergency()
        {
            var command = new IrreversibleBarrier(World, true);
            this.Issue(command);
            return command;
        }

        /// <summary>
        /// Wraps the callback in guarded script execution and defers it until the end of the next
        /// RevertToBefore.
        /// </summary>
        public void OnceFullyReverted(Action callback)
        {
            Action a = () => G.Scripting.RunGuarded(callback);
            _afterRevertCallbacks.Add(a);
        }

        /// <summary>
        /// Payload of UndoStarted: the checkpoint being undone and how the undo was requested.
        /// </summary>
        public struct UndoData
        {
            public ICommand command;
            public UndoType type;
        }

        public static class Events
        {
            /// Any command was issued, or commands performed through <see cref="CommandIssuer"/> finished.
            public static readonly Event<CommandIssuer> CommandCompleted = new(nameof(CommandCompleted));
            public static readonly Event<UndoData> UndoStarted = new(nameof(UndoStarted));
            public static readonly Event<UndoType> UndoPerformed = new(nameof(UndoPerformed));
        }
    }
}
