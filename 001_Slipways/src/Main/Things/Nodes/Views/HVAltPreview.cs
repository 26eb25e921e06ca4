/*
 * Draws potential trade links between nodes that are not yet connected, as preview overlays. Each
 * frame, Update picks a source. While the preview key is held and no planned operation exists, the
 * source is the options from the node under the pointer or gamepad cursor. Otherwise it is the
 * game state's current source. When the shown source changes, every existing VNodeInfluences view
 * is discarded, and one new view is spawned per distinct left-hand node that has at least one
 * influence. InfluencesFor compares what each side could produce with what the other could accept.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Indexing;
using Slipways.Main.GameActions;
using Slipways.Main.States;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Products;
using Slipways.General.UI;
using UnityEngine;
using Slipways.General.Gamepads.Emulation;
using Slipways.General.InputMethods;

namespace Slipways.Main.Things.Nodes.Views
{
    [NoPrefab]
    public class HVAltPreview : HeadlessView
    {
        /// <summary>
        /// Checked with WasNot each frame, so that rebuilding happens only when the targeted node
        /// or the shown source differs from before.
        /// </summary>
        private Latch<INode> _targetedNode = null;
        private Latch<AltPreviewSource> _shownSource = null;
        /// <summary>
        /// Options from the targeted node. They take precedence over the game state's source, and
        /// are null when no node is targeted.
        /// </summary>
        private AltPreviewSource _altSource = null;
        /// <summary>
        /// Views currently on screen, owned by this preview and replaced as a whole on each source
        /// change.
        /// </summary>
        private List<VNodeInfluences> _connectionViews = new List<VNodeInfluences>();
        private Reachability _reachability;

        protected override void OnMount()
        {
            _reachability = World.Only<Reachability>();
        }

        private void Update()
        {
            INode node = World.Only<CommonControls>().PreviewKeyPressed() ? FindClosestNode() : null;
            // A planned operation suppresses the key-driven preview, so the game state's source
            // shows instead.
            if (World.Any<IPlannedOperation>() != null)
            {
                node = null;
            }

            if (_targetedNode.WasNot(node))
            {
                // Computed only when the target changes. Keeping the same source object while the
                // key stays on one node means _shownSource sees no change, so views are not
                // respawned every frame.
                _altSource = node != null ? AltPreviewSources.AllOptionsFrom(node) : null;
            }
            AltPreviewSource source = GameState.Current.AltPreviewSource;

            // Releasing the key makes node and _altSource null, which falls back to the state's
            // source. If that is also null, all views are cleared.
            AltPreviewSource shownSource = _altSource ?? source;

            if (_shownSource.WasNot(shownSource))
            {
                // Old views go before new ones spawn, so overlays from a previous source never
                // linger.
                _connectionViews.ForEach(v => v.Discard(false));
                _connectionViews.Clear();

                if (shownSource != null)
                {
                    // SpawnViews is lazy, and AddRange enumerates it here, which is when the views
                    // actually spawn.
                    _connectionViews.AddRange(SpawnViews(shownSource));
                }
            }
        }

        /// <summary>
        /// With mouse input, the cursor is projected onto the z = 0 plane and the nearest node is
        /// looked up, with 2.5 passed as the search limit. With a gamepad, the map cursor's
        /// selection is used if it is a node. Any other input method logs a warning and yields
        /// null.
        /// </summary>
        private INode FindClosestNode()
        {
            InputMethod inputMethod = GameState.Current.InputMethod;
            Vector2 mouse;
            if (inputMethod == InputMethod.MouseKeyboard)
            {
                mouse = Services.Get<CameraService>().WorldPositionFromScreenAtZ(Input.mousePosition, 0f);
            }
            else if (inputMethod == InputMethod.Gamepad)
            {
                return World.Only<MainMapCursor>().PadAware.SelectedModel as INode;
            }
            else
            {
                Debug.LogWarning($"Unknown input method: {inputMethod}");
                return null;
            }

            return World.Only<NodeIndexer>().Closest(mouse, 2.5f);
        }

        private IEnumerable<VNodeInfluences> SpawnViews(AltPreviewSource source)
        {
            // The source is invoked once and materialised, because pairs is rescanned for every
            // shown node.
            var pairs = source().ToArray();
            var nodesShown = pairs.Select(p => p.a).Distinct().ToArray();

            foreach (var left in nodesShown)
            {
                // All pairs sharing this left node merge into one view. For example, pairs (A,B)
                // and (A,C) give a single view on A carrying both sets of influences.
                var influences = pairs.Where(p => p.a == left).SelectMany(InfluencesFor).ToList();

                // A node whose pairs are all connected or have no matching resource gets no view.
                if (influences.Count <= 0) continue;

                var view = ViewSystem.SpawnView<VNodeInfluences>(left);
                view.Show(influences);
                yield return view;
            }
        }

        private IEnumerable<NodeInfluence> InfluencesFor(PreviewNodePair pair)
        {
            INode nodeA = pair.a;
            INode nodeB = pair.b;

            // Pairs that are already reachable from each other need no preview.
            if (_reachability.AreConnected(nodeA, nodeB))
            {
                yield break;
            }

            var aProduces = PotentialProduction(nodeA, pair.aIndustry).ToSet();
            var bProduces = PotentialProduction(nodeB, pair.bIndustry).ToSet();

            // Exports are what A could make that B could take, and imports are the reverse.
            var potentialExports = aProduces.Where(produced => PotentiallyAccepts(nodeB, pair.bIndustry, produced)).ToArray();
            var potentialImports = bProduces.Where(produced => PotentiallyAccepts(nodeA, pair.aIndustry, produced)).ToArray();

            bool exports = potentialExports.Length != 0;
            bool imports = potentialImports.Length != 0;

            // When trade runs both ways, the two lines are offset by +0.04 and -0.04 so they do
            // not overlap.
            if (exports && imports)
            {
                yield return new NodeInfluence(nodeA, nodeB,
                    InfluenceType.PotentialInput,
                    InfluenceSentiment.Neutral)
                {
                    Offset = 0.04f,
                    InputTag = TagFor(potentialImports)
                };
                yield return new NodeInfluence(nodeA, nodeB,
                    InfluenceType.PotentialOutput,
                    InfluenceSentiment.Neutral)
                {
                    Offset = -0.04f,
                    OutputTag = TagFor(potentialExports)
                };
            }
            else if (exports)
            {
                yield return new NodeInfluence(nodeA, nodeB,
                    InfluenceType.PotentialOutput,
                    InfluenceSentiment.Neutral)
                {
                    OutputTag = TagFor(potentialExports)
                };
            }
            else if (imports)
            {
                yield return new NodeInfluence(nodeA, nodeB,
                    InfluenceType.PotentialInput,
                    InfluenceSentiment.Neutral)
                {
                    InputTag = TagFor(potentialImports)
                };
            }
        }

        private string TagFor(Resource[] resourceList)
        {
            // For example, two resources give their sprite texts joined as "x/y".
            return resourceList.Select(i => i.SpriteText).JoinToString("/");
        }

        /// <summary>
        /// Uses three tiers. A built industry contributes its available, real products. Otherwise a
        /// given industry kind contributes its level-0 products. Otherwise every industry the node
        /// could host contributes its level-0 products. A missing level 0 adds nothing, and
        /// duplicates are removed by ToSet at the call site.
        /// </summary>
        private IEnumerable<Resource> PotentialProduction(INode node, IndustryKind knownIndustry)
        {
            if (node.Industry != null)
            {
                return node.Products.Where(p => p.IsAvailable && p.IsReal).Select(p => p.Resource);
            }
            else if (knownIndustry != null)
            {
                return knownIndustry.Level(0)?.GetProducts() ?? Enumerable.Empty<Resource>();
            }
            else
            {
                return node.AvailableIndustries()
                    .SelectMany(industryKind => industryKind.Level(0)?.GetProducts() ?? Enumerable.Empty<Resource>());
            }
        }

        /// <summary>
        /// Uses the same tiers as PotentialProduction. A built node asks its live needs through
        /// Wants, and the other tiers match level-0 NeedSpec resources. A missing level 0 counts as
        /// not accepting.
        /// </summary>
        private bool PotentiallyAccepts(INode node, IndustryKind knownIndustry, Resource resource)
        {
            if (node.Industry != null)
            {
                return node.Needs.Any(n => n.Wants(resource));
            }
            else if (knownIndustry != null)
            {
                return knownIndustry.Level(0)?.GetNeeds().Any(n => n.Resource == resource) == true;
            }
            else
            {
                return node.AvailableIndustries()
                    .SelectMany(industryKind => industryKind.Level(0)?.GetNeeds() ?? Enumerable.Empty<NeedSpec>())
                    .Any(spec => spec.Resource == resource);
            }
        }
    }
}
