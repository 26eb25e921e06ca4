/*
 * While the owning node view stays hovered and tooltips are allowed for it, this counts down a
 * short delay and then spawns an influences view with entries toward every node the target could
 * be linked to by slipway. Update checks both conditions every frame and discards the preview as
 * soon as either fails. OnDiscard then also removes the spawned influences view. SpawnView gets
 * the candidate nodes from ConnectionKinds and maps each pair to influence entries through
 * InfluencesBetween, which yields one inactive, neutral entry per pair. Setup must supply the
 * owner before Update runs, because Update reads it on every frame.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Async;
using Meve.Extensions;
using Meve.Worlds;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.UI.Extensions.Hovers;
using Meve.Worlds.Views;
using UnityEngine;
using Slipways.Main.GameActions;
using Slipways.Main.States;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.Main.Things.Nodes.Views
{
	[NoPrefab]
    public class VConnectionPreview : View<INode> 
    {
        /// <summary>
        /// Seconds of continuous hover before the influences view appears. It only counts down
        /// while the preview lives, and the spawn happens once, because the value is never positive
        /// again after reaching zero. For example, at 60 frames per second it takes about 18
        /// frames.
        /// </summary>
        private float _timeUntilVisible = 0.3f;

        private INodeView _owner;
        private VNodeInfluences _influencesView;
        
        private void Setup(INodeView owner)
        {
            _owner = owner;
        }

        protected override Pollable OnDiscard()
        {
            // The influences view is still null if the hover ended before the delay ran out.
            _influencesView?.Discard(false);
            return null;
        }

        private void Update()
        {
            var unhovered = !World.Only<Hovering>().IsHovered(_owner);
            var suppressed = !GameState.Current.TooltipAllowed(_owner.gameObject);
            
            if (unhovered || suppressed)
            {
                // Discarding the preview runs OnDiscard, so the influences view goes away with it.
                Discard(false);
                return;
            }

            if (_timeUntilVisible > 0)
            {
                _timeUntilVisible -= Time.deltaTime;
                if (_timeUntilVisible <= 0)
                {
                    _influencesView = SpawnView();
                }
            }
        }

        private VNodeInfluences SpawnView()
        {
            var view = ViewSystem.SpawnView<VNodeInfluences>(Target);
            
            var possibleConnections = ConnectionKinds.DeterminePossibleConnections(World.Only<ConnectionKinds>().Slipway, Target);
            // SelectMany flattens the per-pair entries into one list, and ToList evaluates the
            // lazy iterators before Show receives them.
            var influences = possibleConnections.SelectMany(other => InfluencesBetween(Target, other)).ToList();
            view.Show(influences);

            return view;
        }

        private IEnumerable<NodeInfluence> InfluencesBetween(INode source, INode other)
        {
            yield return new NodeInfluence(source, other, InfluenceType.Inactive, InfluenceSentiment.Neutral);
        }
        
        /// <summary>
        /// Derives directed entries from what each side can produce and what the other side can
        /// take. Here an export is something the source produces that the other node accepts, and
        /// an import is the reverse. A pair with neither yields nothing.
        /// </summary>
        private IEnumerable<NodeInfluence> InfluencesBetween2(INode source, INode other)
        {
            // ToSet drops duplicates, so a resource produced by several candidate industries
            // appears once in the tag.
            var sourceProduces = PotentialProduction(source).ToSet();
            var otherProduces = PotentialProduction(other).ToSet();
            
            var potentialExports = sourceProduces.Where(produced => PotentiallyAccepts(other, produced)).ToArray();
            var potentialImports = otherProduces.Where(produced => PotentiallyAccepts(source, produced)).ToArray();

            var hasExports = potentialExports.Length > 0;
            var hasImports = potentialImports.Length > 0;
            // When trade is possible in both directions, two entries are emitted with opposite
            // offsets of plus and minus 0.04, so the input and output lines don't overlap.
            if (hasExports && hasImports)
            {
                yield return new NodeInfluence(source, other, InfluenceType.PotentialInput, InfluenceSentiment.Neutral)
                {
                    Offset = 0.04f,
                    InputTag = TagFor(potentialImports)
                };
                yield return new NodeInfluence(source, other, InfluenceType.PotentialOutput, InfluenceSentiment.Neutral)
                {
                    Offset = -0.04f,
                    OutputTag = TagFor(potentialExports)
                };
            }
            else if (hasExports)
            {
                yield return new NodeInfluence(source, other, InfluenceType.PotentialOutput, InfluenceSentiment.Neutral)
                {
                    OutputTag = TagFor(potentialExports)
                };
            }
            else if (hasImports)
            {
                yield return new NodeInfluence(source, other, InfluenceType.PotentialInput, InfluenceSentiment.Neutral)
                {
                    InputTag = TagFor(potentialImports)
                };
            }
        }

        /// <summary>
        /// Joins the sprite text of each resource with a slash, so two resources give their two
        /// sprite texts separated by one "/".
        /// </summary>
        private string TagFor(Resource[] resourceList)
        {
            return resourceList.Select(i => i.SpriteText).JoinToString("/");
        }
        
        /// <summary>
        /// A node with an industry counts only products that are both available and real. A node
        /// without one counts the level-0 products of every industry it could host, and a missing
        /// level 0 adds nothing.
        /// </summary>
        private IEnumerable<Resource> PotentialProduction(INode node)
        {
            if (node.Industry != null)
            {
                return node.Products
                    .Where(p => p.IsAvailable && p.IsReal)
                    .Select(p => p.Resource);
            }
            
            return node.AvailableIndustries()
                .SelectMany(industryKind => industryKind.Level(0)?.GetProducts() ?? Enumerable.Empty<Resource>());
        }
        
        /// <summary>
        /// Mirrors PotentialProduction: an existing industry checks its live needs, otherwise any
        /// level-0 need spec of a hostable industry for the same resource counts.
        /// </summary>
        private bool PotentiallyAccepts(INode node, Resource resource)
        {
            if (node.Industry != null)
            {
                return node.Needs
                    .Any(n => n.Wants(resource));
            }

            return node.AvailableIndustries()
                .SelectMany(industryKind => industryKind.Level(0)?.GetNeeds() ?? Enumerable.Empty<NeedSpec>())
                .Any(spec => spec.Resource == resource);
        }
    }
}
