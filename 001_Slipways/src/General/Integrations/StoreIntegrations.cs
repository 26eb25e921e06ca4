/*
 * Extension helpers that turn a game achievement into store unlocks, and a wrapper that logs
 * exceptions from store calls instead of letting them escape. UnlockAchievement takes the saved
 * result from the last basic difficulty level that has one. When the achievement is split on
 * stores and that level's ordinal is 3 or more, it also unlocks the "_tough" store achievement.
 * The normal one is unlocked next, and each is skipped if the store already reports it unlocked.
 */
namespace Slipways.General.Integrations
{
    using System;
    using System.Linq;
    using Main.Achievements;
    using Main.Empires;
    using UnityEngine;

    public static class StoreIntegrations
    {
        public struct AchievementState
        {
            public Achievement achievement;
            public bool unlockedNormal;
            public bool unlockedTough;
        }

        public static void UnlockAchievement(this IStoreIntegration srv, Achievement a)
        {
            // With no saved state there is nothing to read a level from, so the call is only
            // logged.
            if (a.SavedState == null)
            {
                Debug.LogWarning("Requested unlock of achievement with no saved state: " + a.AchievementID);
                return;
            }

            AchievementSavedState.AchievementResult result = null;
            // Walks BasicLevels from last to first and keeps the first level that has a result.
            foreach (var level in DifficultyLevel.BasicLevels.AsEnumerable().Reverse())
            {
                var result2 = a.SavedState.ResultOn(level);
                if (result2 != null)
                {
                    result = result2;
                    break;
                }
            }

            if (result == null)
            {
                Debug.LogWarning("Requested unlock of achievement with no unlock result: " + a.AchievementID);
                return;
            }

            // The tough variant is considered only for split achievements earned at a level whose
            // ordinal is 3 or higher.
            if (a.HasSplitToughAchievementOnStores
                && result.Level.Ordinal >= 3)
            {
                string storeIdTough = StoreAchievementId(a, tough: true);
                if (!srv.GetAchievementState(storeIdTough))
                {
                    srv.UnlockAchievement(storeIdTough);
                }
            }

            {
                // in all cases unlock the regular achievement if not already done so
                string storeIdNormal = StoreAchievementId(a, tough: false);
                // Reached whenever a result exists, so a tough unlock is always paired with the
                // normal one.
                if (!srv.GetAchievementState(storeIdNormal))
                {
                    srv.UnlockAchievement(StoreAchievementId(a, tough: false));
                }
            }
        }
        
        /// <summary>
        /// For example, ID "scout" gives "scout" normally and "scout_tough" for the tough variant.
        /// </summary>
        public static string StoreAchievementId(Achievement a, bool tough)
        {
            string id = a.AchievementID;
            if (tough) id += "_tough";
            return id;
        }

        /// <summary>
        /// Catches every exception from the action and logs both the message and the exception. The
        /// caller continues as if the action had returned.
        /// </summary>
        public static void WarnOnFailure(string operationName, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to " + operationName + ": " + e.Message);
                Debug.LogWarning(e);
            }
        }
    }
}
