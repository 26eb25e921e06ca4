/*
 * Blocks the endgame while any active condition supporting blocks_endgame returns true from it.
 * The check runs inside G.Scripting.RunGuarded, stops at the first true, and uses the parent's
 * cached support list.
 */
using System;

using Meve.Worlds.Elements;

using Slipways.General;
using Slipways.Main.Endgame;


namespace Slipways.Main.Empires.Conds
{
    public class GlobalConditionsEndgameLock : Element<GlobalConditions>, IBlocksEndgame
    {
        public bool IsBlockingEndgameNow => BlockingConditionExists();

        private bool BlockingConditionExists()
            => G.Scripting.RunGuarded<bool>(() => {
                var supporting = ParentModel.Supporting("blocks_endgame");
                foreach (var c in supporting) {
                    var isBlocking = c.GetMethod<Func<bool>>("blocks_endgame");

                    if (isBlocking())
                        return true;
                }
                return false;
            });
    }
}
