using System.Collections.Generic;
using Slipways.General.Localizations;
using Slipways.Main.States.Interactions;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Commands.Restorations;
using UnityEngine;

namespace Slipways.Main.Commands
{
    /// <summary>
    /// A user-initiated command. If the command succeeds, it will be logged and become undoable if <see cref="IsReversible"/> is true.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Whether the command can be undone.
        /// </summary>
        bool IsReversible { get; }

        /// <summary>
        /// Whether the command can be undone during a probe run.
        /// </summary>
        bool IsEmergencyReversible { get; }

        /// <summary>
        /// Whether the command is implicit. (i.e. due to another command)
        /// </summary>
        bool IsImplicit { get; }

        /// <summary>
        /// Provides the cost of this command to preview. Will be buffered. Do not call until the costs are wanted.
        /// </summary>
        IEnumerable<ISingleCost> Costs();

        /// <summary>
        /// Whether the costs of this command should be evaluated later.
        /// </summary>
        bool DeferCosts { get; }

        /// <summary>
        /// Resolves a command, applying all of the effects.
        /// </summary>
        /// <returns>A list of all nodes whose state has changed due to the command.</returns>
        IEnumerable<INode> Apply();

        /// <summary>
        /// Reverts a command. Should revert all of the effects done in <see cref="Apply"/> and in the same order.
        /// </summary>
        /// <returns>A list of nodes that were reverted due to this command.</returns>
        IEnumerable<INode> Revert();

        /// <summary>
        /// A string summary of the command, to prevent duplicates.
        /// </summary>
        string CommandString { get; }

        /// <summary>
        /// The restore point at which this command is taken, for the Undo Reason.
        /// </summary>
        RestorePoint RestorePoint { get; }
        
        /// <summary>
        /// The command that spawned this command, if there is one, otherwise null.
        /// </summary>
        ICommand ParentCommand { get; }
        
        /// <summary>
        /// The (approximate) relevant location of the command to show in Undo menu. Otherwise null
        /// </summary>
        Vector2? RelevantLocation { get; }
        
        /// <summary>
        /// The description of the command to show in Undo menu.
        /// </summary>
        LocalizedString UndoDescription { get; }
        
        /// <summary>
        /// If the command should appear in undo lists visible to the player.
        /// </summary>
        bool IsQuiet { get; }
    }
}
