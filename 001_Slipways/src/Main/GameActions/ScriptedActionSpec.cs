/*
 * Defines a node action read from one spreadsheet row, whose behaviour comes from script rules.
 * Fixed columns give the name, description, icon, order, cost and groups, and each optional rule
 * can override the icon, cost, name, tags or animation. AppliesTo and Execute share a custom-data
 * flag on the node: a non-repeatable action sets it when executed, which hides the action from
 * that node until Revert clears it. Costs add global, per-action and group modifiers to the base
 * or rule-computed cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using IronPython.Runtime;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.Main.Commands;
using Slipways.Main.Costs;
using Slipways.Main.Rules;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using UnityEngine;
using Dorsadex;

#nullable disable
namespace Slipways.Main.GameActions
{
    public class ScriptedActionSpec : StackedDataDriven<ScriptedActionSpec>, IActionSpec
    {
        public const string TypeString = "action";

        /// <summary>
        /// The icon path from the sheet, used only when there is no icon rule.
        /// </summary>
        private string DefinedIcon { get; set; }

        private int BaseOrder { get; set; }

        private string Description { get; set; }

        public string? DisplayName { get; private set; }

        public CompoundCost? BaseCost { get; private set; }

        public RulesAccess? Rules { get; private set; }

        public string[] Groups { get; private set; }


        public override string LName => Localization.L(TypedID, DisplayName);
        public string LDescription => Localization.L("action."+ID+".desc", Description);

        public string? LTags(INode node) => Rules.tags?.Invoke(node);


        public string TypedID => $"action.{ID}";


        /// <summary>
        /// For example, node identifier `n1` and ID `mine` give `actions/n1/mine`.
        /// </summary>
        public string TypeSpecifier(INode node) => $"actions/{node.NodeIdentifier}/{ID}";

        public string AnimationID => Rules.animationId?.Invoke() ?? ID;

        public static string SheetName => "Actions";

        public LocalizedString UndoDescription(INode node) => Localization
            .LS("ui.command.take_action", null, DisplayName, node.LDisplayName);

        public Sprite? Icon(INode node)
        {
            var path = DefinedIcon;
            // An icon rule always wins, even when it returns an empty path, which then means no
            // icon.
            if (Rules.icon != null)
                path = Rules.icon(node);

            if (string.IsNullOrEmpty(path))
                return null;

            return node.Services.Get<IconResolver>().Resolve(path);
        }

        public int Order(INode node) => BaseOrder;

        /// <summary>
        /// The cost rule needs a node, so with a null node the sheet cost is used. Modifiers
        /// "everything" and `action.&lt;ID&gt;` always apply, plus the group names, which the row
        /// reader prefixes with "actions.".
        /// </summary>
        public CompoundCost Costs(INode? node)
        {
            var cost = BaseCost;
            if (Rules.cost != null && node != null)
                cost = Rules.cost(node);

            cost = cost.IncludingModifiers("everything", $"action.{ID}");
            if (Groups.Length > 0)
                cost = cost.IncludingModifiers(Groups);

            return cost;
        }

        /// <summary>
        /// With no influences rule, the default returns an empty sequence.
        /// </summary>
        public IEnumerable<NodeInfluence> DetermineInfluences(INode actionNode)
            => Rules.influences(actionNode).Cast<NodeInfluence>();

        public bool IsReversible => Rules.revert != null;

        /// <summary>
        /// Without a repeatable rule the action counts as one-shot, so Execute marks the node.
        /// </summary>
        public bool IsRepeatable => Rules.repeatable?.Invoke() ?? false;

        public bool DeferCosts => Rules.deferCosts?.Invoke() ?? false;

        string IActionSpec.ID => ID;

        public ScriptedActionSpec(string id) : base(id)
        {
        }

        /// <summary>
        /// The per-node custom-data key; for ID `mine` it is `action_taken:mine`.
        /// </summary>
        private string ActionTakenKey => "action_taken:" + ID;

        public bool AppliesTo(INode node)
        {
            var cd = node.CustomData;
            // A node that already took a one-shot action is excluded before the applies rule runs.
            if (cd.Has(ActionTakenKey))
                return false;

            return Rules.applies(node);
        }

        public object Execute(ICommand sourceCommand, INode node)
        {
            object result;
            // executeWithContext is preferred over execute and also receives the issuing command
            // under the "command" key. An action that defines neither throws.
            if (Rules.executeWithContext != null)
            {
                var contextDict = new Dictionary<string, object> { ["command"] = sourceCommand };
                result = Rules.executeWithContext(node, contextDict);
            }
            else if (Rules.execute != null)
            {
                result = Rules.execute(node);
            }
            else
            {
                throw new InvalidOperationException(
                    $"Action '{ID}' does not specify how to execute it.");
            }

            // Marking the node here is what makes AppliesTo return false for it afterwards.
            if (!IsRepeatable)
            {
                var cd = node.CustomData;
                cd.Set(ActionTakenKey, true);
            }

            return result;
        }

        public void Revert(INode node, object originalResult)
        {
            if (!IsReversible)
                throw new InvalidOperationException(
                    $"Action '{ID}' is not reversible - no 'revert' rule was specified for it.");

            // The revert rule gets the value Execute returned. Clearing the flag afterwards lets
            // the action apply to the node again.
            Rules.revert(originalResult);

            var cd = node.CustomData;
            cd.Clear(ActionTakenKey);
        }

        /// <summary>
        /// The name rule's result is cast to string, so it must convert; without the rule the
        /// localized name is used.
        /// </summary>
        public string LDisplayNameFor(INode node) =>
            Rules.displayedName == null ? LName : (string)Rules.displayedName(node);


        public static Func<IDataRow, ScriptedActionSpec> CreateRowReader(ServiceRegistry services)
        {
            // The scripting service is looked up once, and the returned reader reuses it for every
            // row.
            var scripting = services.Get<ScriptingService>();


            return row =>
            {
                var id = DataRowCommonParsing.String(row, "ID");

                // Rules are built from the row's "Rules" cell and then bound to a RulesAccess,
                // which fills the delegate fields.
                var rules = RuleSet.FromSpreadsheetCell(scripting, row,
                    "Rules");

                var cost = CompoundCost.Parse(DataRowCommonParsing.String(row, "Costs"));
                return new ScriptedActionSpec(id)
                {
                    DisplayName = DataRowCommonParsing.String(row, "Name"),
                    Description = DataRowCommonParsing.String(row, "Description"),
                    DefinedIcon = DataRowCommonParsing.String(row, "Icon"),
                    BaseOrder = DataRowCommonParsing.Int(row, "Order"),
                    Groups = DataRowCommonParsing.CommaSeparatedStrings(row, "Groups")
                        .Select(g => "actions." + g).ToArray(),

                    BaseCost = cost,

                    Rules = rules.SetupAccess(new RulesAccess())
                };
            };
        }

        public override string LReference => Localization.L("action.referenced",
            "the *{1}* action", LName);

        public override string LReferenceExplanation => LDescription;

        public IEnumerable<IUIBlock> GenerateTooltipInfo(World world,
            NodeAction action, Permission permission, bool pinned)
        {
            var node = action.Target;
            // The text is built as one string: the header name, the cost line, one warning per
            // reason when the action is not allowed, then the description after a spacer.
            var tt = TextStyle.TooltipHeader.Apply(LDisplayNameFor(node));

            var cost = action.Cost.Description(
                CostDescriptionFlags.SkipZero, 
                " <sprite name=\"separator\"> ");
            tt += '\n' + TextStyle.TooltipLightComment.Apply(cost);
            if (!permission.Allowed)
            {
                foreach (var reason in permission.Reasons)
                    tt += '\n' + TextStyle.TooltipWarning.Apply(reason);
            }

            var description = TextStyle.TooltipAside.Apply(LDescription);
            if (!string.IsNullOrEmpty(description))
            {
                tt += RichText.ParagraphSpacer(0.3f);
                tt += TextStyle.TooltipLightComment.Apply(description);
            }

            yield return Block.Text(tt, marginsXY: new Vector2(8, 8));
        }

        /// <summary>
        /// Delegates bound to the action's script rules. Only applies has no default and no
        /// OptionalRule mark; influences has a default that returns no influences.
        /// </summary>
        public class RulesAccess
        {
            [OptionalRule]
            public Func<INode, LocalizedString>? displayedName;

            public Func<INode, bool> applies = null!;

            [OptionalRule]
            public Func<INode, object>? execute;

            [OptionalRule]
            public Func<INode, Dictionary<string, object>, object>? executeWithContext;

            [OptionalRule]
            public Action<object>? revert;

            [OptionalRule]
            public Func<INode, string>? tags;

            [OptionalRule]
            public Func<INode, string>? icon;

            [OptionalRule]
            public Func<INode, CompoundCost>? cost;

            [OptionalRule]
            public Func<bool>? repeatable;

            [OptionalRule]
            public Func<bool>? deferCosts;

            [OptionalRule]
            public Func<string>? animationId;

            [OptionalRule]
            public Func<INode, IEnumerable<object>> influences = _ => Enumerable.Empty<NodeInfluence>();
        }
    }
}
