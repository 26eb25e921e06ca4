/*
 * Industry is the element under a node that records which kind and level it runs at. It answers
 * rule questions through the kind's scripted delegates and keeps the kind's quality expressions
 * attached to the node in the world's QualityRegistry. IndustryKind is built from one spreadsheet
 * row, with per-host defaults layered underneath. It supplies localized names, costs and levels 0
 * to 4; numbers above the defined rows get synthesized copies of the top row. IndustryLevel parses
 * "inputs → outputs" specs, where parenthesized outputs mean a non-producing level, and renders
 * text through DisplayedIndustry after node effects have edited it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Costs;
using Slipways.Main.Rules;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Routes;
using Slipways.Main.Zooms.Information;
using Dorsadex;
using UnityEngine;
using Meve.Utilities;
using Meve.Extensions;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Industries
{
    /// <summary>
    /// The parent model is the node that hosts the industry; only Kind and Level are saved.
    /// </summary>
    public class Industry : Element<INode>
    {
        public INode Node => ParentModel;
        [Saved]
        public IndustryKind Kind { get; private set; }
        [Saved]
        public int Level { get; private set; }

        /// <summary>
        /// This goes through IndustryKind.Level, so a saved level above the defined rows returns a
        /// synthesized level instead of failing, while values outside 0 to 4 throw.
        /// </summary>
        public IndustryLevel LevelObject => Kind.Level(Level);

        public IEnumerable<NeedSpec> Needs => LevelObject.GetNeeds();
        public IEnumerable<Resource> Products => LevelObject.GetProducts();
        public bool IsProducing => LevelObject.IsProducing;


        private Industry()
        { }

        public Industry(IndustryKind kind)
        {
            Kind = kind;
            Level = 0;
        }

        /// <summary>
        /// Qualities are attached here and detached on discard using whatever Kind is current at
        /// that moment, so both calls see the same expressions unless ChangeKind runs in between;
        /// ChangeKind swaps them itself.
        /// </summary>
        protected override void OnCreate()
        {
            AttachQualities();
            WhenLevelChanges();
        }

        protected override void OnDiscard()
        {
            DetachQualities();
        }

        /// <summary>
        /// Relies on Permission converting to bool.
        /// </summary>
        public bool IsReadyToUpgrade() => UpgradePermission();

        /// <summary>
        /// MaxLevel counts only the spreadsheet rows. For example, a kind with rows 0 to 2 has
        /// MaxLevel 2, so at level 2 the node is checked against FinalUpgradeRule. Below that, the
        /// kind's upgrade rule is asked about Level + 1.
        /// </summary>
        public Permission UpgradePermission()
        {
            if (Level >= Kind.MaxLevel)
                return FinalUpgradeRule.CheckAll(Node);
            else
                return Kind.Rules.upgrade(Node, this, Level + 1);
        }

        //// I/O and spec

        public bool AcceptsSpecialResource(Resource resource) => Kind.Rules.acceptsSpecial?.Invoke(Node, resource) ?? true;
        /// <summary>
        /// This returns the rule's own three-state answer. The neighbouring members default a
        /// missing rule instead: acceptsSpecial to true, want to false.
        /// </summary>
        public bool? WantsResourceForNormalNeed(Need need, Resource resource) => Kind.Rules.wantNormal(need, resource);
        public bool WantsResourceForSpecialNeed(Need need, Resource resource) => Kind.Rules.want?.Invoke(need, resource) ?? false;
        /// <summary>
        /// supportsProjects defaults to true through its initializer in RuleAccess.
        /// </summary>
        public bool SupportsProjects => Kind.Rules.supportsProjects.Invoke(Node);

        /// <summary>
        /// Does nothing when the kind defines no onConnected rule.
        /// </summary>
        public void WhenConnected(INode to, IConnection connection) => Kind.Rules.onConnected?.Invoke(Node, to, connection);

        private void WhenLevelChanges() => Kind.Rules.onLevelChange?.Invoke(Node);

        /// <summary>
        /// UpgradePermission is not consulted here. The industry is notified first, then its node,
        /// and the level hook runs last, so it observes the new level.
        /// </summary>
        public void Upgrade()
        {
            Level += 1;
            TriggerChange();
            Node.TriggerChange();
            WhenLevelChanges();
        }
        /// <summary>
        /// Level 0 is the floor; a degrade request at that point throws instead of producing a
        /// negative level.
        /// </summary>
        public void Degrade()
        {
            if (Level == 0)
                throw new InvalidOperationException($"Cannot degrade industry at {Node}, already at basic level.");
            Level -= 1;
            TriggerChange();
            Node.TriggerChange();
            WhenLevelChanges();
        }
        /// <summary>
        /// Fires no change notification or level hook; the old kind's qualities are detached and
        /// the new kind's attached.
        /// </summary>
        public void ChangeKind(IndustryKind kind, int level = 0)
        {
            // Detaching must use the old kind's expressions, so it happens before Kind is
            // replaced.
            DetachQualities();
            Kind = kind;
            Level = level;
            AttachQualities();
        }

        private void AttachQualities()
        {
            // The world holds a single QualityRegistry; each value of the kind's QualityMapping is
            // attached to this node.
            var qualities = World.Only<QualityRegistry>();
            foreach (var quality in Kind.QualityExpressions)
            {
                qualities.Attach(quality, Node);
            }
        }

        private void DetachQualities()
        {
            var qualities = World.Only<QualityRegistry>();
            foreach (var quality in Kind.QualityExpressions)
            {
                qualities.Detach(quality, Node);
            }
        }
    }

    /// <summary>
    /// Kinds are data-driven and looked up by ID through All; each one is built once from a row of
    /// the Industries sheet.
    /// </summary>
    public class IndustryKind : StackedDataDriven<IndustryKind>
    {
        //// Parsing

        public const string TypeString = "industry";
        public static string SheetName => "Industries";

        /// <summary>
        /// Services are resolved once, and the returned reader is called per row.
        /// </summary>
        public static Func<IDataRow, IndustryKind> CreateRowReader(Meve.Worlds.Services.ServiceRegistry services)
        {
            var scripting = services.Get<ScriptingService>();
            return row =>
            {
                var id = row["ID"];
                var name = row["Name"];
                // Order of defaulting: modname_default field, default, [], out of which 1st and 3rd are overriden by explicit data
                var defaults = Defaults(row["Host"]);
                // Defaults come from an already loaded kind named "<Host>_default". If that kind
                // is not loaded yet, an empty rule set and an empty quality mapping are used.
                var defaultingRuleSet = defaults?.RuleSet ?? RuleSet.Empty();
                var defaultQualityMapping = defaults?.QualityMapping ?? new ();

                var planets = row.RefList("Planet Types", PlanetKind.All);
                var cost = CompoundCost.Parse(row.String("Costs"));
                // The "Rules" cell is parsed on top of the defaulting rule set.
                var rules = RuleSet.FromSpreadsheetCell(scripting, row, "Rules", defaultingRuleSet);

                var kind = new IndustryKind(id)
                {
                    DisplayName = name,
                    DescriptionLocalizationID = row.SafeString("Description String"),
                    AvailableOn = planets.Select(pk => pk.TypedID).ToList(),
                    BaseCost = cost,
                    BasePriceMultiplier = row.Float("Price Multiplier"),
                    RuleSet = rules,
                    Rules = rules.SetupAccess(new RuleAccess()),
                    QualityMapping = defaultQualityMapping.MergedWith(row.Mapping("Qualities")),
                };
                // Columns "Level 0" through "Level 3" are read. Blank rows above 0 return null and
                // are dropped, and a blank Level 0 becomes an empty producing level, so Levels
                // always has at least one entry.
                kind.Levels = Enumerable.Range(0, 4)
                    .Select(lv => IndustryLevel.Read(kind, lv, row[$"Level {lv}"]))
                    .Where(lv => lv != null)
                    .ToList();
                return kind;
            };
        }

        /// <summary>
        /// Holds the kind's rules as delegates. Fields without OptionalRule are invoked without a
        /// null check. Optional fields either carry a default here or are called with ?.Invoke by
        /// their users.
        /// </summary>
        public class RuleAccess
        {
            public Func<INode, Industry, int, Permission> upgrade;
            public Func<INode, bool> relay;
            public Func<INode, INode, NodeConnectivity> connectivity; // ✓ functional effects
            public Func<INode, IList<PossibleRoute>, RouteChanges> routing; // ✓ functional effects

            [OptionalRule] public Func<bool> hidden = () => false;
            [OptionalRule] public Func<bool> hideLevels = () => false;
            [OptionalRule] public Func<bool?> usesPlanetLevels = () => null;
            [OptionalRule] public Func<Need, Resource, bool> want; // ✓ functional
            [OptionalRule] public Func<Need, Resource, bool?> wantNormal; // ✓ functional
            [OptionalRule] public Func<INode, Resource, bool> acceptsSpecial; // ✓ functional
            [OptionalRule] public Func<PossibleRoute, PossibleRoute?> tweakOutgoingRoutes; // ✓ functional
            [OptionalRule] public Func<INode, bool> hostsProbes = _ => false;
            [OptionalRule] public Func<INode, bool> revealsFog = _ => false;
            /// <summary>
            /// By default the fog radius is the world's standard range from FogOfWar.
            /// </summary>
            [OptionalRule] public Func<INode, float> fogRadius = node => FogOfWar.GetDefaultRange(node.World);
            [OptionalRule] public Func<PlannedConnection, INode, INode, Permission> validateConnection; // ✓ functional
            [OptionalRule] public Func<INode, bool> supportsProjects = _ => true; // ✓ functional
            [OptionalRule] public Func<INode, float> priceMultiplier; // ✓ functional
            [OptionalRule] public Func<INode, bool> cutsRelayTrees;
            [OptionalRule] public Action<INode> onEstablished;
            [OptionalRule] public Action<INode, INode, IConnection> onConnected;
            [OptionalRule] public Action<INode> onLevelChange;
            [OptionalRule] public Action<INode> onInputOutputChange;
            [OptionalRule] public Action<INode, TradeRoute> onRouteEstablished;
            [OptionalRule] public Action<INode> beforeTradeResolution;
            [OptionalRule] public Action<INode> afterTradeResolution;
            [OptionalRule] public Func<INode, PlannedConnection, CompoundCost, CompoundCost> connectionCost;
            [OptionalRule] public Func<INode, InfoBlock> infoUpgrades;
            [OptionalRule] public Func<INode, InfoBlock> infoUnknownNeed;
            [OptionalRule] public Func<INode, InfoBlock> infoUnknownProduct;
            [OptionalRule] public Func<INode, string, IList> infoTooltip;
            [OptionalRule] public Func<INode, VNodeTag.CustomNodeTagFns, string> infoNodeTag;
            [OptionalRule] public Func<INode, string> infoLevelIcon;
            [OptionalRule] public Func<INode, IList> nodeChrome; // ✓ functional
        }



        /// <summary>
        /// This is the inverse of TypedID: "industry.mine" looks up All["mine"]. Replace removes
        /// every occurrence of "industry.", not only the prefix.
        /// </summary>
        public static IndustryKind FromTypedID(string typed) => All[typed.Replace("industry.", "")];

        private IndustryKind(string id) : base(id) { }

        private string DisplayName { get; set; } // Optional - undefined if uses Level 0 name
        /// <summary>
        /// A DescriptionLocalizationID of "x" blanks the name. Otherwise the shared key
        /// industry.&lt;DescriptionLocalizationID&gt; is used only when industry.&lt;ID&gt; has no
        /// translation and the shared key has one. In every other case industry.&lt;ID&gt; is used,
        /// falling back to "".
        /// </summary>
        public override string LName
        {
            get
            {
                if (DescriptionLocalizationID == "x")
                    return "";
                else
                {
                    if (DescriptionLocalizationID != null
                        && !Localization.IsTranslated($"industry.{ID}")
                        && Localization.IsTranslated($"industry.{DescriptionLocalizationID}"))
                        return Localization.L($"industry.{DescriptionLocalizationID}");
                    else
                        return Localization.L($"industry.{ID}", "");
                }
            }
        }
        /// <summary>
        /// Unlike LName, this does not check translations: when a DescriptionLocalizationID is set
        /// it always picks that key's .desc entry.
        /// </summary>
        public string LDescription =>
            DescriptionLocalizationID == "x"
            ? ""
            : Localization.L(DescriptionLocalizationID != null
                           ? $"industry.{DescriptionLocalizationID}.desc"
                           : $"industry.{ID}.desc", "");
        private string DescriptionLocalizationID { get; set; } // Optional - use industry.<ID> instead

        /// <summary>
        /// The hidden rule is evaluated on every access, not cached.
        /// </summary>
        public bool IsHidden => Rules.hidden();

        public IReadOnlyList<string> AvailableOn { get; private set; }
        public IReadOnlyList<IndustryLevel> Levels { get; private set; }

        public CompoundCost BaseCost { get; private set; }
        public float BasePriceMultiplier { get; private set; }
        /// <summary>
        /// A priceMultiplier rule replaces the sheet's "Price Multiplier" rather than scaling it.
        /// </summary>
        public float PriceMultiplier(INode node) => Rules.priceMultiplier?.Invoke(node) ?? BasePriceMultiplier;

        /// <summary>
        /// Synthesized levels are cached per number, so repeated requests return the same object.
        /// </summary>
        readonly Dictionary<int, IndustryLevel> SyntheticLevels = new Dictionary<int, IndustryLevel>();

        public int MaxLevel => Levels.Count - 1;
        public IndustryLevel BaseLevel => Levels[0];
        /// <summary>
        /// For a kind with rows 0 and 1, Level(3) builds a copy of row 1 numbered 3 and caches it,
        /// while Level(5) or Level(-1) throws.
        /// </summary>
        public IndustryLevel Level(int no)
        {
            if (no < IndustryLevel.Initial || no > IndustryLevel.Max)
                throw new ArgumentException($"There is no industry level '{no}' - out of range.");

            if (no >= Levels.Count)
            {
                if (!SyntheticLevels.ContainsKey(no))
                {
                    var top = Levels[^1];
                    var synth = IndustryLevel.Synthesize(top, no);
                    SyntheticLevels[no] = synth;
                }

                return SyntheticLevels[no];
            }
            else
                return Levels[no];
        }

        /// <summary>
        /// Only planets get modifiers, keyed by "everything", "colonization",
        /// "colonization.&lt;planet kind ID&gt;" and this kind's TypedID; other nodes pay BaseCost
        /// unchanged.
        /// </summary>
        public CompoundCost GetCosts(INode node)
        {
            var costs = BaseCost;
            if (node is Planet planet)
                costs = costs.IncludingModifiers(
                    "everything",
                    "colonization", $"colonization.{planet.Kind.ID}",
                    TypedID
                );
            return costs;
        }

        public string TypedID => "industry." + ID;

        private Dictionary<string, string> QualityMapping { get; set; }
        /// <summary>
        /// Only the mapping's values are attached as qualities; its keys are used for merging.
        /// </summary>
        public IEnumerable<string> QualityExpressions => QualityMapping.Values;

        public string BaseDisplayText => Levels[0].LBaseDisplayedText;
        public string DisplayTextForNode(INode node) => Levels[0].DisplayedTextForNode(node);

        /// <summary>
        /// With an empty name this yields only the level 0 text; otherwise it yields
        /// "*Name*(text)".
        /// </summary>
        public override string LReference
        {
            get
            {
                var level1 = Levels[0];
                if (string.IsNullOrEmpty(LName))
                    return level1.LBaseDisplayedText;
                else
                    return $"*{LName}*({level1.LBaseDisplayedText})";
            }
        }

        RuleSet RuleSet { get; set; }
        public RuleAccess Rules { get; private set; }

        /// <summary>
        /// All can be null while the first rows load, and that case counts as having no defaults.
        /// </summary>
        private static IndustryKind Defaults(string hostType)
        {
            var defaultsID = $"{hostType}_default";
            if (All != null && All.ContainsKey(defaultsID))
                return All[defaultsID];
            else
                return null;
        }
    }

    public class IndustryLevel
    {
        public const int Initial = 0;
        public const int Max = 4;

        public IndustryKind Owner { get; }
        public int Number { get; }

        public IReadOnlyList<NeedSpec> BaseNeeds { get; }
        public IReadOnlyList<Resource> BaseProducts { get; }
        public bool IsProducing { get; }

        /// <summary>
        /// The needs and products are copied into new lists, so later changes to the passed
        /// sequences do not reach the level.
        /// </summary>
        private IndustryLevel(IndustryKind owner, int number, IEnumerable<NeedSpec> needs, IEnumerable<Resource> products, bool producing)
        {
            Owner = owner;
            Number = number;
            BaseNeeds = needs.ToList();
            BaseProducts = products.ToList();
            IsProducing = producing;
        }

        /// <summary>
        /// A blank spec gives an empty producing level at number 0 and null above it.
        /// </summary>
        public static IndustryLevel Read(IndustryKind owner, int number, string stringSpec)
        {
            if (string.IsNullOrWhiteSpace(stringSpec))
            {
                if (number == 0)
                    return new IndustryLevel(owner, number, Enumerable.Empty<NeedSpec>(), Enumerable.Empty<Resource>(), true);
                else
                    return null;
            }
            else
            {
                // The spec must contain exactly one '→'. For example, "A B → (C)" gives needs "A
                // B" and a non-producing level with product C.
                var parts = stringSpec.Split('→').Select(s => s.Trim()).ToArray();
                if (parts.Length != 2)
                    throw new System.ArgumentException("Invalid industry spec: " + stringSpec);
                var inputString = parts[0];
                var outputString = parts[1];
                var needs = NeedSpec.ParseSpecString(inputString);
                if (outputString.StartsWith("("))
                {
                    // The first and last characters are stripped, which assumes the parentheses
                    // enclose the whole output part.
                    var products = Resource.ParseSpecString(outputString.Substring(1, outputString.Length - 2));
                    return new IndustryLevel(owner, number, needs, products, false);
                }
                else
                {
                    var products = Resource.ParseSpecString(outputString);
                    return new IndustryLevel(owner, number, needs, products, true);
                }
            }
        }

        /// <summary>
        /// Needs, products and producing state are copied from the original level; only the number
        /// changes.
        /// </summary>
        public static IndustryLevel Synthesize(IndustryLevel original, int newLevelNumber)
        {
            return new IndustryLevel(original.Owner, newLevelNumber,
                                     original.BaseNeeds.ToList(), original.BaseProducts.ToList(), original.IsProducing);
        }

        public IEnumerable<NeedSpec> GetNeeds()
        {
            return BaseNeeds;
        }

        public IEnumerable<Resource> GetProducts()
        {
            return BaseProducts;
        }

        public bool HasNeed(Resource r) => BaseNeeds.Any(n => n.Resource == r);
        /// <summary>
        /// Locked products count only when includeLocked is true, whereas HasNeed ignores the
        /// producing state.
        /// </summary>
        public bool HasProduct(Resource r, bool includeLocked = false) => BaseProducts.Any(p => p == r) && (IsProducing || includeLocked);

        public static string LLevelName(int levelNumber) => Localization.L($"planet_level.{levelNumber}");
        public static string LLevelReference(int levelNumber)
        {
            // The color is looked up by level number, so only -1 to 4 are valid; any other number
            // throws KeyNotFoundException.
            return $"<nobr>:lv{levelNumber}: {LLevelName(levelNumber)}</nobr>".WithColor(TextColors[levelNumber]);
        }
        public static readonly Dictionary<int, Color> TextColors = new Dictionary<int, Color>
        {
            { -1, new Color(0.65f, 0.65f, 0.65f) }, // gray
            {  0, new Color(1.00f, 0.33f, 0.33f) }, // red
            {  1, new Color(0.77f, 0.92f, 0.77f) }, // light green
            {  2, new Color(1.00f, 0.66f, 0.25f) }, // orange
            {  3, new Color(0.60f, 0.80f, 1.00f) }, // cyan
            {  4, new Color(1.00f, 1.00f, 1.00f) }, // white
        };
        public string LName => LLevelName(Number);

        public string LBaseDisplayedText
        {
            get
            {
                // No node is given, so effects are not applied and the text shows the sheet's
                // defaults.
                var di = new DisplayedIndustry(null, Owner, Number);
                return di.GetDisplayedText();
            }
        }

        public string DisplayedTextForNode(INode node)
        {
            var di = new DisplayedIndustry(node, Owner, Number);
            // Effects run in cache order. Each EditDisplayedIndustry either returns a replacement
            // or null to keep the current one, so later effects see earlier edits.
            var fxs = node.GetCachedEffects().OfType<EditDisplayedIndustry>();
            return fxs.Aggregate(di, (di, edi) => edi.Edit(di) ?? di).GetDisplayedText();
        }

        public override string ToString()
        {
            // This mirrors the spec format but with an ASCII arrow, and wraps the products in
            // parentheses when the level does not produce.
            var sb = new StringBuilder().Append($"Level {Number}: ").Append(GetNeeds().Stringify()).Append(" -> ");
            if (IsProducing)
                sb.Append(GetProducts().Stringify());
            else
                sb.Append("(" + GetProducts().Stringify() + ")");
            return sb.ToString();
        }
    }
}
