/*
 * Records the end of a modal operation as an implicit command. Its costs are the ones deferred
 * from the operation, and Apply only reports the nodes the operation already changed. Reversal is
 * handed to the completion's functions.
 */
using System.Collections.Generic;
using Slipways.Main.Costs;
using Slipways.Main.Things.Maps;
using Slipways.Main.Things.ModalOps;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class CompleteModalOp : Command
    {
		private ModalOperation.Completion Completion { get; }
        private ISingleCost[] DeferredCosts { get; }

        public CompleteModalOp(Meve.Worlds.World world,
			ModalOperation.Completion completion, ISingleCost[]/* from op*/ costs) : base(world)
		{
			Completion = completion;
			DeferredCosts = costs;
		}

		public override IEnumerable<ISingleCost> Costs()
		{
			return DeferredCosts;
		}

		/// <summary>
		/// Emergency undo needs either function, while normal undo needs revertFn. Revert uses
		/// revertFn if present and falls back to emergencyRevertFn otherwise.
		/// </summary>
		public override bool IsEmergencyReversible =>
			Completion.revertFn != null || Completion.emergencyRevertFn != null;
		public override bool IsReversible => Completion.revertFn != null;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			return Completion.changedNodes;
		}

		public override IEnumerable<INode> Revert()
		{
			return (Completion.revertFn ?? Completion.emergencyRevertFn)();
		}

    }
}
