/*
 * Defines project kinds read from the "Projects" data sheet, pairing columns for name, icon, base
 * cost and required level with a script object whose functions can override description, cost,
 * availability and extra requirements. CreateRowReader builds each kind and obtains that object by
 * running a script command derived from the ID. Callers then ask a kind for its current cost on a
 * node, whether it is offered there, and whether it can be built now; that last check tests script
 * requirements, then node level, then affordability, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Utilities;
using Meve.Worlds.Services;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.Main.Commands.Implicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Rules.Attributes;
using Slipways.General.GameData;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Planets;
using Slipways.Main.Empires;
using Slipways.General.Strings;
using Dorsadex;

namespace Slipways.Main.Things.Nodes.Projects {
    public class ProjectKind : StackedDataDriven<ProjectKind> {
        
        public static string SheetName { get; } = "Projects";

        /// <summary>
        /// Returns a row reader rather than a kind, so the scripting service is looked up once and
        /// reused for every row.
        /// </summary>
        public static Func<IDataRow, ProjectKind> CreateRowReader(ServiceRegistry services) {
            var scripting = services.Get<ScriptingService>();
            return row => {
                var project = new ProjectKind(row.String("ID")) {
                    DisplayName = row.String("Name"),
                    Icon = row.String("Icon"),
                    BaseCost = CompoundCost.Parse(row.String("Costs")),
                    RequiredLevel = row.Int("Req. Level"),
                };
                var data  = row.String("Qualities");
                if(!string.IsNullOrWhiteSpace(data)) {
                    // Each non-blank line of the Qualities cell becomes one trimmed expression;
                    // "A()\n\n B() " yields A() and B().
                    project.QualityExpressions = data.Split('\n')
                        .Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
                } else {
                    // Without listed qualities, one default expression is formed from the ID
                    // converted by ToUpperCamel plus "Quality()", so QualityExpressions always has
                    // at least one entry.
                    project.QualityExpressions = new[] { project.ID.ToUpperCamel() + "Quality()" };
                }
                // The script object comes from running the ID converted by ToUpperCamel followed
                // by "Project()".
                var projectPython = $"{project.ID.ToUpperCamel()}Project()";
                var pyProject = scripting.RunCommand(projectPython);
                // Callers null-check description and cost, but call available,
                // requirementsFulfilled and usesGlobalQualities directly, which have defaults set
                // below.
                project.Rules = scripting.SetupMethodAccess<RuleAccess>(new RuleAccess(), pyProject);
                return project;
            };
        }

        private string DisplayName { get; set; }
        public CompoundCost BaseCost { get; private set; }
        public IReadOnlyList<string> QualityExpressions { get; private set; }
        public int RequiredLevel { get; private set; }
        public string Icon { get; private set; }
        public ProjectKind(string id) : base(id) {
        }
        
        

        /// <summary>
        /// This prefixed ID keys the project's cost modifiers and its tech description text.
        /// </summary>
        public string TypedID => "project." + ID;
        
        /// <summary>
        /// Localized under "project.&lt;ID&gt;", with the sheet's Name column as fallback.
        /// </summary>
        public override string LName => Localization.L("project." + ID, DisplayName);
        
        /// <summary>
        /// Without a node, a script description function receives null.
        /// </summary>
        public string LDescription => LDescriptionAt(null);

        public RuleAccess Rules { get; private set; }

        public class RuleAccess {
            [OptionalRule]
            public Func<INode, string> description;
            [OptionalRule]
            public Func<INode, CompoundCost> cost;
            [OptionalRule]
            public Action<BuiltProject> whenBuilt;
            [OptionalRule]
            public Func<INode, bool> available = _ => true;
            [OptionalRule]
            public Func<INode, Permission?> requirementsFulfilled = _ => Permission.Yes();
            [OptionalRule]
            public Func<INode, IList> qualities;
            [OptionalRule]
            public Func<bool> usesGlobalQualities = () => false;
        }
        
        /// <summary>
        /// A script description wins; otherwise the description of the first quality expression is
        /// used, which the row reader always provides.
        /// </summary>
        public string LDescriptionAt(INode node) {
            if(Rules.description != null) {
                return Rules.description(node);
            }
            return G.Qualities.Get(QualityExpressions[0]).LDescription;
        }

        /// <summary>
        /// The base or script cost passes through modifiers matched by "everything", "project" and
        /// TypedID, then through the global cost modifiers applied once for this kind.
        /// </summary>
        public CompoundCost CurrentCost(INode node) {
            var cost = BaseCost;
            if(Rules.cost != null) {
                cost = Rules.cost(node);
            }
            cost = cost.IncludingModifiers("everything", "project", TypedID);
            cost = GlobalCostModifiers.ApplyOnce(this, cost);
            return cost;
        }

        public bool UsesGlobalQualities => Rules.usesGlobalQualities();

        public bool IsAvailableOn(INode node) => Rules.available(node);

        public Permission CanBeBuiltNowOn(INode node) {
            // A null from the script counts as allowed; any refusal is returned before level and
            // cost are checked, so its reasons take precedence.
            var lacking = Rules.requirementsFulfilled(node) ?? Permission.Yes();
            if(!lacking) { return lacking; }
            // Planets get a level message; for other nodes a required level of 1 means the
            // structure must be active, and higher levels, e.g. 2 against a level 1 structure, get
            // a generic too-low message.
            if(node.Level < RequiredLevel) {
                if(node is Planet) {
                    return Permission.No(Localization.LS("project.insufficient_level",
                        "This planet is not advanced enough for this project."));
                } else if(RequiredLevel == 1) {
                    return Permission.No(Localization.LS("project.structure_must_be_active"));
                }
                return Permission.No(Localization.LS("project.structure_level_too_low"));
            }
            
            var costs = CurrentCost(node);
            var flow = node.World.Only<Empire>();
            // Affordability is checked against the world's Empire using the fully modified cost.
            if(!costs.IsAffordable(flow)) {
                return Permission.No(Localization.LS("project.cant_afford", "Cannot afford the cost."));
            }
            return Permission.Yes();
        }
        
        public override string LReference => Localization.L("project.referenced", "the *{1}* project",
            LName);
            
        public override string LReferenceExplanation => LDescription;
        
        /// <summary>
        /// A custom description of this project for the technology screen, only if one has been localized in.
        /// </summary>
        public string LCustomTechDescription => Localization.IsTranslated(TypedID + ".tech_description")
            ? Localization.L(TypedID + ".tech_description")
            : null;
    }
}
