/*
 * A global condition effect that adds a flat or percentage bonus to a named constant through
 * G.Constants while applied. Factory methods build the property keys, some per race or per tech
 * kind, and pick the bonus type. Apply keeps the tweak handle that G.Constants returns, and Revert
 * passes that handle back to remove exactly that bonus, so Revert must follow Apply.
 */
using Slipways.General;
using Slipways.Main.Empires.Races;
using Slipways.Main.Things.Constants;
using Slipways.Main.Technologies;


namespace Slipways.Main.Empires.Conds.Effects
{
    public class GlobalBonus : IAppliedGlobalEffect
    {
        public static string PropTechDiscountsFor(Race race)
            => race.ID + ".tech_discount";

        public static string PropTechDiscountForTech(TechKind kind)
            => "tech_discount." + kind.ID;

        public static string PropEventOptionsUnlocked(Race race)
            => race.ID + ".event_options";

        public static string PropAllCosts => "everything.cost.$";

        public static string PropAllUpkeeps => "everything.upkeep.$";

        public static string PropSlipwayCost => "slipway.base_cost";

        public string Prop { get; }
        public BonusType BonusType { get; }
        public float Amount { get; }

        /// <summary>
        /// Handle of the currently applied bonus; null before Apply and after Revert.
        /// </summary>
        private BonusTweak _tweak;

        private GlobalBonus(string prop, BonusType bonusType, float amount)
        {
            Prop = prop;
            BonusType = bonusType;
            Amount = amount;
        }

        public static GlobalBonus Flat(string prop, float amount)
            => new(prop, BonusType.Flat, amount);

        public static GlobalBonus Percentage(string prop, float amount)
            => new(prop, BonusType.Percentage, amount);

        public static GlobalBonus TechDiscount(Race race, float amount)
            => Flat(PropTechDiscountsFor(race), amount);

        /// <summary>
        /// Unlocked event options are stored as a flat bonus of 1 on the race's event_options
        /// property.
        /// </summary>
        public static GlobalBonus UnlockEventOptions(Race race)
            => Flat(PropEventOptionsUnlocked(race), 1);

        public static GlobalBonus AllCosts(float amount)
            => Percentage(PropAllCosts, amount);

        public static GlobalBonus AllUpkeeps(float amount)
            => Percentage(PropAllUpkeeps, amount);

        public static GlobalBonus SlipwayCost(float amount)
            => Percentage(PropSlipwayCost, amount);

        public void Apply(GlobalCondition cond)
            => _tweak = G.Constants.ApplyBonus(Prop, BonusType, Amount);

        public void Revert(GlobalCondition cond)
        {
            G.Constants.RemoveBonus(Prop, _tweak);
            _tweak = null;
        }

        /// <summary>
        /// Sameness compares key, type and amount but not _tweak, so an applied and an unapplied
        /// instance with equal settings compare as the same.
        /// </summary>
        public bool IsSame(IAppliedGlobalEffect other)
            => other is GlobalBonus a
                && Prop == a.Prop && BonusType == a.BonusType
                && Amount == a.Amount;
    }
}
