namespace Slipways.Main.Events
{
    /// <summary>
    /// Results are compared by reference, so the shared instances below act as the fixed states.
    /// </summary>
    public class ScriptedEventResult
    {
        public static readonly ScriptedEventResult Prepared = new ScriptedEventResult();
        public static readonly ScriptedEventResult Resolved = new ScriptedEventResult();
        public static readonly ScriptedEventResult ShouldRestart = new ScriptedEventResult();

        /// <summary>
        /// A new instance each time, because it carries the target ID; test it with a type check,
        /// not equality.
        /// </summary>
        public static GoToResult GoTo(string eventID)
        {
            return new GoToResult(eventID);
        }

        /// <summary>
        /// A GoTo means the blocks to drawn may be completely different.
        /// This may also imply some state transferring between events.
        /// </summary>
        public class GoToResult : ScriptedEventResult
        {
            public string TargetEventID { get; }

            public GoToResult(string targetEventID)
            {
                TargetEventID = targetEventID;
            }
        }

        /// <summary>
        /// Not Prepared, so Select leaves it unchanged and the operation finishes.
        /// </summary>
        public static readonly ScriptedEventResult LeftUnresolved = new ScriptedEventResult();
    }
}
