/*
 * Colonizing a node means establishing a chosen industry kind on it, with costs taken from that
 * industry. Execute establishes the industry and fires the PlanetColonized trigger, and Revert
 * abandons the industry and rebuilds the fog of war. The tooltip and tag text draw on the
 * industry's name, description and level data. A group of private helpers compares production and
 * needs to work out, for each node reachable by slipway, whether the colonized node could export
 * to it, import from it, or both. DetermineInfluences itself yields an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Utilities;
using Slipways.Main.Commands;
using Slipways.Main.Costs;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Zooms.Information;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.General.UI;
using Slipways.General.UI.BlockLists;
using Slipways.General.UI.BlockLists.Blocks;
using UnityEngine;
using Slipways.Main.Things.Connections;
using Slipways.General.GameData;
using Meve.Worlds;

namespace Slipways.Main.GameActions {
	
	public class ColonizeActionSpec : IActionSpec {
		
		public IndustryKind IndustryKind { get; }
		
		public ColonizeActionSpec (IndustryKind industryKind) {
			IndustryKind = industryKind;
		}
		
		public string ID => "colonize";

		public string AnimationID => ID;

		public string LName => IndustryKind.LName;
		
		public string LDisplayNameFor(INode node) => LName;

		public string LDescription => IndustryKind.LDescription;

		public bool IsReversible => true;

		/// <summary>
		/// Includes both the node identifier and the industry ID, so colonizing one node with two
		/// different industries gives two distinct specifiers.
		/// </summary>
		public string TypeSpecifier (INode node) => ("colonize/" + node.NodeIdentifier + "/" + IndustryKind.ID);

		public string LTags(INode node) => GenerateIoText(node);

		public Sprite Icon(INode node) => null;

		public int Order(INode node) => 0;
		public CompoundCost Costs (INode node) => IndustryKind.GetCosts(node);
		public bool DeferCosts => false;

		public IEnumerable<NodeInfluence> DetermineInfluences (INode actionNode) => Enumerable.Empty<NodeInfluence>();

		public object Execute(ICommand command, INode node) {
			node.EstablishIndustry(IndustryKind);
			// The trigger's arguments are a flat array of a name followed by its value.
			node.World.Only<Triggering>().Activate(Trigger.PlanetColonized, new object[] {"node", node});
			// Any non-null result counts, because NodeAction.WasExecuted treats a null result as
			// not executed, and Revert would then throw.
			return true;
		}

		public void Revert (INode node, object a) {
			node.AbandonIndustry();
			// The rebuild comes after AbandonIndustry, so it sees the node with no industry.
			node.World.Only<Things.Fogs.FogOfWar>().Rebuild();
		}

		/// <summary>
		/// Only level 0 of the industry is shown, at 1.35 size.
		/// </summary>
		string GenerateIoText (INode node) => IndustryKind.Level(0).DisplayedTextForNode(node).WithSize(1.35f);
		
		
		public LocalizedString UndoDescription (INode node) => Localization.LS("ui.command.colonize", null, node.LDisplayName);
		/// <summary>
		/// Yields three blocks in order: the header text with costs, warnings and description; a
		/// column of all industry levels summarized; and the pin or unpin hint.
		/// </summary>
		public IEnumerable<IUIBlock> GenerateTooltipInfo(World world, NodeAction action, Permission permission, bool pinned) {
			var node = action.Target;
			
			var c1 = TextStyle.TooltipHeader.Apply(IndustryKind.LName);
			var costs = action.Cost.Description(flags: CostDescriptionFlags.SkipZero, separator: " <sprite name=\"separator\"> ");
			
			c1 += "\n" + TextStyle.TooltipLightComment.Apply(costs);

			// Each denial reason gets its own warning line, and only when the action is not
			// allowed.
			if (!permission.Allowed) {
				foreach(var reason in permission.Reasons)
					c1 += "\n" + TextStyle.TooltipWarning.Apply(reason);
			}

			var desc = TextStyle.TooltipAside.Apply(IndustryKind.LDescription);
			if (!string.IsNullOrEmpty(desc)) {
				c1 += RichText.ParagraphSpacer(0.3f);
				c1 += TextStyle.TooltipLightComment.Apply(desc);
			}
			
			yield return Block.Text(c1, null, new Vector2(8f, 8f));
			
			var s = IndustryLevelFormatting.AllLevelsSummarized(node, IndustryKind, new IndustryLevelFormatting.Settings {
				inactiveSpriteTint = new Color(0.8f, 0.8f, 0.8f),
				iconSize = 1f,
				iconVOffset = -0.2f,
			});
			s = s.WithSize(0.8f);

			var x = new BColumns();
			x.Height(-1f).Padding(-3f, 0f, 4f, 0f)
				.Column(-1f, 0f, s);
			
			yield return x;

			// A pinned tooltip offers "unpin_this_option", and an unpinned one offers
			// "pin_this_option".
			var lsPin = Localization.LS("menus.ui." + (pinned ? "unpin_this_option" : "pin_this_option"));
			yield return Block.Text(lsPin, style: TextStyle.TooltipLight);
		}

		/// <summary>
		/// Every node that a slipway could connect to from the source is checked, and the
		/// influences found for each pair are concatenated.
		/// </summary>
		IEnumerable<NodeInfluence> PossibleConnections (INode source) {
			return ConnectionKinds
				.DeterminePossibleConnections(source.World.Only<ConnectionKinds>().Slipway, source)
				.SelectMany(other => InfluencesBetween(source, other));
		}

		/// <summary>
		/// If the selected industry produces a resource the other node wants, and the other node
		/// produces one the industry needs, two influences are yielded with offsets +0.04 and
		/// -0.04. If only one direction matches, a single influence with no offset is yielded, and
		/// if neither matches, none is.
		/// </summary>
		IEnumerable<NodeInfluence> InfluencesBetween(INode source, INode other) {
			var sourceProduction = PotentialProduction(source, IndustryKind).ToSet();
			var otherProduction = PotentialProduction(other).ToSet();
			
			var potentialExports = sourceProduction.Where(produced => PotentiallyAccepts(other, produced)).ToArray();
			var potentialImports = otherProduction.Where(produced => PotentiallyAccepts(source, produced, IndustryKind)).ToArray();

			var canExport = potentialExports.Length > 0;
			var canImport = potentialImports.Length > 0;
			
			if (canExport && canImport) {
				yield return new NodeInfluence(source, other, InfluenceType.PotentialInput, InfluenceSentiment.Neutral) {Offset = 0.04f, InputTag = TagFor(potentialImports)};
				yield return new NodeInfluence(source, other, InfluenceType.PotentialOutput, InfluenceSentiment.Neutral) {Offset = -0.04f, OutputTag = TagFor(potentialExports)};
			} else if (canExport) {
				yield return new NodeInfluence(source, other, InfluenceType.PotentialOutput, InfluenceSentiment.Neutral) {OutputTag = TagFor(potentialExports)};
			} else if (canImport) {
				yield return new NodeInfluence(source, other, InfluenceType.PotentialInput, InfluenceSentiment.Neutral) {InputTag = TagFor(potentialImports)};
			}
		}

		/// <summary>
		/// For example, two resources give their sprite texts joined as "a/b".
		/// </summary>
		string TagFor(Resource[] resourceList) {
			return resourceList.Select(i => i.SpriteText).JoinToString("/");
		}
		
		/// <summary>
		/// An established industry takes precedence, and only its products that are available and
		/// real count. Otherwise the selected industry's level 0 products are used, and failing
		/// that, the level 0 products of every industry available on the node. A missing level 0
		/// contributes nothing.
		/// </summary>
		IEnumerable<Resource> PotentialProduction(INode node, IndustryKind selectedIndustry = null) {
			if (node.Industry != null) {
				return node.Products.Where(p => p.IsAvailable && p.IsReal).Select(p => p.Resource);
			}

			if (selectedIndustry != null) {
				return selectedIndustry.Level(0)?.GetProducts() ?? Enumerable.Empty<Resource>();
			}

			return node.AvailableIndustries().SelectMany(industryKind => industryKind.Level(0)?.GetProducts() ?? Enumerable.Empty<Resource>());
		}

		/// <summary>
		/// This follows the same precedence as PotentialProduction, but checks needs instead of
		/// products.
		/// </summary>
		bool PotentiallyAccepts(INode node, Resource resource, IndustryKind selectedIndustry = null) {
			if (node.Industry != null) {
				return node.Needs.Any(n => n.Wants(resource));
			}

			if (selectedIndustry != null) {
				return (selectedIndustry.Level(0)?.GetNeeds() ?? Enumerable.Empty<NeedSpec>()).Any(spec => spec.Resource == resource);
			}

			return node.AvailableIndustries().SelectMany(industryKind => industryKind.Level(0)?.GetNeeds() ?? Enumerable.Empty<NeedSpec>()).Any(spec => spec.Resource == resource);
		}
	}
}
