using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Commands.Restorations;
using Slipways.Main.Costs;
using Slipways.Main.Things.Nodes;
using Slipways.General.Localizations;
using UnityEngine;

namespace Slipways.Main.Commands.Implicit
{
	/// <summary>
	/// Works like a decorator pattern on another ICommand: Presents the wrapped command `wrapped` as implicit and without costs.
	/// Useful for cases where a command from one system is to be used to extend another system.
	/// </summary>
	public class MakeImplicitAndFree : ICommand
	{
		/// <summary>
		/// Only implicitness and costs are overridden; reversibility, restore point and description
		/// all come from the wrapped command.
		/// </summary>
		ICommand _wrapped;
		public MakeImplicitAndFree(ICommand wrapped)
		{
			_wrapped = wrapped;
		}

        public bool IsImplicit => true;

        /// <summary>
        /// Costs are always empty, so the wrapped command's own costs are never charged through
        /// this wrapper.
        /// </summary>
        public IEnumerable<ISingleCost> Costs() => [];
        /// <summary>
        /// Nothing is deferred because there are no costs to defer.
        /// </summary>
        public bool DeferCosts => false;

        public bool IsReversible => _wrapped.IsReversible;
        public bool IsEmergencyReversible => _wrapped.IsEmergencyReversible;
        public IEnumerable<INode> Apply() => _wrapped.Apply();
        public IEnumerable<INode> Revert() => _wrapped.Revert();
        public string CommandString => _wrapped.CommandString;
        public RestorePoint RestorePoint => _wrapped.RestorePoint;
        public ICommand ParentCommand => _wrapped.ParentCommand;
        public Vector2? RelevantLocation => _wrapped.RelevantLocation;
		public LocalizedString UndoDescription => _wrapped.UndoDescription;
        public bool IsQuiet => _wrapped.IsQuiet;
    }
}
