/*
 * Defines structure types loaded from the "Structures" sheet. Each row becomes a StructureKind
 * whose optional script rules can override cost, permission, placement, building, model and
 * description. Cost comes from the cost rule or BaseCost and then passes through named and global
 * modifiers. CanBeBuilt combines that cost with the rule permission and any remaining limited
 * builds. BuildAt either hands construction to a build rule or adds one Structure to the world,
 * and StructureTooltips assembles name, cost, free builds, problems and description into tooltip
 * text.
 */
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Newtonsoft.Json;
using Slipways.General;
using Slipways.General.Audio;
using Slipways.General.GameData;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.Main.Commands;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Rules;
using Slipways.Main.Rules.Attributes;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Structures.Placing;
using Slipways.Main.Unlocks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorsadex;

namespace Slipways.Main.Things.Structures
{
  public class StructureKind : StackedDataDriven<StructureKind>
  {
    public static string SheetName { get => "Structures"; }
		/// <summary>
		/// Resolves the scripting service once and returns a reader that every row shares. Each
		/// call turns a row into a kind, parsing the Rules cell into a rule set exposed through a
		/// fresh RuleAccess.
		/// </summary>
		public static Func<IDataRow, StructureKind> CreateRowReader (ServiceRegistry services) {
			var scripting = services.Get<ScriptingService>();
			return (row) => {
        var s = new StructureKind(row.String("ID"))
        {
          DisplayName = row.String("Name"),
          Industry = row.Ref("Industry", IndustryKind.All, true),
          BaseCost = CompoundCost.Parse(row.String("Costs")),
          Description = row.String("Description"),
          ObstructionRadius = row.Float("Obstruction Radius"),
          Rules = RuleSet.FromSpreadsheetCell(scripting, row, "Rules")
            .SetupAccess(new RuleAccess())
        };
				return s;
			};
		}

		private string DisplayName { get; set; }
    private string Description { get; set; }


    public CompoundCost BaseCost { get; private set; }
    /// <summary>
    /// FromTypedId strips this "structure." prefix, so "structure.mine" and "mine" name the same
    /// kind. The prefixed form keys localization, modifier and limited-unlock lookups.
    /// </summary>
    public string TypedID => "structure." + ID;
    public override string LName => Localization.L(TypedID, DisplayName);
    /// <summary>
    /// A description rule returns finished text. Otherwise descriptionData supplies format
    /// arguments for the localized ".desc" string. Failing both, that string is used with the
    /// sheet's Description.
    /// </summary>
    public string LDescription {
      get {
        if (Rules.description != null) {
          return Rules.description(this);
        } else if (Rules.descriptionData != null) {
          var data = Rules.descriptionData(this);
          return Localization.L(TypedID + ".desc", Description, data.Cast<object>().ToArray());
        }

        return Localization.L(TypedID + ".desc", Description);
      }
    }
    public IndustryKind Industry { get; private set; }
    public float ObstructionRadius { get; private set; }
    public RuleAccess Rules { get; private set; }

    /// <summary>
    /// Holds optional script hooks. Where a hook is null, CurrentCost, CanBeBuilt, BuildAt and
    /// ModelID fall back to built-in behaviour. The hooks placement, whenPlaced and unlisted start
    /// with working defaults instead: place anywhere, do nothing, and listed.
    /// </summary>
    public class RuleAccess {
      /// <returns>Tooltip content</returns>
      [OptionalRule] public Func<INode, string, IList> tooltip = null;
      [OptionalRule] public Func<StructureKind, bool> availableForBuilding = null;
      [OptionalRule] public Func<StructureKind, Permission> allowedToBuild = null;
      [OptionalRule] public Func<INode, IndustryKind> industry = null;
      [OptionalRule] public Func<IList> decorations = null;
      [OptionalRule] public Func<PlannedStructure, IModel, bool> canBeObstructedBy = null;
      [OptionalRule] public Func<StructureKind, CompoundCost> cost = null;
      [OptionalRule] public Func<PlannedStructure, CompoundCost> dynamicCost = null;
      [OptionalRule] public Func<ICommand, Vector2, StructureKind, IList> build = null;
      [OptionalRule] public Func<INode, IList<object>> affects = null;
      [OptionalRule] public Func<StructureKind, string> description = null;
      [OptionalRule] public Func<StructureKind, IList> descriptionData = null;
      [OptionalRule] public Func<IList> placement = DefaultPlacement;
      [OptionalRule] public Func<int> placementChannel = null;
      [OptionalRule] public Func<INode, float?> effectiveSlipwayRadius = null;
      [OptionalRule] public Action<INode> whenPlaced = _ => { };
      [OptionalRule] public Func<string> structureModel = null;
      [OptionalRule] public Func<PlannedStructure, IObstruction> plannedObstruction = null;
      [OptionalRule] public Func<Structure, IObstruction> obstruction = null;
      /// <returns>Points to check for FOW coverage on top of the foundation and gates - Vector2 or null.</returns>
      [OptionalRule] public Func<PlannedStructure, IList> fowCheckPoints = null;
      [OptionalRule] public Func<INode, NodeConnectivity?> connectivity = null;
      [OptionalRule] public Func<StructureKind, bool> unlisted = _ => false;
    }

    public StructureKind(string id) : base(id) { }

		/// <summary>
		/// Unknown IDs throw KeyNotFoundException rather than returning null.
		/// </summary>
		public static StructureKind FromTypedId(string typedId) {
			string id = typedId.Replace("structure.", "");
			if (All.ContainsKey(id)) {
				return All[id];
			} else {
				throw new KeyNotFoundException("No such structure type: " + typedId + ".");
			}
		}

		/// <summary>
		/// A cost rule replaces BaseCost entirely. The result then takes modifiers under
		/// "everything", this kind's typed ID and "structure", and finally global modifiers. The
		/// world argument is not read.
		/// </summary>
		public CompoundCost CurrentCost(World world) {
      var baseCost = Rules.cost?.Invoke(this) ?? BaseCost;
      var cost = baseCost.IncludingModifiers(
        "everything", TypedID, "structure");
      return GlobalCostModifiers.ApplyOnce(this, cost);
    }
		/// <summary>
		/// The checks run in order. With no Empire, building is allowed. A denial from
		/// allowedToBuild is returned with its own reasons. After that, a kind is refused only if
		/// it is unaffordable and no limited builds remain, so an unaffordable kind with 2 free
		/// builds is allowed.
		/// </summary>
		public Permission CanBeBuilt(World world) {
			var empire = world.Any<Empire>();
			if (empire == null) {
				return Permission.Yes();
			}

			var permission = Rules.allowedToBuild?.Invoke(this) ?? Permission.Yes();
			if (!permission.Allowed) {
				return permission;
			}

			var buildsRemaining = world.Only<LimitedUnlocks>().Remaining(TypedID);
			if (!CurrentCost(world).IsAffordable(empire) && !(buildsRemaining > 0)) {
				return Permission.No("structure.cant_afford".LS ("Can't afford the costs."));
			}
			return Permission.Yes();
		}
		public int BuildsRemaining(World world) {
			return world.Any<LimitedUnlocks>()?.Remaining(TypedID) ?? 0;
		}

    private static IList DefaultPlacement () {
      return new PlaceAnywhere[] { new PlaceAnywhere () };
    }

    /// <summary>
    /// Calls the placement rule anew on each read, and every item must implement
    /// IStructurePlacement or the cast throws.
    /// </summary>
    public IList<IStructurePlacement> PlacementRules =>
      Rules.placement().Cast<IStructurePlacement>().ToArray();

		/// <summary>
		/// The sound plays before building. A build rule receives the command, position and kind
		/// but not the rotation or world, and it may return several nodes. Otherwise one rotated
		/// Structure is added.
		/// </summary>
		public IList<INode> BuildAt (ICommand command, World world, Vector2 position, float rotation) {
      SoundCue.StructureBuilt.Play();

      if (Rules.build != null) {
        return Rules.build(command, position, this).Cast<INode>().ToArray();
      } else {
        var s = new Structure(position, this);
        s.Rotation = rotation;
        world.Add(s);
        return new [] {s};
      }
    }

		public string ModelID() {
			return Rules.structureModel?.Invoke() ?? ID;
		}

		public override string LReference {
			get {
				return "structure.building".L("*{1}* structures", LName);
			}
		}
		public override string LReferenceExplanation {
			get {
				return LDescription;
			}
		}
		public static string LInContextOf(IEnumerable<StructureKind> kinds) {
			return "structure.context".CommaList(kinds.Select(k => "*" + k.LName + "*"));
		}
		public static string LInAllContexts() {
			return "structure.all_contexts".L("on *all structures*");
		}
	}

	public static class StructureTooltips {
		/// <summary>
		/// FillTemplate's four arguments fill {1} to {4} in order: title, cost, description,
		/// problems. This puts any problems between the cost aside and the description.
		/// </summary>
		private static readonly string TextPattern = @"[s:TooltipHeader]<color=#ddddff>{1}[/s]
[s:TooltipAside]{2}
[/s]{4}<size=80%>
[s:TooltipText]{3}[/s]";
		/// <summary>
		/// With a world, the tooltip shows the modified current cost, free builds and build
		/// problems. Without one, it shows only the base cost with zero parts skipped, and it skips
		/// the availability check.
		/// </summary>
		public static string TooltipText(World world, StructureKind s) {
			var title = s.LName;
			string cost;
			var availability = Permission.Yes();
			if (world != null) {
				cost = s.CurrentCost(world).Description(
					CostDescriptionFlags.LongForm,
					" :separator: "
				);
				var builds = s.BuildsRemaining(world);
				// The value int.MaxValue counts as unlimited and 0 as none, so neither is shown as
				// a free-build count.
				if (builds != int.MaxValue && builds != 0) {
					cost +=
						" :separator: " +
						TextStyle.Bad.Apply((string)"structure.free_builds".LS(null, builds));
				}

				availability = s.CanBeBuilt(world);
			} else {
				cost = s.BaseCost.Description(
					CostDescriptionFlags.SkipZero | CostDescriptionFlags.LongForm,
					" :separator: "
				);
			}

			// Each denial reason gets its own line, and the block is styled as a warning and ends
			// with a newline.
			string problems = !availability ? availability.Reasons.JoinToString("\n") : "";
			if (problems != "") {
				problems = TextStyle.TooltipWarning.Apply(problems) + "\n";
			}

			var description = s.LDescription;

			return G.Templating.FillTemplate(TextPattern, title, cost, description, problems);
		}
	}
}
