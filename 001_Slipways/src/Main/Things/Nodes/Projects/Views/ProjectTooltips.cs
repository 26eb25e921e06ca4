/*
 * Composes the hover text for a project not yet built on a node and returns it as a single text
 * block. The text holds a colored title, an optional required-level line, the full cost, any
 * reasons the project cannot be built now as warnings, and the description, all filled into one
 * template.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Costs;
using UnityEngine;
using RichText = Meve.Utilities.RichText;

namespace Slipways.Main.Things.Nodes.Projects.Views {
    public static class ProjectTooltips {
        
        private static readonly Color ProjectHeaderColor = new Color(.8f, 1, .8f);
        
        /// <summary>
        /// Placeholders {1} to {5} are title, costs, warnings, description and required level, in
        /// the order passed to FillTemplate.
        /// </summary>
        private const string UnbuiltTemplate = 
            "[s:TooltipHeader]{1}[/s]\n[s:TooltipAside]{5}[/s]\n[s:TooltipAside]Costs: {2}[/s]\n{3}<size=40%>\n</size>[s:TooltipText]{4}[/s]";
        public static IEnumerable<IUIBlock> UnbuiltProject(ProjectKind kind, INode node) {
            var title = RichText.WithColor(kind.LName, ProjectHeaderColor);
            var costs = kind.CurrentCost(node).Description(CostDescriptionFlags.None, " :separator: ");
            var description = kind.LDescriptionAt(node);
            string requiredLevel = null;
            // Required level 0 adds no line; for structures, level 1 reads as needing an active
            // structure, matching CanBeBuiltNowOn, and other node types get no line.
            if(kind.RequiredLevel > 0) {
                if(node is Planets.Planet) {
                    requiredLevel = Localization.L("project.minimum_level", "Minimum level: {1}", 
                        string.Format("[[ref:level.{0}]]", kind.RequiredLevel));
                } else if(node is Structures.Structure) {
                    if(kind.RequiredLevel == 1) {
                        requiredLevel = Localization.L("project.requires_active_structure");
                    } else {
                        requiredLevel = Localization.L("project.requires_structure_level", null, kind.RequiredLevel);
                    }
                }
            }

            var warningStrings = "";
            Permission withinLimit = kind.CanBeBuiltNowOn(node);
            if(!withinLimit) {
                // Every refusal reason is listed one per line inside a warning style, followed by
                // a newline.
                warningStrings = "[s:TooltipWarning]" + withinLimit.Reasons.JoinToString("\n") + "[/s]\n";
            }
            
            var template = UnbuiltTemplate;
            // Without a level line, the whole aside line and its newline are removed, so no empty
            // gap remains.
            if(string.IsNullOrEmpty(requiredLevel)) {
                template = template.Replace("[s:TooltipAside]{5}[/s]\n", "");
                requiredLevel = "";
            }
            
            var final = G.Templating.FillTemplate(template, title, costs, warningStrings, description, requiredLevel);
            yield return Block.Text(final);
        }
    }
}
