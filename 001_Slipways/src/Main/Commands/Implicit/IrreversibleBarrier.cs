/*
 * Changes nothing and reports itself as not reversible; the constructor flag alone decides whether
 * it counts as emergency reversible.
 */
using System.Collections.Generic;
using Meve.Worlds;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class IrreversibleBarrier : Command
	{
        public override bool IsEmergencyReversible { get; }

        public IrreversibleBarrier(World world, bool allowEmergencyRevert = false) : base(world)
		{
			IsEmergencyReversible = allowEmergencyRevert;
		}

		public override bool IsReversible => false;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			return [];
		}

		public override IEnumerable<INode> Revert()
		{
			return [];
		}
    }
}
