/*
 * Describes a scenario outcome as a win, loss or warning, built only through the static factories
 * because the constructor is private.
 */
namespace Slipways.Main.Empires.WinLose {
    public class ScenarioResult {
        public ResultKind Kind { get; }
        public string LTitle { get; }
        public string LMessage { get; }
        public string WarningId { get; private set; } = null;

        public bool IsImmediate { get; private set; } = false;

        private ScenarioResult(ResultKind kind, string lTitle, string lMessage) {
            Kind = kind;
            LTitle = lTitle;
            LMessage = lMessage;
        }

        public static ScenarioResult Win(string title, string message) =>
            new ScenarioResult(ResultKind.Win, title, message);

        /// <summary>
        /// Carries an empty title and message, and is the only factory that sets IsImmediate.
        /// </summary>
        public static ScenarioResult ImmediateWin() =>
            new ScenarioResult(ResultKind.Win, "", "") {IsImmediate = true};
        
        public static ScenarioResult Loss(string title, string message) =>
            new ScenarioResult(ResultKind.Loss, title, message);
        
        /// <summary>
        /// Only warnings get a WarningId; the other kinds leave it null.
        /// </summary>
        public static ScenarioResult Warning(string id, string title, string message) =>
            new ScenarioResult(ResultKind.Warning, title, message) {WarningId = id};
        
        
        public enum ResultKind {
            Win, Loss, Warning
        }
    }
}
