/*
 * Defines the two ways an achievement's result can be judged: its saved result on any basic
 * difficulty, or only its result on the tough difficulty. Each filter supplies an ID, a localized
 * label built from that ID, the result to show and whether to show progress. The shared All array
 * is the fixed list that the filter editor offers and searches by ID.
 */
using Slipways.General.Localizations;
using Slipways.Main.Achievements;
using Slipways.Main.Empires;
using Slipways.Toplevel.Governing;
using System;
using System.Linq;

namespace Slipways.Main.RunResults.RunViewing.Filtering
{
    public abstract class AchievementFilter
    {
        public static readonly AchievementFilter[] All = new AchievementFilter[] 
        {
            new AchievementsAnyDifficulty(),
            new AchievementsToughOnly(),
        };

        public class AchievementsAnyDifficulty : AchievementFilter
        {
            public override string ID => "any_difficulty";

            public override AchievementSavedState.AchievementResult ShownResult(Achievement target)
            {
                // Walks BasicLevels from last to first and returns the first saved result it
                // finds. A null SavedState, or no result on any level, gives null.
                foreach (var level in DifficultyLevel.BasicLevels.Reverse())
                {
                    var result = target.SavedState?.ResultOn(level);
                    if (result != null) return result;
                }
                return null;
            }

            public override bool ShowProgress(Achievement target)
            {
                return true;
            }
        }

        public class AchievementsToughOnly : AchievementFilter
        {
            static readonly DifficultyLevel Tough = new DifficultyLevel("tough");

            public override string ID => "tough_only";

            public override AchievementSavedState.AchievementResult ShownResult(Achievement target)
            {
                return target.SavedState?.ResultOn(Tough);
            }

            public override bool ShowProgress(Achievement target)
            {
                // Progress is shown only while the current game's configured difficulty has
                // ordinal 3 or more.
                return target.World.Only<IGameGovernor>().GameConfig.Difficulty.Ordinal >= 3;
            }
        }

        public abstract string ID { get; }
        /// <summary>
        /// The label key is "achievement.condition." plus the ID, for example
        /// "achievement.condition.tough_only".
        /// </summary>
        public LocalizedString LSLabel => Localization.LS("achievement.condition." + ID);

        public abstract AchievementSavedState.AchievementResult ShownResult(Achievement target);
        public abstract bool ShowProgress(Achievement target);
    }
}
