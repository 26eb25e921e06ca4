/*
 * Immutable year-and-month point in game time, with months counted from 0 up to Time.MonthsPerYear
 * minus 1. Month arithmetic carries overflow into the year, while equality, hashing and ordering
 * use year then month alone. ToString and FromString share the "year.month" text form, and
 * LDisplayString renders the date for the UI either as a calendar date or as time left before a
 * turn limit.
 */
using System;
using System.Runtime.Serialization;
using Slipways.General;
using Slipways.General.Localizations;

namespace Slipways.Main.Empires.Dates;

/// <summary>
/// Object representation of a given date in a game world.
/// </summary>
[DataContract]
[Serializable]
public class GameDate : IEquatable<GameDate>, IComparable<GameDate>, IComparable
{
    [DataMember]
    public Time Time { get; private set; }

    [DataMember]
    public int Year { get; private set; }

    [DataMember]
    public int Month { get; private set; }

    public const int YearsPerTurn = 1;

    /// <summary>
    /// With one year per turn, Turn equals Year.
    /// </summary>
    public int Turn => Year / YearsPerTurn;

    public GameDate(Time time, int year, int month)
    {
        Time = time;
        Year = year;
        Month = month;
    }

    /// <summary>
    /// Normalizes into 0..MonthsPerYear-1. With 12 months, year 5 month 10 moved by 3 gives month
    /// 13, which wraps to year 6 month 1; year 5 month 0 moved by -12 becomes year 4 month 0.
    /// </summary>
    public GameDate MovedByMonths(int months)
    {
        var year = Year;
        var month = Month + months;
        var monthsInYear = Time.MonthsPerYear;
        while (month < 0)
        {
            month += monthsInYear;
            year -= 1;
        }

        while (month >= monthsInYear)
        {
            month -= monthsInYear;
            year += 1;
        }

        return new GameDate(Time, year, month);
    }

    public int TurnsSince(GameDate other) => Turn - other.Turn;

    /// <summary>
    /// With 12 months, 6.02 measured since 5.10 is 1*12 + (2-10) = 4.
    /// </summary>
    public int MonthsSince(GameDate other) => TurnsSince(other) * Time.MonthsPerYear + (Month - other.Month);

    /// <summary>
    /// With one year per turn and 12 months, month 3 leaves 12 - 3 = 9.
    /// </summary>
    public int MonthsUntilNextTurn => (Turn + 1 - Year) * Time.MonthsPerYear - Month;

    /// <summary>
    /// Time is ignored, so dates attached to different Time instances compare by year and month
    /// alone.
    /// </summary>
    public bool Equals(GameDate other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Year == other.Year && Month == other.Month;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((GameDate)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Multiplying by 397 spreads years apart before the month is mixed in; overflow wraps
            // inside unchecked.
            return (Year * 397) ^ Month;
        }
    }

    public int CompareTo(GameDate other)
    {
        if (ReferenceEquals(this, other)) return 0;
        if (other is null) return 1;
        var yearComparison = Year.CompareTo(other.Year);
        if (yearComparison != 0) return yearComparison;
        return Month.CompareTo(other.Month);
    }

    /// <summary>
    /// Any non-date argument throws instead of being ordered.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj is null) return 1;
        if (ReferenceEquals(this, obj)) return 0;
        return obj is GameDate gameDate
            ? CompareTo(gameDate)
            : throw new ArgumentException($"Object must be of type {nameof(GameDate)}");
    }

    /// <summary>
    /// Pads the month to two digits, e.g. 7.03; FromString reads this form back.
    /// </summary>
    public override string ToString() => $"{Year}.{Month:00}";

    /// <summary>
    /// showAsTimeLeft falls through to the date formats once the current turn reaches the limit or
    /// goes past it.
    /// </summary>
    public string LDisplayString(bool numberedMonths, bool showAsTimeLeft, int turnLimit)
    {
        if (showAsTimeLeft)
        {
            var time  = G.World.Only<Time>();
            var currentTurn = time.YearToNormalizedTurn(Year);
            // The current turn is left out of the year count and shown as months instead: limit 10
            // at turn 7 gives 2 years plus the months left in this turn.
            var yearsLeft = turnLimit - currentTurn - 1;
            var monthsLeft = MonthsUntilNextTurn;
            if (yearsLeft >= 0)
            {
                var yearsStr = Localization.Plural(yearsLeft, "unit.year");
                var monthsStr = Localization.L("cost.time.short", null, monthsLeft);
                return ($"<size=100%><smallcaps>{yearsStr} {monthsStr}<smallcaps></size>").ToLowerInvariant();
            }
        }

        if (numberedMonths)
        {
            // Month is 0-based, so month 2 shows as 03.
            var monthString = $"{Month + 1:00}";
            return $"{Year}<size=85%><uppercase>.{monthString}</uppercase></size>";
        }

        // Localization keys are 1-based: month 0 uses month.1.
        var monthStringKey = $"month.{Month + 1}";
        var monthLocalized = Localization.L(monthStringKey);
        return $"<size=75%><uppercase>{monthLocalized}</uppercase></size> {Year}";
    }

    /// <summary>
    /// Expects the "year.month" form written by ToString; a missing dot or a non-numeric part
    /// throws.
    /// </summary>
    public static GameDate FromString(Time time, string dateString)
    {
        var parts = dateString.Split('.');
        var year = int.Parse(parts[0].Trim());
        var month = int.Parse(parts[1].Trim());
        return new GameDate(time, year, month);
    }
}
