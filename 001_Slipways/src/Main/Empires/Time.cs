using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Constants;

namespace Slipways.Main.Empires {
    /// <summary>
    /// Each turn is one year of MonthsPerYear months; Date.Turn counts years, so StartDate.Turn is
    /// the starting year.
    /// </summary>
    public class Time : Element<Empire> {
        /// <summary>
        /// The date to start on. Relevant at start and upon restarting.
        /// Publicly visible because it's a relatively immutable value, and because the game over screen uses it.
        /// </summary>
        [Saved]
        public GameDate StartDate { get; private set; }

        /// <summary>
        /// The current date. Not visible to modding API.
        /// </summary>
        [Saved]
        public GameDate Date { get; private set; }

        /// <summary>
        /// The turn number, starting at zero.
        /// </summary>
        public int NormalizedTurn => (Date.Turn - StartDate.Turn);

        /// <summary>
        /// Example: with 12 months per year, two turns after start in month 3 gives 2 * 12 + 3 =
        /// 27.
        /// </summary>
        public int MonthsSinceStart => (Date.Turn - StartDate.Turn) * MonthsPerYear + Date.Month;

        public int MonthsPerYear => G.Constants.Int("time.months_per_year", 12);

        /// <summary>
        /// The number of months until the end of the current turn.
        /// Useful in scripting things that agents do, which take one turn. 
        /// </summary>
        public int MonthsUntilEndOfTurn => MonthsPerYear - Date.Month;
        
        /// <summary>
        /// Date starts equal to StartDate, so NormalizedTurn and MonthsSinceStart both begin at
        /// zero.
        /// </summary>
        protected override void OnCreate() {
            StartDate = new GameDate(this, World.Only<ConstantRegistry>().Int("starting.year"), 0);
            Date = StartDate;
        }

        /// <summary>
        /// Date is set before the turn commands are issued, so they see the new date; one
        /// AdvanceToNextTurn is issued per year boundary crossed, none if the move stays within a
        /// turn.
        /// </summary>
        public void AdvanceByMonths(int months) {
            GameDate oldDate = Date;
            GameDate newDate = Date.MovedByMonths(months);
            int turnDifference = newDate.TurnsSince(Date);
            
            Date = newDate;
            for (int i = 0; i < turnDifference; i++) {
                World.Only<CommandIssuer>().Issue(new AdvanceToNextTurn(World));
            }

            // While a revert is replaying commands, the TimePassed trigger is not fired, so
            // scripted reactions to time do not run again.
            if (!World.Only<CommandIssuer>().IsReverting) {
                World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.TimePassed, "months", months, "oldDate", oldDate, "newDate", newDate);
            }
            TriggerChange();
        }

        /// <summary>
        /// Only moves the date back: no turn commands are issued and no trigger fires.
        /// </summary>
        public void RewindByMonths(int months) {
            Date = Date.MovedByMonths(-months);
            TriggerChange();
        }

        /// <summary>
        /// Inverse of YearToNormalizedTurn; turn 0 maps to the starting year.
        /// </summary>
        public int NormalizedTurnToYear(int turn) {
            return StartDate.Turn + turn;
        }

        public int YearToNormalizedTurn(int year) {
            return year - StartDate.Turn;
        }
    }
}
