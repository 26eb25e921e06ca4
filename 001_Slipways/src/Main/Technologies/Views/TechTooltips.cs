/*
 * Formats the rich-text tooltip bodies for technologies. Both methods fill TextPattern's slots:
 * slot 1 is the name and slot 3 the effects text, with an empty slot 4. Slot 2 is an info line of
 * level, optional source and cost, joined by :separator: markers. Offered can use ShortTextPattern
 * instead, which leaves out the name.
 */
using System.Linq;
using Meve.Extensions;
using static Slipways.General.G;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.Main.Costs;

namespace Slipways.Main.Technologies.Views
{
    public class TechTooltips
    {
        /// <summary>
        /// Doubled braces keep {1} to {4} as literal slots for Templating. Only the text colour is
        /// substituted when the pattern string is built.
        /// </summary>
        private static readonly string TextPattern = $@"[s:TooltipHeader]<color=#ffdd66>{{1}}</color>[/s]
[s:TooltipLightComment]{{2}}[/s]
{{4}}<size=80%><color={UIColors.Text.Hex()}>
[s:TooltipText]{{3}}[/s]";

        private static readonly string ShortTextPattern = $@"[s:TooltipLightComment]{{1}}[/s]
<size=80%><color={UIColors.Text.Hex()}>
[s:TooltipText]{{2}}[/s]";
        
        public static string Offered(TechKind tech, bool shortened = false)
        {
            var name = tech.LName;
            // The hide_costs tag drops the cost segment, although the cost text is still computed.
            var hideCosts = tech.Tags.Contains("hide_costs");
            var levelInfo = Localization.L("tech.level_info", "Level {1} technology", tech.BaseTier.ToString());
            var costInfo = Localization.L("tech.cost_info", "Cost: {1}", tech.Cost.Description(CostDescriptionFlags.None));
            var info = levelInfo ?? "";
            if (!hideCosts)
            {
                info += " :separator: "+costInfo;
            }
            var effectsDescription = tech.LEffectsDescription;
            if (!shortened)
            {
                return Templating.FillTemplate(TextPattern, name, info, effectsDescription, "");
            }
            else
            {
                return Templating.FillTemplate(ShortTextPattern, info, effectsDescription);
            }
        }

        public static string Known(KnownTech tech)
        {
            var invented = tech.IsInvented;
            
            var name = tech.LName;
            string techlevel;
            if (tech.IsUpgrade)
            {
                techlevel = Localization.L("tech.upgrade_level", "Level {1} upgrade", tech.BaseTier.ToString());
            }
            else
            {
                techlevel = Localization.L("tech.tech_level", "Level {1} technology", tech.BaseTier.ToString());
            }

            // When the current amount differs from the kind's amount, the kind's amount is
            // appended in parentheses. For example, current 8 against 10 appends "(10)" to the
            // cost text.
            var costInfo = Localization.L("tech.cost_info", "Cost: {1}", tech.CurrentCost.Description(CostDescriptionFlags.None)); 
            if (tech.CurrentCost.Amount != tech.Kind.Cost.Amount)
            {
                costInfo += $"({tech.Kind.Cost.Amount})";
            }
            
            // For an invented tech the whole cost text is replaced by the invented marker, which
            // also discards that parenthesised amount.
            if (invented)
            {
                costInfo = Localization.L("tech.already_invented_info", ":check:  <color=#99cc99>Invented</color>");
            }
            // The source segment carries its own leading separator and trailing space. When there
            // is no source text it is null and interpolates as nothing, leaving the level text
            // followed by one space.
            var source = tech.Source.Text != null ? $":separator: {tech.Source.Text} " : null;

            var hideCosts = tech.Tags.Contains("hide_costs");
            var info = techlevel + $" {source}";
            if (!hideCosts)
            {
                info += ":separator: "+costInfo;
            }
            // Upgrade names are listed on a new line, separated by commas.
            if (tech.HasUpgrades)
            {
                var upgradeNames = tech.Upgrades.Select(t => t.LName).JoinToString(", ");
                var upgradeInfo = (string) Localization.LS("tech.upgrades_list",
                    "Leads to upgrades: {1}", upgradeNames);
                info += "\n"+upgradeInfo;
            }
            // The effects come from the tech's Kind, not from the KnownTech itself.
            var effectsDescription = tech.Kind.LEffectsDescription;
            return Templating.FillTemplate(TextPattern, name, info, effectsDescription, "");
        }
    }
}
