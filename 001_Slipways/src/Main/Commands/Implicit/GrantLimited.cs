/*
 * Grants a count of a limited unlock through the world's LimitedUnlocks and revokes the same count
 * on Revert, affecting no nodes.
 */
using Meve.Worlds;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Unlocks;
using System.Collections.Generic;

namespace Slipways.Main.Commands.Implicit
{
	public class GrantLimited : Command
	{
        public string UnlockID { get; }
        /// <summary>
        /// Revert revokes exactly this count, so granting 3 and then undoing removes 3, whatever
        /// the store held before.
        /// </summary>
        public int Count { get; }

        public GrantLimited(World world, string unlockID, int count) : base(world)
		{
			UnlockID = unlockID;
			Count = count;
		}

		public override bool IsReversible => true;
		public override bool IsImplicit => true;

		public override IEnumerable<INode> Apply()
		{
			World.Only<LimitedUnlocks>().Grant(UnlockID, Count);
			return [];
		}

		public override IEnumerable<INode> Revert()
		{
			World.Only<LimitedUnlocks>().Revoke(UnlockID, Count);
			return [];
		}
	}
}
