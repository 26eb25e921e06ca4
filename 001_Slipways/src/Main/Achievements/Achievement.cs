/*
 * Wraps one scripted achievement. The constructor keeps a class name, and OnInitialize turns it
 * into a script object plus a Script table of delegates bound against it. Properties read those
 * delegates and fall back to defaults when an optional one is absent. Saved progress, forfeiture
 * and per-run completion are looked up in the parent AchievementList by AchievementID. Improve and
 * ReactTo are where progress is recorded and triggers are subscribed. Run-scanning achievements
 * are fed past runs through FeedRunFilename and FeedRun instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Modding.Mods;
using Slipways.General.Permissions;
using Slipways.General.Strings;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.RunResults;
using Slipways.Toplevel.Governing;

namespace Slipways.Main.Achievements
{
    [Transient]
    public class Achievement : Element<AchievementList>
    {
        /// <summary>
        /// Named events that carry the achievement as payload: one for a new or improved result,
        /// one for completion within the current run.
        /// </summary>
        public static class Events {
            public static readonly Event<Achievement> NewlyAchievedOrImproved 
                = new Event<Achievement>("NewlyAchievedOrImproved");
            public static readonly Event<Achievement> CompletedForThisRun
                = new Event<Achievement>("CompletedForThisRun");
        }

        /// <summary>
        /// Delegate table filled in OnInitialize. Members without [OptionalRule] are called with no
        /// null check, so the script must supply them. Optional ones may stay null, and the
        /// properties below substitute defaults.
        /// </summary>
        public class Script
        {
            #region Bound stuff
            public Action<Achievement> bind;
            #endregion
            
            #region Visuals and descriptions
            public Func<LocalizedString> label;
            public Func<LocalizedString> description;
            public Func<LocalizedString> kind;
            public Func<string> icon;
            public Func<string, int, string> completionText;
            #endregion
            #region Normal configs
            [OptionalRule]
            public Func<bool> splitToughOnStores;
            [OptionalRule]
            public Func<string> progressText;
            [OptionalRule]
            public Func<bool> difficultyIndependent;
            [OptionalRule]
            public Func<bool> caresAboutKnownSeeds;
            [OptionalRule]
            public Func<IList> limitedToGameModes;
            #endregion
            #region Feeding
            [OptionalRule]
            public Func<RunFilename, bool> feedRunFilename;
            [OptionalRule]
            public Action<RunRecord> feedRunRecord;
            #endregion
            #region Disable stuff
            [OptionalRule]
            public Func<bool> disabledOnOldSaves;
            #endregion
        }

        /// <summary>
        /// GameModes uses this when the script sets no limitedToGameModes, so such achievements can
        /// be earned only in the "standard" mode.
        /// </summary>
        static readonly string[] DefaultGameModes = new[] { "standard" };

        public string AchievementID { get; private set; }

        /// <summary>
        /// These three look up state the parent list keeps under AchievementID, so they only make
        /// sense after OnInitialize has set the ID.
        /// </summary>
        public AchievementSavedState SavedState =>
            ParentModel.SavedState(AchievementID);
        private bool IsForfeited => ParentModel.IsForfeited(AchievementID); 
        public bool WasCompletedThisRun => ParentModel.WasCompletedThisRun(AchievementID); 
        
        private Script _script;

        public LocalizedString Label => _script.label();
        public LocalizedString Description => _script.description();

        private string _achievementClass;
        public object PythonObject { get; private set; }

        public string Kind => _script.kind();
        public string Icon => _script.icon();

        public Achievement(string achievementClass)
        {
            _achievementClass = achievementClass;
        }

        /// <summary>
        /// The order matters. The script object must exist before SetupMethodAccess binds delegates
        /// against it, and bind comes last so it receives an achievement whose ID and delegates are
        /// already set.
        /// </summary>
        protected override void OnInitialize()
        {
            PythonObject = G.Scripting.InstantiateClass(_achievementClass);
            AchievementID = IDFromClass(_achievementClass);
            _script = G.Scripting.SetupMethodAccess(new Script(), PythonObject);
            _script.bind(this);
        }

        /// <summary>
        /// Defaults when the script omits a callback: difficulty-dependent, caring about known
        /// seeds, and no split tough achievement. The extra null-conditional on _script in
        /// DisabledOnOldSaves lets it be read before OnInitialize, which gives false.
        /// </summary>
        public bool IsDifficultyIndependent => _script.difficultyIndependent?.Invoke() ?? false;
        public bool CaresAboutKnownSeeds => _script.caresAboutKnownSeeds?.Invoke() ?? true;
        public bool HasSplitToughAchievementOnStores => _script.splitToughOnStores?.Invoke() ?? false;
        public bool DisabledOnOldSaves => _script?.disabledOnOldSaves?.Invoke() ?? false;
        
        public IEnumerable<string> GameModes {
            get {
                if (_script.limitedToGameModes == null) {
                    return DefaultGameModes;
                }

                // The script's list is cast element by element, so a non-string entry throws
                // InvalidCastException when the result is enumerated.
                return _script.limitedToGameModes().Cast<string>();
            }
        }

        public string GetProgressText() {
            return _script.progressText?.Invoke();
        }

        /// <summary>
        /// The date is formatted yyyy-MM-dd and wrapped in nobr tags so it is not broken across
        /// lines. It is then passed with result.Value to the script's completionText.
        /// </summary>
        public string GetCompletionText(AchievementSavedState.AchievementResult result) {
            string date = result.DateTime.ToString("yyyy-MM-dd");
            date = "<nobr>" + date + "</nobr>";
            return _script.completionText(date, result.Value);
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure supplies the reason: active mods,
        /// then a game mode outside GameModes, then a known seed when CaresAboutKnownSeeds is set.
        /// In the preparation screens forfeiture is never consulted, so a forfeited achievement
        /// still reads as achievable there.
        /// </summary>
        public Permission IsAchievableNow {
            get {
                var gameConfig = World.Only<IGameGovernor>().GameConfig;
                if (World.Only<ModList>().AreAnyModsActive) {
                    return Permission.No(Localization.LS("achievement.ui.not_with_mods"));
                }

                string mode = gameConfig.GameMode;
                if (!GameModes.Any(m => m == mode)) {
                    return Permission.No(Localization.LS("achievement.ui.not_in_this_game_mode"));
                }

                if (CaresAboutKnownSeeds) {
                    if (gameConfig.Sector.KnownSeed) {
                        return Permission.No(Localization.LS("achievement.ui.not_on_known_seed"));
                    }
                }

                if (World.Only<IGameGovernor>().GameContext == GameContext.InPreparationScreens) {
                    return Permission.Yes();
                }

                if (IsForfeited)
                {
                    return Permission.No(Localization.LS("achievement.ui.forfeited"));
                }
                return Permission.Yes();
            }
        }

        public bool IsRunScanningBased 
        {
            get {
                return _script.feedRunFilename != null;
            }
        }

        /// <summary>
        /// Invokes the delegate directly, so it needs a script that defines feedRunFilename;
        /// IsRunScanningBased reports whether one does.
        /// </summary>
        public bool FeedRunFilename(RunFilename filename) {
            return _script.feedRunFilename(filename);
        }

        public void FeedRun(RunRecord record) {
            _script.feedRunRecord?.Invoke(record);
        }

        /// <summary>
        /// Registers the callback with the world's Triggering and passes this achievement as the
        /// owner. Priority defaults to 500.
        /// </summary>
        public void ReactTo(Trigger trigger, Action<Dictionary<string, object>> callback, short priority = 500) 
        {
            World.Only<Triggering>().RespondTo(trigger, callback, this, priority: priority);
        }
        
        /// <summary>
        /// Records progress only while IsAchievableNow allows it. A null difficultyLevel takes the
        /// game's configured difficulty, and sandbox is scored as the first basic level. A level
        /// that is still null, or has a negative Ordinal, drops the value silently.
        /// </summary>
        public void Improve(int newValue, DifficultyLevel difficultyLevel = null)
        {
            if (!IsAchievableNow) {
                return;
            }

            difficultyLevel = difficultyLevel ?? World.Only<IGameGovernor>().GameConfig.Difficulty;
            if (difficultyLevel?.ID == "sandbox") {
                difficultyLevel = DifficultyLevel.BasicLevels[0];
            }
            
            if (difficultyLevel == null || difficultyLevel.Ordinal < 0) 
            {
                return;
            }

            ParentModel.Improve(
                a: this, 
                difficultyLevel: difficultyLevel, 
                newValue: newValue);
        }

        /// <summary>
        /// Strips at most one "a_" prefix and then one "achievement_" prefix from the snake-case
        /// form, in that order. For example, "a_achievement_long_haul" becomes "long_haul", and
        /// "achievement_a_x" becomes "a_x".
        /// </summary>
        public static string IDFromClass(string achievementClass) {
            string thrown = IdentifierStyles.ToSnake(achievementClass);
            if (thrown.StartsWith("a_")) {
                thrown = thrown.Substring(2);
            }
            if (thrown.StartsWith("achievement_")) {
                thrown = thrown.Substring(12);
            }

            return thrown;
        }
    }
}
