/*
 * Holds upgrade checks that each take a node, an industry and a target level and return a
 * Permission, together with the Reason helpers they combine. A check builds its Permission from a
 * list of helper results. Each helper returns null when its condition holds and a localized reason
 * when it does not. StandardUpgrade reads its thresholds from G.Constants, adjusts them per node
 * through IntBonus and clamps them at zero. The input-dependent checks compare import counts
 * directly with the target level.
 */
using System;
using System.Linq;
using Meve.Extensions;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts.Attributes;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;

namespace Slipways.Main.Rules
{
    /// <summary>Custom rulesets for upgrade requirements.</summary>
    public class UpgradeRules
    {
        /// <summary>Standard planet upgrade rules.</summary>
        [Expose]
        public static Permission StandardUpgrade(INode node, Industry industry, int targetLevel)
        {
            // Targets of 1 and below, including 0 and negative values, only need every need met.
            if (targetLevel <= 1)
            {
                return Permission.From(new[] { AreNeedsMissing(node) });
            }

            if (targetLevel == 2)
            {
                var importNeeded = G.Constants.Int("successful.import");
                var exportNeeded = G.Constants.Int("successful.export");
                // The clamp keeps each requirement at zero or more, so if an adjusted value comes
                // back as -1 the requirement becomes 0.
                importNeeded = Math.Max(IntBonus.AdjustForNode("successful.import", importNeeded, node), 0);
                exportNeeded = Math.Max(IntBonus.AdjustForNode("successful.export", exportNeeded, node), 0);

                // Exports are capped by the number of exportable products. With a constant of 2
                // and one exportable product, a single export route is enough, and a node with
                // none needs zero.
                return Permission.From(new[]
                {
                    AreNeedsMissing(node),
                    EnoughImports(node, importNeeded),
                    EnoughExports(node, Math.Min(exportNeeded, node.Products.Count(x => x.Resource.IsExportable)))
                });
            }

            // From level 3 up, a combined trade total replaces the separate import and export
            // minimums. The partner count is taken from the constant with no per-node adjustment.
            var totalTradeNeeded = G.Constants.Int("prosperous.import_export");
            totalTradeNeeded = Math.Max(IntBonus.AdjustForNode("prosperous.import_export", totalTradeNeeded, node), 0);
            return Permission.From(new[]
            {
                AreNeedsMissing(node),
                EnoughPartners(node, G.Constants.Int("prosperous.partners"), targetLevel),
                EnoughTrade(node, totalTradeNeeded)
            });
        }

        /// <summary>Expect exactly one input.</summary>
        [Expose]
        public static Permission UpgradeInputDependent(INode node, Industry _, int targetLevel)
        {
            if (targetLevel <= 1)
            {
                return Permission.From(new[] { AreNeedsMissing(node) });
            }

            // Only the first need is checked, so the node must have at least one need. Its import
            // count must reach the target level, for example 2 imports for level 2.
            var need = node.Needs[0];
            if (need.ImportCount < targetLevel)
            {
                return Permission.No(Localization.LS(
                    "warning.not_enough_resource",
                    "Needs more :{1}: delivered.",
                    need.MetWith?.ID ?? need.AskingFor?.ID));
            }

            return Permission.Yes();
        }

        /// <summary>Counts the imports of all needs together.</summary>
        [Expose]
        public static Permission UpgradeInputDependentAnyNeed(INode node, Industry _, int targetLevel)
        {
            // Imports of all needs are pooled, so needs with 1 and 2 imports give 3, which is
            // enough for target level 3.
            if (node.Needs.Sum(n => n.ImportCount) < targetLevel)
            {
                // IDs are joined with "::" so that inside the ":{1}:" template each ID gets its
                // own pair of colons; for example, A and B give ":A::B:".
                var also = node.Needs
                    .Select(n => n.MetWith?.ID ?? n.AskingFor?.ID)
                    .NotNull()
                    .JoinToString("::");
                return Permission.No(Localization.LS(
                    "warning.not_enough_resource",
                    "Needs more :{1}: delivered.",
                    also));
            }

            return Permission.Yes();
        }

        /// <summary>An industry that does not require any exports.</summary>
        [Expose]
        public static Permission NeedsAndImportsOnly(INode node, Industry _, int targetLevel)
        {
            if (targetLevel == 1)
            {
                return NeedsOnly(node, _, targetLevel);
            }

            // Above level 2 the import requirement equals the target level, for example 4 imports
            // for level 4. A target of 0 or below needs at most that many imports, so only the
            // needs decide.
            var importNeeded = targetLevel;
            if (targetLevel == 2)
            {
                importNeeded = G.Constants.Int("successful.import");
                importNeeded = Math.Max(IntBonus.AdjustForNode("successful.import", importNeeded, node), 0);
            }

            return Permission.From(new[]
            {
                AreNeedsMissing(node),
                EnoughImports(node, importNeeded)
            });
        }

        /// <summary>An industry that does not require any trade.</summary>
        [Expose]
        public static Permission NeedsOnly(INode node, Industry _, int __)
        {
            return Permission.From(new[]
            {
                AreNeedsMissing(node)
            });
        }

        /// <summary>An industry that does not have upgrades.</summary>
        [Expose]
        public static Permission NoUpgrade(INode _, Industry __, int ___)
        {
            return Permission.NoWithNoReason();
        }

        /// <summary>An industry that can always be upgraded with no requirements.</summary>
        [Expose]
        public static Permission UpgradeAlways(INode _, Industry __, int ___)
        {
            return Permission.Yes();
        }

        /// <summary>Verify that the node has all its needs fulfilled.</summary>
        public static Reason? AreNeedsMissing(INode node)
        {
            // Null means no objection, and a node with no needs also passes.
            if (node.Needs.All(n => n.IsMet)) return null;

            var unfulfilled = node.Needs.Where(n => !n.IsMet).Select(n => $"<sprite name=\"{n.Icon}\">")
                .JoinToString("");

            // Only level 0 reports unmet needs as unfulfilled; at higher levels the same needs are
            // worded as extra resources wanted.
            if (node.Level == 0)
                return Localization.LS(
                    "warning.needs_unfulfilled",
                    "Has unfulfilled needs ({1}).",
                    unfulfilled);

            return Localization.LS(
                "warning.needs_extra_resources",
                "Wants extra resources ({1}).",
                unfulfilled);
        }

        /// <summary>Verify that the node has at least 1 export route.</summary>
        public static Reason? AtLeastOneExport(INode node)
        {
            // A node whose products are all unreal or non-exportable, including one with no
            // products, needs no export route.
            if (node.Products.All(p => !p.IsReal || !p.Resource.IsExportable)) return null;

            if (node.ExportCount == 0)
            {
                return Localization.LS(
                    "warning.needs_to_export",
                    "Needs to export its goods somewhere.");
            }

            return null;
        }

        /// <summary>Verify that the node has enough export routes.</summary>
        public static Reason? EnoughExports(INode node, int count)
        {
            var exportCount = node.ExportCount;
            // The message shows the current count over the requirement; for example, 1 of 2 gives
            // (1/2).
            if (exportCount >= count) return null;

            return Localization.LS(
                "warning.not_enough_export",
                "Requires at least *{1}* export routes [s:Comment]({2}/{3})[/s].",
                count, exportCount, count);
        }

        /// <summary>Verify that the node has enough import routes.</summary>
        public static Reason? EnoughImports(INode node, int count)
        {
            var importCount = node.ImportCount;
            if (importCount >= count) return null;

            return Localization.LS(
                "warning.not_enough_import",
                "Requires at least *{1}* import routes [s:Comment]({2}/{3})[/s].",
                count, importCount, count);
        }

        /// <summary>Sum of import and export routes together.</summary>
        public static Reason? EnoughTrade(INode node, int count)
        {
            // Imports and exports count together, so 1 import and 2 exports meet a requirement of
            // 3.
            var tradeCount = node.ImportCount + node.ExportCount;
            if (tradeCount >= count) return null;

            return Localization.LS(
                "warning.not_enough_trade",
                "Requires a total of *{1}* imports and exports [s:Comment]({2}/{3})[/s].",
                count, tradeCount, count);
        }

        /// <summary>Require partners.</summary>
        public static Reason? EnoughPartners(INode node, int partnersRequired, int targetLevel)
        {
            // Partners are the producers feeding this node and the consumers it feeds. Only
            // planets at one level below the target or higher are kept, and each is counted once
            // even if linked both ways. For target 3, a level 2 planet that both supplies and buys
            // counts as one partner.
            var connectedPlanets = node.ImportRoutes
                .Select(route => route.Producer)
                .Concat(node.ExportRoutes.Select(route => route.Consumer))
                .Where(n => n is Planet pp && pp.Level >= targetLevel - 1)
                .Distinct()
                .Count();

            if (connectedPlanets >= partnersRequired) return null;

            // The level shown is targetLevel - 1, matching the minimum partner level in the filter
            // above.
            return Localization.LS(
                "warning.not_enough_partners",
                "Has to trade with *{1}* other planets that are [[ref:level.{2}]] or better [s:Comment]({3}/{4})[/s].",
                partnersRequired, targetLevel - 1, connectedPlanets, partnersRequired);
        }
    }
}
