/*
 * Commands derive from Command, which stores the World they act on and supplies defaults for the
 * optional parts of ICommand: no costs, no deferral, no undo text, and a Revert that throws.
 * CommandExtensions.CashNeeded reads a command's cash figure from its Costs sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Commands.Restorations;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Commands
{
    public abstract class Command : ICommand
    {
        public abstract bool IsReversible { get; }
        public abstract bool IsImplicit { get; }
        public abstract IEnumerable<INode> Apply();
        protected World World { get; }

        public RestorePoint RestorePoint { get; protected set; }

        protected Command(World world)
        {
            World = world;
        }

        public virtual IEnumerable<ISingleCost> Costs()
        {
            yield break;
        }

        public virtual bool DeferCosts => false;

        /// <summary>
        /// Subclasses that report IsReversible must override this; the two messages tell apart a
        /// reversible command lacking its override from one that can never be reverted.
        /// </summary>
        public virtual IEnumerable<INode> Revert()
        {
            if (IsReversible) throw new System.InvalidOperationException("Revert() is unimplemented.");
            throw new System.InvalidOperationException("This command is not reversible.");
        }


        public virtual string CommandString { get { return "<unknown>"; } }

        public virtual bool IsEmergencyReversible => IsReversible;

        public virtual LocalizedString UndoDescription => null;

        public Vector2? RelevantLocation { get; protected set; }

        public ICommand ParentCommand { get; protected set; }

        public virtual bool IsQuiet => false;

    }

    public static class CommandExtensions
    {
        /// <summary>
        /// Takes the first ResourceCost that Costs yields, whatever its resource; LINQ First throws
        /// InvalidOperationException when there is none, as with the default empty Costs.
        /// </summary>
        public static int CashNeeded(this ICommand command)
        {
            return command.Costs().OfType<ResourceCost>().First().Amount;
        }
    }
}
