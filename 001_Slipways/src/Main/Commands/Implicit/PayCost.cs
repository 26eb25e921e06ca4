/*
 * Pays a single cost from the empire on Apply and returns it on Revert. Both methods are
 * iterators, so the payment or refund happens only when the result is enumerated.
 */
using System.Collections.Generic;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Meve.Worlds;
using Slipways.Main.Things.Nodes;

namespace Slipways.Main.Commands.Implicit
{
    public class PayCost : Command
	{
		public ISingleCost Cost { get; private set; }

		public PayCost(World world, ISingleCost cost) : base(world)
		{
			Cost = cost;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			Cost.Pay(World.Only<Empire>());
			yield break;
		}

		public override IEnumerable<INode> Revert()
		{
			Cost.Return(World.Only<Empire>());
			yield break;
		}
	}
}
