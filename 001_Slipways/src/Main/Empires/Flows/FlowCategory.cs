/*
 * Defines the fixed set of categories that every resource flow is filed under. Each category
 * carries a display name, a localization key and the FlowType that decides which Stock tally its
 * deltas go into. ResourceFlow reads a category's FlowType and HideIndividualFlows. Format turns a
 * signed delta for a resource into the coloured per-year or one-off text shown to the player.
 * Instances exist only as the static fields below, because the constructor is private.
 */
using System;
using UnityEngine;
using Meve.Enums;
using Meve.Utilities;
using Slipways.General.Localizations;
using Slipways.General.Strings;
using Slipways.General.UI;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Empires.Flows
{
    public class FlowCategory : RichEnum
    {
        /// <summary>
        /// Plain-text name, passed together with LocalizedStringID to Localization for both LSName
        /// and LName.
        /// </summary>
        string Name { get; }
        string LocalizedStringID { get; }
        public LocalizedString LSName => Localization.LS(LocalizedStringID, Name);
        public string LName => Localization.L(LocalizedStringID, Name);
        public FlowType FlowType { get; }
        /// <summary>
        /// Private bit set. Only ShortageGettingWorse turns on a flag; every other category keeps
        /// the default of no flags.
        /// </summary>
        FlowCategoryFlags Flags { get; }
        public bool HideIndividualFlows => Flags.HasFlag(FlowCategoryFlags.HideIndividualFlows);

        /// <summary>
        /// None and Default share the value 0, so the constructor's default argument means no
        /// flags. Any further flag needs its own distinct bit.
        /// </summary>
        [Flags]
        enum FlowCategoryFlags
        {
            None = 0,
            Default = 0,
            HideIndividualFlows = 1 << 0,
        }

        // Welcome to the world of flows and stocks. "Stock" refers to how much a player has of something, like current
        // credits or the actual amount of happiness. "Flow" refers to how much something changes per turn, besides
        // through events. These are seperated, so that flows can be calculated at any time for
        // the player to see.

        FlowCategory(string enumName, string name, FlowType type = null, FlowCategoryFlags flags = default) : base(enumName)
        {
            // A null type falls back to Income here because a static readonly instance cannot be a
            // default parameter value. Every category below that passes no type therefore counts
            // as income.
            FlowType = type ?? FlowType.Income;
            Name = name;
            Flags = flags;
            // The key comes from the enum name, not the display name: "flow_category." followed by
            // the snake-case form from IdentifierStyles.ToSnake. Renaming a field therefore
            // changes its localization key.
            LocalizedStringID = "flow_category." + IdentifierStyles.ToSnake(enumName);
        }

        /// <summary>
        /// Catch-all category; ResourceFlow.AggregatePerResource files its per-resource totals
        /// under it.
        /// </summary>
        public static readonly FlowCategory Other = new FlowCategory("Other", "other");

        public static readonly FlowCategory PlanetTrade = new FlowCategory("PlanetTrade", "planet exports");
        public static readonly FlowCategory StructureTrade = new FlowCategory("StructureTrade", "structure exports");

        public static readonly FlowCategory PlanetUpkeep = new FlowCategory("PlanetUpkeep", "planet upkeep");
        public static readonly FlowCategory StructureUpkeep = new FlowCategory("StructureUpkeep", "structure upkeep");
        public static readonly FlowCategory AdminCosts = new FlowCategory("AdminCosts", "administration costs");
        public static readonly FlowCategory ShiplaneUpkeep = new FlowCategory("ShiplaneUpkeep", "hypership upkeep");
        public static readonly FlowCategory SpecialCosts = new FlowCategory("SpecialCosts", "special costs");

        public static readonly FlowCategory SpecialBonuses = new FlowCategory("SpecialBonuses", "special bonuses");

        public static readonly FlowCategory CrystalShortage = new FlowCategory("CrystalShortage", "crystal shortages");
        public static readonly FlowCategory Discontent = new FlowCategory("Discontent", "discontent");

        public static readonly FlowCategory PlanetProduction = new FlowCategory("PlanetProduction", "planet output");
        public static readonly FlowCategory StructureProduction = new FlowCategory("StructureProduction", "structure output");

        /// <summary>
        /// Happiness sources use Modifier, so their deltas go into the stock's Modifiers rather
        /// than its per-turn changes, and Format shows them without the per-year suffix.
        /// </summary>
        public static readonly FlowCategory PlanetMadeHappiness = new FlowCategory("PlanetMadeHappiness", "created by planets", FlowType.Modifier);
        public static readonly FlowCategory StructureMadeHappiness = new FlowCategory("StructureMadeHappiness", "created by structures", FlowType.Modifier);

        public static readonly FlowCategory CultureHappiness = new FlowCategory("CultureHappiness", "culture", FlowType.Modifier);
        public static readonly FlowCategory BaseScienceIncome = new FlowCategory("BaseScienceIncome", "base research");
        public static readonly FlowCategory InventedTechDrain = new FlowCategory("InventedTechDrain", "invented technologies");
        public static readonly FlowCategory ResourceShortages = new FlowCategory("ResourceShortages", "resource shortages", FlowType.Modifier);
        public static readonly FlowCategory PastShortages = new FlowCategory("PastShortages", "past shortages", FlowType.Modifier);
        public static readonly FlowCategory YearsInPower = new FlowCategory("YearsInPower", "years in power", FlowType.Modifier);
        /// <summary>
        /// ModifierChange categories still get the per-year suffix from Format, because only plain
        /// Modifier is excluded there.
        /// </summary>
        public static readonly FlowCategory YearsInPowerChange = new FlowCategory("YearsInPowerChange", "years in power (change)", FlowType.ModifierChange);
        /// <summary>
        /// The only category with HideIndividualFlows, so its flows give an empty ShortText in
        /// ResourceFlow.
        /// </summary>
        public static readonly FlowCategory ShortageGettingWorse = new FlowCategory("ShortageGettingWorse", "shortage getting worse", FlowType.ModifierChange, FlowCategoryFlags.HideIndividualFlows);
        public static readonly FlowCategory NoExport = new FlowCategory("NoExport", "no export", FlowType.Modifier);
        public static readonly FlowCategory Prosperity = new FlowCategory("Prosperity", "planet prosperity", FlowType.Modifier);
        public static readonly FlowCategory Environment = new FlowCategory("Environment", "planet environment", FlowType.Modifier);
        public static readonly FlowCategory Unemployment = new FlowCategory("Unemployment", "unemployment", FlowType.Modifier);
        public static readonly FlowCategory TechBasedHappiness = new FlowCategory("TechBasedHappiness", "technology", FlowType.Modifier);
        public static readonly FlowCategory HubworldHappiness = new FlowCategory("HubworldHappiness", "hubworlds", FlowType.Modifier);
        public static readonly FlowCategory HappinessProblems = new FlowCategory("HappinessProblems", "other problems", FlowType.Modifier);
        public static readonly FlowCategory HappinessBonuses = new FlowCategory("HappinessBonuses", "other bonuses", FlowType.Modifier);

        public static readonly FlowCategory Progress = new FlowCategory("Progress", "progress towards a goal");
        public static readonly FlowCategory PoliticalLoss = new FlowCategory("PoliticalLoss", "staying in power");
        public static readonly FlowCategory Perks = new FlowCategory("Perks", "racial perks");


        /// <summary>
        /// Builds the text in a fixed order: signed number, resource suffix, resource sprite, then
        /// "/y" for every type except Modifier. The whole string is coloured when the delta is
        /// negative.
        /// </summary>
        public string Format(Resource resource, int delta)
        {
            // The three format sections cover positive, negative and zero, so 5 gives "+5", -3
            // gives "-3" and 0 gives "+0"; zero always carries a sign.
            string output = string.Format("{0:+#;-#;+0}", delta);
            output += resource.Suffix;
            output += resource.SpriteText;
            if (FlowType != FlowType.Modifier)
            {
                output += Localization.L("cost.suffix.per_year", "/y");
            }
            // Colouring comes last so the tint covers the appended suffix and sprite too. Both
            // calls are needed: WithColor tints the text and TintSprites tints the sprite markup
            // from SpriteText. For an Income flow of -3, the whole "-3…/y" string takes the
            // negative colour.
            if (delta < 0)
            {
                output = RichText.WithColor(output, UIColors.NegativeValue);
                output = RichText.TintSprites(output, UIColors.NegativeValue);
            }
            return output;
        }
    }
}
