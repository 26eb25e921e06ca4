/*
 * Turns game objects into rich-text tooltip strings. ResolveContents dispatches on the object's
 * type and hands techs, structures, qualities, council members and perks to their builders. The
 * need, product, quality and race builders fill the style-tagged templates declared at the top
 * through G.Templating. The race tooltip joins several sections and then swaps paragraph breaks
 * for spacers. The need and product tooltips fall back to a per-industry rule callback when the
 * resource is unknown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Slipways.General.Localizations;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Empires.Quests;
using Slipways.Main.Empires.Races;
using Slipways.Main.Empires.Races.Perks;
using Slipways.Main.Rules;
using Slipways.Main.Technologies;
using Slipways.Main.Technologies.Views;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Structures;
using Slipways.Main.Zooms.Information;
using UnityEngine;

namespace Slipways.General.UI.Tooltips;

public class TooltipResolving
{
    /// <summary>
    /// Callers pass a header and then a comment text, which match the header style and comment
    /// style used here.
    /// </summary>
    private const string NeedProductTemplate = "<align=center>[s:TooltipHeader]{1}[/s]\n[s:TooltipLightComment]{2}[/s]";
    
    private static readonly string PerkPattern
        = "[s:TooltipHeader]<color=#ffdd66>{1}</color>[/s]\n" +
          "[s:TooltipAside]{2}[/s]" +
          RichText.ParagraphSpacer(0.4f) +
          "<size=80%><color=" + UIColors.Text.Hex() + ">" +
          "[s:TooltipText]{3}[/s]";

    private static readonly string PerkShortPattern 
        = "[s:TooltipAside]{1}[/s]" +
          RichText.ParagraphSpacer(0.4f) +
          "{2}";

    public static readonly string RaceTemplateMain = "[s:TooltipHeader]{1}<space=0.4em>" +
                                                     "<size=90%%><color=#fff>{2}</color></size>[/s]";
    
    public static readonly string RaceTemplateQuests =
        "\n\n" +
        "[s:TooltipLight]{1}[/s]";
    
    public static readonly string RaceTemplatePerks =
        "\n\n" +
        "[s:TooltipLight]{1}[/s]";

    public static readonly string RaceTemplateLevels = 
        "\n\n" +
        "{1}\n" +
        "[s:TooltipLightComment]{2}[/s]";
    
    /// <summary>
    /// These are the per-unit yields used by ProductTooltip: a producer with two wealth products
    /// shows 6 × 2 = 12.
    /// </summary>
    public const int CashPerUnit = 6;
    public const int SciencePerUnit = 1;
    public const int HappinessPerUnit = 1;
    
    public static IEnumerable<string> ResolveContents(object tooltipObject)
    {
        // A lazy tooltip is resolved first, so its result goes through the same dispatch below.
        if (tooltipObject is LazyTooltip lazy) tooltipObject = lazy.Resolve();
        switch (tooltipObject)
        {
            // Null yields nothing. Because this is an iterator, nothing here runs until the
            // sequence is enumerated, and that includes the ArgumentException for an unhandled
            // type.
            case null: yield break;
            // Strings must be matched before the IEnumerable case: a string is itself enumerable,
            // so each char would otherwise reach the default case and throw.
            case string raw: yield return raw; break;
            case LocalizedString ls: yield return ls.ToString(); break;
            case IEnumerable list:
            {
                // Nested collections are flattened recursively, so a list of lists yields every
                // string in order, and null elements add nothing.
                foreach (object obj in list)
                foreach (string resolved in ResolveContents(obj))
                    yield return resolved;
                break;
            }
            case TechKind tech: yield return TechTooltips.Offered(tech); break;
            case StructureKind struc: yield return StructureTooltips.TooltipText(G.World, struc); break;
            case KnownTech tech: yield return TechTooltips.Known(tech); break;
            case INodeQuality quality: yield return QualityTooltip(quality); break;
            case CouncilMember cm: yield return RaceInfoTooltip(cm); break;
            case PerkKind perk: yield return PerkTooltip(perk); break;
            default: throw new ArgumentException($"Unable to resolve a {tooltipObject.GetType()} object into a tooltip.");
        }
    }

    public static string TechTooltip(TechKind tech, bool shortened = false) 
        => TechTooltips.Offered(tech, shortened);

    public static string PerkTooltip(PerkKind perk, bool shortened = false)
    {
        string grantedBy = "Perk :separator: Granted by: {1}".L(null, perk.Race.LReference);
        string descTags = perk.LEffectsDescription;
        
        // The short form drops the perk name and its colored header, keeping only the granted-by
        // line and the effects.
        return shortened
            ? G.Templating.FillTemplate(PerkShortPattern, grantedBy, descTags)
            : G.Templating.FillTemplate(PerkPattern, perk.LName, grantedBy, descTags);
    }

    public static string? QualityTooltip(INodeQuality quality, INode? node = null, bool withHeader = false)
    {
        // A node-specific description is used when a node is given, otherwise the generic
        // localized one.
        string description = node != null ? quality.DescriptionForNode(node) : quality.LDescription;
        string tagged = TextStyle.TooltipLight.Apply(description);

        if (withHeader)
        {
            // The header goes above the description, separated by a small paragraph spacer.
            tagged = $"[s:TooltipHeader]{quality.LName}[/s]" + RichText.ParagraphSpacer(0.3f) + tagged; 
        }
        
        return tagged;
    }
    
    public static string RaceInfoTooltip(CouncilMember member)
    {
        World w = member.World;
        GlobalConditions conds = w.Only<GlobalConditions>();
        
        // Sections are appended in a fixed order: the name and level, each assigned quest, each
        // selected perk, extra lines from global conditions, then the level reward list.
        NewStyleQuest[] quests = w.Only<NewStyleQuests>().QuestsAssignedTo(member).ToArray();
        string levelDesc = "Level {1}".LS(member.SatisfactionLevel);
        levelDesc = RichText.WithColor(levelDesc, member.Race.Assets.textColor.TintWhite(0.2f));

        string result = G.Templating.FillTemplate(RaceTemplateMain, member.Race.LReference, levelDesc);
        
        if (quests.Length != 0)
        {
            string prefix = "race.active_task.prefix".L(null);
            prefix = TextStyle.TooltipLightBolded.Apply($"*{prefix}*");

            foreach (NewStyleQuest quest in quests)
            {
                string descTags = quest.Info.FullDescription;
                // Each quest becomes its own paragraph, prefixed with the bolded active-task
                // label.
                result += G.Templating.FillTemplate(RaceTemplateQuests, $"{prefix.Trim()} {descTags.Trim()}");
            }
        }
        
        if (member.SelectedPerks.Count > 0)
        {
            foreach (PerkKind perk in member.SelectedPerks)
            {
                string prefix = "race.active_perk.prefix".LS(null, perk.LName);
                prefix = TextStyle.TooltipLightBolded.Apply($"*{prefix}*");
        
                // Newlines in the effects are flattened to spaces so each perk stays a single
                // paragraph after the final replacement below.
                string descTags = perk.LEffectsDescription.Replace("\n", " ");
        
                string indented = $"{prefix.Trim()} {descTags.Trim()}";
                string str = G.Templating.FillTemplate(RaceTemplatePerks, indented);
                result += str;
            }
        }

        foreach (GlobalCondition cond in conds.Supporting("additional_race_info"))
        {
            // Each global condition supporting this hook may add a paragraph for the race, and a
            // null result adds nothing.
            var additional = cond.GetMethod<Func<Race, string?>>("additional_race_info")(member.Race);
            if (additional != null)
                result += $"\n\n{additional}";
        }

        string rewardHeader = TextStyle.TooltipLightBolded.Apply("race.level_rewards.header".LS());
        string rewardBody = member.Race.AllLevelRewards
            .Select(rwd => FormatReward(member, rwd)).JoinToString("\n");
        result += G.Templating.FillTemplate(RaceTemplateLevels, rewardHeader, rewardBody);

        // Every double newline is replaced at the end, whether it came from the templates or from
        // the appended sections, so all paragraphs get the same spacer.
        result = result.Replace("\n\n", RichText.ParagraphSpacer(0.4f));
        return result;
    }

    public static string FormatReward(CouncilMember member, LevelReward rwd)
    {
        // A reward counts as reached once the satisfaction level is at or above its level. For a
        // member at level 3, a level 2 reward is drawn in normal text color with a check mark,
        // while a level 4 reward is darkened and has no check.
        bool reachedThisReward = rwd.Level <= member.SatisfactionLevel;
            
        Color color = reachedThisReward
            ? UIColors.Text
            : UIColors.TextDarkened;

        // Tags and asterisks are removed so the description brings no styling of its own into the
        // colored line.
        string desc = rwd.LDescription.MakeSentence().StripTags();
        desc = desc.Replace("*", "");
        if (reachedThisReward) desc += " :check:";
        
        return "reward.level".L(rwd.Level, desc).WithColor(color);
    }

    public static string? NeedTooltip(Need need, int copy)
    {
        // A met need shows the resource that met it, and an unmet one shows what it asks for.
        var resource = need.MetWith ?? need.AskingFor;
        // With no resource known, the consumer's industry rules may supply a header and lines.
        // Without such a rule there is no tooltip and null is returned.
        if (resource == null)
        {
            var display = need.Consumer.Industry?.Kind.Rules.infoUnknownNeed;
            if (display != null)
            {
                var info = display(need.Consumer);
                return G.Templating.FillTemplate(NeedProductTemplate, info.Header, 
                    info.Text.Select(ls => ls.ToString()).JoinToString("\n"));
            }

            return null;
        }
        
        string name = resource.LName;

        string desc = "";
        if (!need.IsMet)
        {
            // Consumers at level 0 get the basic unmet text, and higher levels get the extra one.
            desc = need.Consumer.Level == 0
                ? "need.tooltip_unmet_basic".LS()
                : "need.tooltip_unmet_extra".LS();
        }
        else
        {
            // The copy argument picks which import route describes this need, so it must be a
            // valid index into ImportRoutes whenever the need is met.
            var meetingNode = need.ImportRoutes[copy].Producer;
            string consumerName = meetingNode.LDisplayName;
            desc = "need.tooltip_imported".LS(null, consumerName);
        }

        return G.Templating.FillTemplate(NeedProductTemplate, name, desc);
    }

    public static string? ProductTooltip(Product product)
    {
        var resource = product.Resource;
        string header = resource.LName;

        string desc;
        if (resource == Resource.Unknown)
        {
            var display = product.Producer.Industry?.Kind.Rules.infoUnknownProduct;
            if (display != null)
            {
                var info = display(product.Producer);
                return G.Templating.FillTemplate(NeedProductTemplate, info.Header, 
                    info.Text.Select(ls => ls.ToString()).JoinToString("\n"));
            }

            return null;   
        }
        // Resources that cannot be exported get a production-style header.
        if (!resource.IsExportable)
        {
            header = "product.tooltip_production".LS(null, header);
        }
        
        // Checks run in priority order. An unreal product shows as locked even if it has a route,
        // and a trade route wins over the production text. Only real, unrouted, non-exportable
        // products reach the yield branch.
        if (!product.IsReal)
        {
            desc = "product.tooltip_locked".LS();
        }
        else if (product.ExportRoute is TradeRoute route)
        {
            string dest = route.Consumer.LDisplayName;
            desc = "product.tooltip_exported".LS(null, dest);
            int profit = FlowRules.SingleExportIncome(route);
            // Profit is appended only when it is positive.
            if (profit > 0) desc += $" (+{profit}:$:)";
        }
        else if (!resource.IsExportable)
        {
            // The yield counts every product of the same resource on this producer, not just this
            // one, so each such product shows the total.
            int count = product.Producer.Products.Count(p => p.Resource == resource);
            // Known IDs are scaled by their per-unit constants, and any other ID is shown with the
            // raw count and the ID itself.
            desc = resource.ID switch
            {
                "$" => "product.tooltip_wealth".LS(CashPerUnit*count),
                "S" => "product.tooltip_science".LS(SciencePerUnit*count),
                "H" => "product.tooltip_happiness".LS(HappinessPerUnit*count),
                _ => "product.tooltip_unknown_production".LS(count, resource.ID)
            };
        }
        else desc = "product.tooltip_available".LS();

        return G.Templating.FillTemplate(NeedProductTemplate, header, desc);
    }
}
