/*
 * Spends one use of a limited unlock as an implicit, undoable command. Apply asks for one use to
 * be revoked and records how many were actually removed. Revert grants back exactly that count, so
 * nothing is returned if nothing was taken.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Slipways.Main.Costs;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Unlocks;

namespace Slipways.Main.Commands.Implicit
{
    public class UseUpLimited : Command
    {
        public string UnlockID { get; }

        public UseUpLimited(World world, string unlockID)
            : base(world)
        {
            UnlockID = unlockID;
        }

        /// <summary>
        /// This holds the amount Revoke reported, for example 1 when a use was taken or 0 when none
        /// was.
        /// </summary>
        private int _actuallyRevoked;

        public override bool IsReversible => true;
        public override bool IsImplicit => true;

        public override IEnumerable<INode> Apply()
        {
            _actuallyRevoked = World.Only<LimitedUnlocks>().Revoke(UnlockID, 1);
            return Enumerable.Empty<INode>();
        }

        public override IEnumerable<INode> Revert()
        {
            // A zero count skips the grant, so Revert never adds uses that Apply did not remove.
            if (_actuallyRevoked > 0)
            {
                World.Only<LimitedUnlocks>().Grant(UnlockID, _actuallyRevoked);
            }
            return Enumerable.Empty<INode>();
        }
    }
}
