/*
 * A time cost in months: always affordable, paid by advancing the empire's clock and returned by
 * rewinding it by the same months.
 */
using Slipways.General.Localizations;
using Slipways.Main.Empires;

namespace Slipways.Main.Costs
{
    public class TimeCost : ISingleCost
    {
        public int Months { get; }

        public TimeCost(int months)
        {
            Months = months;
        }


        public static TimeCost Of(int months) => new TimeCost(months);

        public TimeCost Rounded() => new TimeCost(RoundCost(Months));

        /// <summary>
        /// Returns months unchanged, so Rounded yields an equal copy.
        /// </summary>
        public static int RoundCost(int months) => months;

        public bool IsAffordable(Empire empire)
        {
            return true;
        }

        public void Pay(Empire empire)
        {
            empire.Time.AdvanceByMonths(Months);
        }

        public void Return(Empire empire)
        {
            empire.Time.RewindByMonths(Months);
        }

        public string Description(CostDescriptionFlags flags)
        {
            // SkipTime wins over every other flag, and LongForm takes precedence over Terse; with
            // neither, the month count is pluralized from "unit.month".
            if (flags.HasFlag(CostDescriptionFlags.SkipTime)) return "";

            var str = Months.Plural("unit.month");
            if (flags.HasFlag(CostDescriptionFlags.LongForm))
            {
                str = "cost.time.verbose".L(null, Months);
            }
            else if (flags.HasFlag(CostDescriptionFlags.Terse))
            {
                str = "cost.time.short".L(null, Months);
            }

            return str;
        }

        public override string ToString()
        {
            return $"{Months}mo";
        }
    }
}
