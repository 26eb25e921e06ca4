/*
 * Builds the info-panel content for a node as lazy sequences of UI blocks. Three providers read
 * the node's industry or qualities and yield windows, text and grouped entries: upgrade status,
 * the industry description with a level summary, and the effects of visible qualities.
 * BQualityEffects renders one quality's effect line, with a source icon, tooltip and hover sound,
 * when the block list adds it. All gathers the three providers for callers that want the whole
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Slipways.General.Localizations;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using Slipways.General.UI.Tooltips;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Structures;
using UnityEngine;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Zooms.Information
{
    public static class DefaultNodeInfoProviders
    {
        /// <summary>
        /// Yields nothing for nodes without an industry. When a kind-specific infoUpgrades rule
        /// returns a block, its output replaces the default output entirely.
        /// </summary>
        public static IEnumerable<IUIBlock> NextLevelInfo(INode node)
        {
            if (node.Industry is not {} industry)
                yield break;
            
            var level = industry.Level;
            
            if (node.Industry?.Kind.Rules.infoUpgrades?.Invoke(node) is {} info)
            {
                foreach (var block in info.GenerateUIBlocks())
                    yield return block;
                yield break;
            }

            var permission = industry.UpgradePermission();
            // A refusal with no reasons is read as being at the top level. At level 0 or below,
            // nothing is shown at all.
            if (!permission.Allowed && (permission.Reasons?.Count ?? 0) == 0)
            {
                if (level <= 0)
                    yield break;
                    
                var w = L("menus.info.next_level.at_maximum", "At maximum level");
                yield return new BWindow(w, "variant", BWindow.Small, "padding", Vector4.one * 5f);
                yield break;
            }
                    
            // Planets name the next level through IndustryLevel.LLevelReference, while other nodes
            // get a generic upgrade header.
            var nextLevel = IndustryLevel.LLevelReference(level + 1);
            var label = node is Planet
                ? L("menus.info.next_level.text", "Next level: {1}", nextLevel)
                : L("menus.info.next_level.structures", "Next upgrade");
            
            yield return Block.Window(label, BWindow.Small);

            // Reasons are listed one per line under the header, whether or not the upgrade is
            // allowed. With null Reasons, only the header appears.
            var reasonsText = permission.Reasons?.JoinToString("\n");
            if (reasonsText is not null)
            {
                yield return Block.Text(TextStyle.NodeInfo.Apply(reasonsText));
            }
        }
        
        public static IEnumerable<IUIBlock> EffectsInfo(INode node)
        {
            var qualities = node.GetQualities()
                .Where(q => !q.IsHidden(node))
                .ToList();
            
            if (qualities.Count == 0) 
                yield break;
            
            // Blocked categories come from every quality, hidden ones included, so a hidden
            // quality's BlockFlows still suppresses flows shown by visible ones.
            var blockedCategories = node.GetQualities()
                .SelectMany(q => q.GetEffects(node))
                .OfType<BlockFlows>()
                .Select(bf => bf.Category)
                .ToSet();
            
            var started = false;
            foreach (var quality in qualities)
            {
                // A quality is skipped when its unblocked effects give only blank short text, so a
                // quality whose effects are all blocked flows gets no entry.
                if (string.IsNullOrWhiteSpace(quality.GetEffects(node)
                    .Where(e => !IsEffectBlocked(e, blockedCategories))
                    .Select(e => e.ShortText)
                    .JoinToString(" ")
                    ))
                    continue;
                
                // The header, spacing and vertical group open only at the first quality that is
                // shown, so no empty Effects section appears when every quality is skipped.
                if (!started)
                {
                    yield return Block.Window(L("menus.info.effects.header", "Effects"),
                        BWindow.Small);
                    yield return Block.Space(2);
                    yield return new BVertical("spacing", 0f, "padding", new Vector4(-8, 0, -4, 0));
                    started = true;
                }

                yield return new BQualityEffects(quality, node);
            }

            // Block.End matches the BVertical opened above and is emitted only when that group was
            // opened.
            if (started)
            {
                yield return Block.End();
                yield return Block.Space(2);
            }
        }
        
        /// <summary>
        /// Only ResourceFlow effects can be blocked, and only when their category is in the set.
        /// </summary>
        private static bool IsEffectBlocked(INodeEffect effect, HashSet<FlowCategory> blockedFlows)
        {
            if (effect is ResourceFlow flow)
            {
                if (blockedFlows.Contains(flow.category))
                    return true;
            }
            return false;
        }
        
        static readonly Regex RParenthesizedText = new(@"\s?\(.*?\)");
        
        /// <summary>
        /// Name and description fall back to the structure kind's values when the industry kind's
        /// are blank. Nodes without an industry still yield nothing.
        /// </summary>
        public static IEnumerable<IUIBlock> IndustryDescription(INode node)
        {
            var industry = node.Industry;
            var name = industry?.Kind.LName;
            var desc = industry?.Kind.LDescription;

            if (string.IsNullOrWhiteSpace(name))
                if (node is Structure s)
                    name = s.Kind.LName;
            
            if (string.IsNullOrWhiteSpace(desc))
                if (node is Structure s)
                    desc = s.Kind.LDescription;
            
            if (industry is null) yield break;
            
            yield return Block.Window(name, BWindow.Small);
            
            if (!string.IsNullOrEmpty(desc))
                yield return Block.Text(TextStyle.NodeInfo.Apply(desc));
            
            // The level summary appears only for kinds that have levels and whose rules don't hide
            // them, and it highlights the node's current level.
            if (industry.Kind.MaxLevel > 0 && !industry.Kind.Rules.hideLevels.Invoke())
            {
                var summarized = IndustryLevelFormatting.AllLevelsSummarized(node, industry.Kind,
                    new IndustryLevelFormatting.Settings
                    {
                        highlightedLevel = industry.Level,
                        iconVOffset = -0.15f,
                    });
                yield return Block.Text(summarized);
            }
        }

        /// <summary>
        /// The order here is NextLevelInfo, IndustryDescription, EffectsInfo, which differs from
        /// the per-panel order that NodeInfoSources registers.
        /// </summary>
        public static readonly NodeInfoProvider[] All = {
            new NodeInfoProvider(NextLevelInfo),
            new NodeInfoProvider(IndustryDescription),
            new NodeInfoProvider(EffectsInfo)
        };
    }
    
    public class BQualityEffects : IUIBlock
    {
        private readonly INodeQuality _quality;
        private readonly INode _node;

        public BQualityEffects(INodeQuality quality, INode node)
        {
            _quality = quality;
            _node = node;
        }

        public void AddTo(HVBlockList list)
        {
            // Joins every effect's short text, then keeps only what follows the last replace
            // marker, so "A, marker, B" shows as just "B".
            var text = _quality.GetEffects(_node).Select(e => e.ShortText).JoinToString(" ");

            var replaceIndex = text.LastIndexOf("<replace>", System.StringComparison.Ordinal);
            if (replaceIndex > -1)
            {
                text = text.Substring(replaceIndex + "<replace>".Length);
            }
            
            // The icon prefix marks whether the quality comes from a technology, a project or a
            // perk. Other sources get no prefix.
            var icon = "";
            if (_quality.Source is Technologies.TechKind)
                icon = ":tech: ";
            else if (_quality.Source is Things.Nodes.Projects.ProjectKind)
                icon = ":project: ";
            else if (_quality.Source is Empires.Races.Perks.PerkKind)
                icon = ":pawn: ";
            
            
            var block = list.ViewSystem.SpawnHeadless<BlkHVQualityEntry>(null, "BlkHVQualityEntry");
            block.SetLayer(Main.States.Interactions.InteractionLayer.Dialogs);
            block.SetText("Main", icon + _quality.LName);
            block.SetText("Effects", text);
            // The tooltip is built in a closure each time it is requested. The hover sound plays
            // only when hovering starts, not when it ends.
            block.SetTooltip(() => Tooltip.With(
                TooltipResolving.QualityTooltip(_quality, _node),
                360f, Tooltip.Direction.Up, Vector2.up * 4f, TextStyle.TooltipText));
            block.OnHover(b => { if (b) General.Audio.SoundCue.ButtonHover.Play(); });
            
            list.Add(this, block);
        }
    }
}
