/*
 * Lens modes as a rich enum. Each mode gives an icon, a view ID, a hotkey setting and the
 * generator that builds a node's input and output resource tags. Four static instances are
 * declared: standard, happiness, income, and missing-and-surplus. The tooltip is the localized
 * "ui.lens." key for the view ID, plus a hotkey tag when a primary key is bound. The happiness and
 * income modes hide the level icon and instead sum a node's current flows into red and green
 * pills.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Enums;
using Slipways.General;
using Slipways.General.Keybindings;
using Slipways.General.Localizations;
using Slipways.General.Templates;
using Slipways.General.UserConfiguration;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Nodes.Lenses;

public abstract class ViewMode : RichEnum
{
    public abstract string Icon { get; }
    public abstract string ViewID { get; }
    public abstract Setting<TwoSlotKeyBinding> HotKey { get; }

    /// <summary>
    /// Signature for tag generators: given a node, it returns the input and output resources to
    /// display and the flags that go with them.
    /// </summary>
    public delegate (
        DisplayedResource[] input,
        DisplayedResource[] output,
        ResourceIOFlags flags
        ) TagGeneratorFn(INode node);

    public virtual string TooltipText
    {
        get
        {
            string result = ("ui.lens." + ViewID).LS();
            // Null-conditional access leaves out the hotkey tag when there is no hotkey setting or
            // its primary key is null.
            var primaryKey = HotKey?.Grab(G.World).PrimaryKey;
            if (primaryKey is not null)
            {
                result += KeyLabels.HotKeyTag(primaryKey.Value);
            }

            return result;
        }
    }

    public virtual bool IsLevelIconVisible => true;
    public virtual bool AreNodePillsUsed => false;
    /// <summary>
    /// Modes that use no pills yield nothing by default.
    /// </summary>
    public virtual IEnumerable<NodePill> GetPillContents(INode node) => Enumerable.Empty<NodePill>();

    /// <summary>
    /// The standard tag is used unless a mode overrides it; only the missing-and-surplus mode does
    /// so here.
    /// </summary>
    public virtual TagGeneratorFn TagGenerator => VNodeTag.StandardNodeTag;

    public (DisplayedResource[] input, DisplayedResource[] output, ResourceIOFlags flags) GenerateTag(INode node) =>
        TagGenerator(node);

    protected ViewMode(string enumName) : base(enumName)
    {
    }

    /// <summary>
    /// Each instance passes its enum name to RichEnum through the ViewMode constructor.
    /// </summary>
    public static readonly ViewMode
        StandardView = new StandardViewMode(),
        HappinessView = new HappinessMode(),
        IncomeView = new IncomeMode(),
        MissingAndSurplusView = new MissingAndSurplusMode();
    
    protected class StandardViewMode : ViewMode
    {
        public StandardViewMode() : base("StandardView")
        {
        }

        public override string Icon => "icon_eye";
        public override string ViewID => "standard";
        public override Setting<TwoSlotKeyBinding> HotKey => SettingKinds.KeyView0;
    }
    
    protected class MissingAndSurplusMode : ViewMode
    {
        public MissingAndSurplusMode() : base("MissingAndSurplusView")
        {
        }
        
        public override TagGeneratorFn TagGenerator => VNodeTag.OnlyMissingAndSurplusTag;

        public override string Icon => "icon_view_unmet_surplus";
        public override string ViewID => "needs_products";
        public override Setting<TwoSlotKeyBinding> HotKey => SettingKinds.KeyView7;
    }
    
    protected class HappinessMode : ViewMode
    {
        public HappinessMode() : base("HappinessView")
        {
        }

        public override string Icon => "icon_view_happiness";
        public override string ViewID => "happiness";
        public override bool IsLevelIconVisible => false;
        public override bool AreNodePillsUsed => true;

        public override IEnumerable<NodePill> GetPillContents(INode node)
        {
            // Happiness modifier flows are summed separately by sign, so gains and losses both
            // show instead of cancelling out.
            var badTotal = 0;
            var positiveTotal = 0;
            foreach (var flow in node.GetCurrentFlows())
            {
                // Only happiness flows of the modifier type count; other resources and flow types
                // are ignored.
                if (flow.resource == Resource.Happiness && flow.category.FlowType == FlowType.Modifier)
                {
                    if (flow.delta < 0)
                    {
                        badTotal += flow.delta;
                    }

                    if (flow.delta > 0)
                    {
                        positiveTotal += flow.delta;
                    }
                }
            }

            // Each pill appears only when its total is nonzero; e.g. deltas -5, -3 and +10 give a
            // red "-8%" pill, then a green "+10%" pill.
            if (badTotal != 0)
            {
                yield return new NodePill
                {
                    bg = NodePill.PillBad,
                    text = $"{badTotal}%",
                };
            }

            if (positiveTotal != 0)
            {
                // The positive pill gets an explicit plus sign, since the negative total already
                // carries its minus.
                yield return new NodePill
                {
                    bg = NodePill.PillGood,
                    text = $"+{positiveTotal}%",
                };
            }
        }

        public override Setting<TwoSlotKeyBinding> HotKey => SettingKinds.KeyView9;
    }
    
    protected class IncomeMode : ViewMode
    {
        public IncomeMode() : base("IncomeView")
        {
        }

        public override string Icon => "icon_view_cash";
        public override string ViewID => "money";
        public override bool IsLevelIconVisible => false;
        public override bool AreNodePillsUsed => true;

        public override IEnumerable<NodePill> GetPillContents(INode node)
        {
            // Same scheme as the happiness mode, but over cash flows of the income type, labelled
            // with the ":$:" tag instead of a percent sign; e.g. deltas -2 and +7 give "-2:$:" and
            // "+7:$:".
            var badTotal = 0;
            var positiveTotal = 0;
            foreach (var flow in node.GetCurrentFlows())
            {
                if (flow.resource == Resource.Cash && flow.category.FlowType == FlowType.Income)
                {
                    if (flow.delta < 0)
                    {
                        badTotal += flow.delta;
                    }

                    if (flow.delta > 0)
                    {
                        positiveTotal += flow.delta;
                    }
                }
            }

            if (badTotal != 0)
            {
                yield return new NodePill
                {
                    bg = NodePill.PillBad,
                    text = $"{badTotal}:$:",
                };
            }

            if (positiveTotal != 0)
            {
                yield return new NodePill
                {
                    bg = NodePill.PillGood,
                    text = $"+{positiveTotal}:$:",
                };
            }
        }

        public override Setting<TwoSlotKeyBinding> HotKey => SettingKinds.KeyView8;
    }
}
