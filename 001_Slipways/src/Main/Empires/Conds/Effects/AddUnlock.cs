/*
 * A global condition effect that grants an unlock while applied and withdraws it when reverted,
 * through the world's UnlockRegistry with Runtime as the source. A null context, which Globally
 * produces, means a global unlock; Locally ties the unlock to a context string. Apply and Revert
 * pick their branch from the same stored context, so a revert undoes the matching kind of unlock.
 */
using Slipways.Main.Unlocks;

namespace Slipways.Main.Empires.Conds.Effects
{
    public class AddUnlock : IAppliedGlobalEffect
    {
        public string UnlockedThing { get; }
        public string UnlockContext { get; }

        private AddUnlock(string unlockedThing, string unlockContext)
        {
            UnlockedThing = unlockedThing;
            UnlockContext = unlockContext;
        }

        public static AddUnlock Globally(string unlockedThing)
            => new(unlockedThing, null);

        public static AddUnlock Locally(string unlockedThing, string context)
            => new(unlockedThing, context);

        public void Apply(GlobalCondition cond)
        {
            var registry = cond.World.Only<UnlockRegistry>();

            if (UnlockContext == null)
                registry.UnlockGlobally(UnlockedThing,
                    UnlockRegistry.UnlockSource.Runtime);
            else
                registry.UnlockLocally(UnlockedThing, UnlockContext,
                    UnlockRegistry.UnlockSource.Runtime);
        }

        public void Revert(GlobalCondition cond)
        {
            var registry = cond.World.Only<UnlockRegistry>();

            if (UnlockContext == null)
                registry.RemoveGlobalUnlock(UnlockedThing,
                    UnlockRegistry.UnlockSource.Runtime);
            else
                registry.RemoveLocalUnlock(UnlockedThing, UnlockContext,
                    UnlockRegistry.UnlockSource.Runtime);
        }

        /// <summary>
        /// Two instances count as the same effect when both the unlocked thing and the context
        /// match, and two null contexts match each other.
        /// </summary>
        public bool IsSame(IAppliedGlobalEffect other)
            => other is AddUnlock a && UnlockedThing == a.UnlockedThing
                && UnlockContext == a.UnlockContext;
    }
}
