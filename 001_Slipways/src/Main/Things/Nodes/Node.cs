/*
 * An abstract positioned world element that can host one Industry element and keeps saved lists of
 * Need and Product elements derived from it. RefreshState is the central path: it rebuilds the
 * effects cached from qualities, updates percentage bonuses, then syncs needs and products against
 * the industry's specs as edited by those effects. When anything changed, it raises a trigger and
 * a change notification and asks the command issuer to re-examine the node. Establishing, changing
 * or abandoning an industry all end in a refresh, and the industry's own AfterChanged event is
 * wired to RefreshState. Connectivity, routing, relaying, fog and probe rules come from the
 * industry kind when an industry is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Meve.Extensions;
using Meve.Randomizing;
using Meve.Worlds.Elements;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.GameData;
using Slipways.General.Lists;
using Slipways.General.Permissions;
using Slipways.General.Persistence;
using Slipways.Main.Commands;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Dates;
using Slipways.Main.Empires.Flows;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.GameActions;
using Slipways.Main.Things.Connections;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Industries;
using Slipways.Main.Things.Nodes.Effects;
using Slipways.Main.Things.Nodes.Markers;
using Slipways.Main.Things.Nodes.Needs;
using Slipways.Main.Things.Nodes.Projects;
using Slipways.Main.Things.Nodes.Products;
using Slipways.Main.Things.Nodes.Qualities;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Routes;
using Slipways.Main.Things.Situations;
using Slipways.Main.Unlocks;
using UnityEngine;

namespace Slipways.Main.Things.Nodes
{
    public abstract class Node : Positioned, INode, IFogRemover
    {
        public static class Relations
        {
            /// <summary>
            /// Both directions are taken from this one pair, so HasConnection and Connects are two
            /// views of the same link between a node and a connection.
            /// </summary>
            static readonly RelationPair<INode, IConnection> Connecting = new RelationPair<INode, IConnection>(typeof(Relations), Arity.One, nameof(HasConnection), Arity.One, nameof(Connects));
        
            public static readonly Relation<INode, IConnection> HasConnection = Connecting.LeftToRight;
            public static readonly Relation<IConnection, INode> Connects = Connecting.RightToLeft;
        }

        public static class Keys
        {
            public const string Needs = "needs";
            public const string Products = "products";
        }

        /// <summary>
        /// Set in EstablishIndustry and cleared in AbandonIndustry; ChangeIndustry leaves it alone,
        /// so a changed industry keeps its original date.
        /// </summary>
        [Saved] private GameDate _establishedOn;

        public abstract int Seed { get; }

        public abstract string NodeIdentifier { get; }

        public abstract string NodeType { get; }

        public abstract string LDisplayName { get; }

        public abstract string LHeaderName { get; }

        public Industry Industry => TryGetElement<Industry>();

        /// <summary>
        /// Reads as null whenever there is no industry, even if the field still holds a value.
        /// </summary>
        public GameDate EstablishedOn => HasIndustry ? _establishedOn : null;

        [Saved] private readonly List<Need> _needs = new List<Need>();
        [Saved] private readonly List<Product> _products = new List<Product>();
        /// <summary>
        /// Rebuilt from scratch by RefreshCachedQualityEffects on every refresh; PercentageBonus
        /// and the need/product sync read it straight afterwards.
        /// </summary>
        private readonly List<INodeEffect> _cachedEffects = new List<INodeEffect>();
        /// <summary>
        /// Stays null until the first ConnectivityRule is seen; after that it is cleared rather
        /// than nulled, so it may be an empty list.
        /// </summary>
        private List<ConnectivityRule> _cachedConnectivityEffects;
        /// <summary>
        /// XOR of all cached effect hashes from the last refresh, used only to detect whether the
        /// effect set changed.
        /// </summary>
        private int _cachedEffectHash;

        protected Node()
        {
        }

        protected Node(Vector2 position) : base(position)
        {
        }

        protected override void OnInitialize()
        {
            AddElement(new LabelWatchdog());
            // Safe to call before the node is fully set up, because InitializeIndustry defers
            // itself until then.
            InitializeIndustry();
        }

        protected override void OnWorldRestored()
        {
            // Re-attaches the listener so that later industry changes trigger RefreshState, then
            // schedules a label update and notifies observers.
            Industry?.ListenTo(Model.Events.AfterChanged, RefreshState, this);
            Element<LabelWatchdog>().ScheduleUpdate();
            TriggerChange();
        }

        protected override void OnDiscard()
        {
            StoreTombstone();
        }

        protected override void OnRevive()
        {
            RestoreFromTombstone();
        }

        private TombstoneData _tombstone;

        private class TombstoneData
        {
            public List<string> DirectlyAttachedQualities { get; } = new List<string>();
        }

        private void StoreTombstone()
        {
            _tombstone = new TombstoneData();

            // Qualities whose lifecycle is tied to the node are left out; only the directly
            // attached ones are recorded, by script expression, so they can be re-attached on
            // revive.
            var persistentQualities = RelatedList(QualityRegistry.Relations.Exhibits)
                .Where(q => !QualityLifecycleTie.IsQualityLifecycleTied(this, q))
                .Select(q => q.ScriptExpression);
            _tombstone.DirectlyAttachedQualities.AddRange(persistentQualities);
        }

        private void RestoreFromTombstone()
        {
            // Relies on OnDiscard having filled _tombstone; each stored expression is re-attached
            // to this node through the world's QualityRegistry.
            foreach (var scriptExpression in _tombstone.DirectlyAttachedQualities)
            {
                World.Only<QualityRegistry>().Attach(scriptExpression, this);
            }
        }

        public virtual void EstablishIndustry(IndustryKind kind)
        {
            // A node holds at most one industry through this path; use ChangeIndustry to switch
            // kinds.
            if (Industry != null)
                throw new InvalidOperationException($"{ID} already has an industry of type {Industry.Kind.ID}.");
            
            var industry = new Industry(kind);
            AddElement(industry);
            InitializeIndustry();
            // The date comes from the empire's clock at the moment of establishing.
            _establishedOn = World.Only<Empire>().Time.Date;
            // The element is added and initialized before the kind's onEstablished hook runs, so
            // the hook already sees the industry; fog discovery and the animation follow.
            industry.Kind.Rules.onEstablished?.Invoke(this);
            World.Only<FogOfWar>().AnimatedDiscover(this);
            AnimationEvents.TriggerAnimation(this, "EstablishedIndustry");
        }

        /// <summary>
        /// Does nothing without an industry. Once the node is initialized it refreshes at once and
        /// subscribes RefreshState to the industry's changes; before that it registers itself to
        /// run again on AfterFullyInitialized.
        /// </summary>
        public void InitializeIndustry()
        {
            if (Industry == null) return;
            
            if (IsInitialized)
            {
                // RefreshState itself returns early with a warning unless IsFullyInitialized is
                // set.
                RefreshState();
                Industry?.ListenTo(Model.Events.AfterChanged, () =>
                {
                    RefreshState();
                }, this);
                TriggerChange();
            }
            else
            {
                ListenTo(Model.Events.AfterFullyInitialized, InitializeIndustry, this);
            }
        }

        public void AbandonIndustry()
        {
            if (Industry == null)
                throw new InvalidOperationException($"There is no industry at {ID}, cannot abandon it.");

            // Trade routes are discarded before the industry, so the need and product sync below
            // does not meet live routes.
            DropTradeRoutes();
            Industry.Discard();
            // Cleared so that a later EstablishIndustry records a fresh date.
            _establishedOn = null;
            
            // With no industry the sync works from empty spec lists, so needs and products are
            // removed.
            RefreshState();
            TriggerChange();
        }

        private void DropTradeRoutes()
        {
            // ToArray takes a snapshot first, so the loop does not iterate the lazy
            // ImportRoutes/ExportRoutes projections while routes are being discarded.
            foreach (var route in ImportRoutes.Concat(ExportRoutes).ToArray())
            {
                route.Discard();
            }
        }

        public void ChangeIndustry(IndustryKind kind, int level)
        {
            if (Industry == null)
                throw new InvalidOperationException("Cannot ChangeIndustry() on a node that doesn't have one - use EstablishIndustry() instead.");
            Industry.ChangeKind(kind, level);
            RefreshState();
            // The animation is skipped while the command issuer is reverting, so undoing a change
            // plays no effect.
            if (!World.Only<CommandIssuer>().IsReverting)
                AnimationEvents.TriggerAnimation(this, "EstablishedIndustry");
        }

        /// <summary>
        /// Deterministic: the same Seed and id always give the same random sequence for this node.
        /// </summary>
        public IRNG RNG(string id) => Randomness.SeededRNG(Seed, id);

        /// <summary>
        /// -1 stands for "no industry".
        /// </summary>
        public int Level => Industry?.Level ?? -1;

        public IReadOnlyList<Need> Needs => _needs;
        public IReadOnlyList<Product> Products => _products;

        public virtual IEnumerable<INode> GetNodesAffectedByChanges() => Enumerable.Empty<INode>();

        public void RefreshState()
        {
            // Discarded nodes are ignored silently; nodes not yet fully initialized log a warning
            // and do nothing.
            if (WasDiscarded) return;
            if (!IsFullyInitialized)
            {
                Debug.LogWarning("RefreshState() was called on a node that wasn't fully initialized yet.");
                return;
            }
            
            // All three updates are evaluated unconditionally, since each has side effects;
            // bonuses and the sync both read _cachedEffects, so the quality refresh must come
            // first.
            var qualitiesChanged = RefreshCachedQualityEffects();
            var bonusesChanged = PercentageBonus.UpdateBonuses(this, _cachedEffects);
            var ioChanged = UpdateInputsAndOutputs();
            
            // Fires the InputOutputChange trigger with this node passed as "node".
            if (ioChanged)
                World.Only<Triggering>().Activate(global::Slipways.Main.Empires.Triggers.Trigger.InputOutputChange, "node", this);
            
            // Any of the three kinds of change leads to one change notification and one
            // re-examination by the command issuer.
            var changedAnyElement = bonusesChanged || ioChanged || qualitiesChanged;
            if (changedAnyElement)
            {
                TriggerChange();
                World.Only<CommandIssuer>().ReexamineNode(this);
            }
        }

        /// <summary>
        /// Returns true when the need list or the product list changed, after running the kind's
        /// onInputOutputChange hook.
        /// </summary>
        private bool UpdateInputsAndOutputs()
        {
            // We intentionally want to ignore these changes during restoring. When we hit RestoringFinished,
            // these two will update the state to match current project inputs/outputs.
            // Also, don't do anything if Industry is not yet fully initialized.
            if (World.IsRestoring ||
                World.Only<Empire>().RestoringInProgress ||
                (Industry != null && !Industry.IsFullyInitialized))
            {
                return false;
            }
            
            // Starts from the industry's need specs (empty without an industry), then lets
            // ChangeNeeds effects from qualities edit that list.
            var needSpecs = Industry?.Needs.ToList() ?? new List<NeedSpec>();
            NodeQualities.ApplyListChanges<NeedSpec, ChangeNeeds>(this, needSpecs, _cachedEffects);

            // Needs matching a spec are kept, missing specs are spawned as new elements, and
            // leftover needs are discarded.
            var changedNeeds = _needs.SafeSync(needSpecs,
                (need, template) => need.MatchesSpec(template),
                template => AddElement(template.Spawn()),
                need =>
                {
                    // Discarding a need that has imports throws if any of its import routes has
                    // already reached Discarding or later.
                    if (need.ImportCount > 0)
                    {
                        if (need.ImportRoutes.Any(r => r.ModelState >= ModelState.Discarding))
                            throw new Exception($"Need list sync discarded a need with imports: {need}");
                    }

                    need.Discard();
                },
                // Sort connected needs before empty ones, so that they're more likely to preserve their connections
                // when syncing the lists (empty ones will get destroyed).
                (n1, n2) => (n2.IsMet ? 1 : 0) - (n1.IsMet ? 1 : 0)
            );

            // Every product created in this pass gets IsReal equal to this flag.
            var producing = Industry?.IsProducing == true;
            var resources = Industry?.Products.ToList() ?? new List<Resource>();
            // Industry products start without a source tag; ChangeProducts effects may add, remove
            // or tag entries, and the list is grouped only when they reported a change.
            var productList = resources.Select(r => (r, (string)null)).ToList();

            if (NodeQualities.ApplyListChanges<(Resource, string), ChangeProducts>(this, productList, _cachedEffects))
                SortProductList(productList);
            
            // If effects emptied the list while the industry lists resources, the distinct
            // industry resources are used instead, all marked not real. Example: resources [A, A,
            // B] become [(A, null), (B, null)] with producing false.
            if (productList.Count == 0 && resources.Count > 0)
            {
                productList = new List<(Resource, string)>();
                productList.AddRange(resources.Distinct().Select(r => (r, (string)null)));
                
                // This means the industry is producing something as deprecated, meaning it doesn't actually exist.
                producing = false;
            }
            
            var changedProducts = _products.SafeSync(productList,
                (prod, res) => prod.Resource == res.Item1 && prod.SourceTag == res.Item2 && prod.IsReal == producing,
                res => AddElement(new Product(res.Item1, res.Item2, producing)),
                prod =>
                {
                    // If a product is dropped while its export route is not being discarded, the
                    // sync has removed a live export. This is treated as a broken invariant, not as
                    // an ordinary removal.
                    if (prod.ExportRoute is { ModelState: < ModelState.Discarding })
                        throw new Exception($"Product list sync discarded an exported product: {prod}");
                    prod.Discard();
                },
                // We need to preserve the order of products for trade route assignments
                (p1, p2) => (p1.ExportRoute?.ModelState >= ModelState.Discarding ? 1 : 0) -
                            (p2.ExportRoute?.ModelState >= ModelState.Discarding ? 1 : 0),
                (products, refTuple) => products.IndexWhere(p => p.Resource == refTuple.Item1 && p.IsReal == producing),
                (product, refTuple) =>
                {
                    var tag = refTuple.Item2;
                    if (product.SourceTag != tag)
                    {
                        product.UpdateSourceTag(tag);
                    }
                }
            );
            
            var anyChanges = changedNeeds || changedProducts;
            
            if (anyChanges)
                Industry?.Kind.Rules.onInputOutputChange?.Invoke(this);
            
            return anyChanges;
        }

        /// <summary>
        /// Regroups the list in place so equal resources stand next to each other, keeping the
        /// order of first appearance. Example: [A, B, A]: at index 2, A was last seen at 0, not 1,
        /// so it moves to index 1, giving [A, A, B], and the scan restarts from the beginning.
        /// </summary>
        private IList<(Resource, string)> SortProductList(IList<(Resource, string)> resources)
        {
            if (resources.Count == 0) return resources;
            var positions = new Dictionary<Resource, int>();
            
            for (var i = 0; i < resources.Count; i++)
            {
                var res = resources[i];
                var resource = resources[i].Item1;
                
                if (positions.ContainsKey(resource) && positions[resource] != i - 1)
                {
                    // This product is not directly preceded by one of the same kind.
                    resources.RemoveAt(i);
                    // Inserting right after the last seen entry of that resource extends its run.
                    resources.Insert(positions[resource] + 1, res);
                    
                    // Start over.
                    i = -1;
                    positions.Clear();
                    continue;
                }
                
                positions[resource] = i;
            }
            
            return resources;
        }

        private bool RefreshCachedQualityEffects()
        {
            _cachedEffects.Clear();
            _cachedConnectivityEffects?.Clear();

            _cachedEffects.AddRange(GetQualities().SelectMany(q => q.GetEffects(this)));
            
            // XOR ignores order; two equal effect hashes cancel out, so a pair of identical
            // effects hashes the same as neither.
            var hash = 0;
            foreach (var effect in _cachedEffects)
            {
                hash ^= effect.EffectHash;
            }

            var hasChanges = hash != _cachedEffectHash;
            _cachedEffectHash = hash;

            foreach (var effect in _cachedEffects)
            {
                if (effect is ConnectivityRule connectivityRule)
                {
                    // Created only when a ConnectivityRule appears, then reused on later
                    // refreshes.
                    _cachedConnectivityEffects = _cachedConnectivityEffects ?? new List<ConnectivityRule>();
                    _cachedConnectivityEffects.Add(connectivityRule);
                }
            }

            return hasChanges;
        }

        /// <summary>
        /// This includes both automatic qualities (industry, situations) and manually attached ones.
        /// </summary>
        public IEnumerable<INodeQuality> GetQualities()
        {
            var attachedQualities = RelatedList(QualityRegistry.Relations.Exhibits);
            var automaticQualities = World.Only<QualityRegistry>().AutomaticQualities;

            // Both sources pass through AppliesTo, so an attached quality can still have no effect
            // on this node.
            return attachedQualities.Concat(automaticQualities).Where(quality => quality.AppliesTo(this));
        }

        public IReadOnlyList<INodeEffect> GetCachedEffects() => _cachedEffects ?? new List<INodeEffect>();

        /// <summary>
        /// 0 when there is no industry.
        /// </summary>
        public float PriceMultiplier => Industry?.Kind.PriceMultiplier(this) ?? 0f;

        public IEnumerable<ResourceFlow> GetCurrentFlows()
        {
            // Computed afresh from the qualities instead of from _cachedEffects, so it does not
            // depend on the last RefreshState.
            var cachedEffects = GetQualities().SelectMany(q => q.GetEffects(this)).ToArray();
            var allFlows = cachedEffects.OfType<ResourceFlow>();

            List<FlowCategory> blockedCategories = null;
            foreach (var effect in cachedEffects)
            {
                if (effect is BlockFlows blockTradeEffect)
                {
                    blockedCategories = blockedCategories ?? new List<FlowCategory>();
                    blockedCategories.Add(blockTradeEffect.Category);
                }
            }

            if (blockedCategories != null)
            {
                // Each BlockFlows effect removes every flow of its category; the filter is lazy
                // and runs when the result is enumerated.
                allFlows = allFlows.Where(flow => !blockedCategories.Contains(flow.category));
            }

            return allFlows;
        }

        public virtual INodeView NodeView => View<INodeView>();
        
        public RelatedList<IConnection> Connections
            => RelatedList<IConnection>(Relations.HasConnection);

        IReadOnlyList<IConnection> INode.Connections => Connections;

        public IConnection ConnectionTo(INode other)
        {
            // The first connection whose far end is the given node, or null if none.
            return Connections.FirstOrDefault(c => c.OtherEnd(this) == other);
        }

        public NodeConnectivity GetConnectivity(INode other)
        {
            // An industry's connectivity rule replaces quality rules entirely. Otherwise
            // ConnectivityRules are asked in cached order, the first non-null answer wins, and
            // DefaultConnectivity is the fallback.
            if (Industry != null)
                return Industry.Kind.Rules.connectivity(this, other);
            if (_cachedConnectivityEffects != null)
            {
                foreach (var effect in _cachedConnectivityEffects)
                {
                    var result = effect.Rule(this, other);
                    if (result != null)
                        return result.Value;
                }
            }
            return DefaultConnectivity;
        }

        public virtual NodeConnectivity DefaultConnectivity => NodeConnectivity.Ignores();

        public Permission CheckSpecificConnection(PlannedConnection connection)
        {
            INode other = null;
            // If this node is neither endpoint, other stays null. Without an industry or a
            // validateConnection rule the answer is Yes.
            if (connection.StartNode == this) other = connection.EndNode;
            if (connection.EndNode == this) other = connection.StartNode;
            return Industry?.Kind.Rules.validateConnection?.Invoke(connection, this, other) ??
                   Permission.Yes();
        }

        /// <summary>
        /// False without an industry.
        /// </summary>
        public bool RelaysConnections => Industry?.Kind.Rules.relay(this) ?? false;

        public virtual float EffectiveSlipwayRadius => NodeView?.SlipwayRadius ?? 0;
        public virtual float ObjectRadius => ((IViewWithRadius)NodeView)?.ObjectRadius ?? 0;

        public RouteChanges GetRouteChanges(IList<PossibleRoute> routes)
        {
            // Null when there is no industry.
            return Industry?.Kind.Rules.routing(this, routes);
        }

        public ScriptedSituation Situation => Elements<ScriptedSituation>().FirstOrDefault();

        public BuiltProject Project => Elements<BuiltProject>().FirstOrDefault();

        public IEnumerable<BuiltProject> Projects => Elements<BuiltProject>();

        public bool HasProject(ProjectKind kind) => Projects.Any(p => p.Kind == kind);

        public bool HasAnyProject => Projects.Any();

        public bool HasIndustry => Industry != null;
        
        public virtual bool SupportsProjects => HasIndustry;

        public void AddObstruction(IObstruction obstruction) => AddElement((Element) obstruction);
        
        public virtual bool SupportsActions => true;

        public IEnumerable<IndustryKind> AvailableIndustries()
        {
            var unlocks = World.Only<UnlockRegistry>();
            // Default kinds are those listing this NodeType; unlocked kinds are appended without
            // removing duplicates.
            IEnumerable<IndustryKind> defaultKinds = StackedDataDriven<IndustryKind>.All.Values.Where(i => i.AvailableOn.Contains(NodeType));
            IEnumerable<IndustryKind> unlockedKinds = unlocks.LocalUnlocks(NodeType, "industry").Select(IndustryKind.FromTypedID);
            IEnumerable<ColonizationOptions> colonizationOptions = GetQualities().SelectMany(q => q.GetEffects(this)).OfType<ColonizationOptions>();

            var available = defaultKinds.Concat(unlockedKinds).ToList();
            // Ascending by cash cost. Example: costs 30 and 10 give 30 - 10 > 0, so the 10-cash
            // kind comes first.
            available.Sort((i1, i2) => i1.GetCosts(this).Cash - i2.GetCosts(this).Cash);
            
            // Let the qualities weigh in on what gets to be on the list in the end.
            foreach (var option in colonizationOptions)
            {
                // Each ColonizationOptions effect edits the sorted list in place, in effect order.
                option.ApplyTo(available);
            }
            
            return available;
        }

        public IEnumerable<NodeAction> ScriptedActions()
        {
            var unlocks = World.Only<UnlockRegistry>();
            var nodeType = NodeType;

            // Lazy: unlock and AppliesTo checks run when the caller enumerates, and each pass
            // builds new NodeAction objects.
            return StackedDataDriven<ScriptedActionSpec>.All.Values
                .Where(a => unlocks.IsUnlocked(nodeType, a.TypedID) && a.AppliesTo(this))
                .Select(a => new NodeAction(this, a));
        }

        public virtual bool CanHostProbes => Industry?.Kind.Rules.hostsProbes(this) ?? false;

        public virtual float DiscoveryRadius
        {
            get
            {
                // 0 unless the kind reveals fog; then the kind's fogRadius is used, or the world's
                // default range if it has none.
                if (!(Industry?.Kind.Rules.revealsFog(this) ?? false))
                    return 0;
                return Industry.Kind.Rules.fogRadius?.Invoke(this) ?? FogOfWar.GetDefaultRange(World);
            }
        }

        public Material ConfigureAndReturnShapingMaterial() => null;

        public bool IsPointDiscovered(Vector2 point, float radius) => true;

        public virtual IModel MakeMarker(IDictionary<object, object> props)
        {
            // Props are turned into a spec, and the marker is added as an element of this node and
            // returned.
            var spec = NodeMarkerProps.From(props);
            return AddElement(new NodeMarker(spec));
        }

        public bool HasNeedFor(Resource resource) => Needs.Any(n => n.AskingFor == resource);
        
        public bool HasUnmetNeeds => Needs.Any(n => !n.IsMet);

        public bool HasUnmetNeedFor(Resource resource) => Needs.Any(n => n.AskingFor == resource && !n.IsMet);
        public bool Receives(Resource resource) => ImportRoutes.Any(route => route.Resource == resource);

        public int AmountAvailable(Resource resource)
        {
            if (!HasIndustry)
                return 0;
            // Each Product is one unit, so counts are amounts; only real, available products
            // count, and never without an industry.
            return Products.Count(p => p.Resource == resource && p.IsAvailable && p.IsReal);
        }

        public int AmountProduced(Resource resource)
        {
            if (!HasIndustry)
                return 0;
            return Products.Count(p => p.Resource == resource && p.IsReal);
        }

        public int AmountReceived(Resource resource)
        {
            if (!HasIndustry)
                return 0;
            // Sums the import counts of needs that are met with this resource.
            return Needs.Sum(n => n.MetWith == resource ? n.ImportCount : 0);
        }

        public int AmountExported(Resource resource)
        {
            if (!HasIndustry)
                return 0;
            // Counts products of this resource that have an export route, real or not.
            return Products.Count(p => p.Resource == resource && p.ExportRoute != null);
        }
        
        public bool HasAvailable([NotNull] Resource resource)
        {
            return HasIndustry && Products.Any(p => p.Resource == resource && p.IsAvailable && p.IsReal);
        }

        public bool IsProducerOf([NotNull] Resource resource)
        {
            // Unlike the counts above, this has no industry guard and ignores reality.
            return Products.Any(p => p.Resource == resource);
        }

        public bool IndustryProduces([NotNull] Resource resource)
        {
            // Reads the industry's own product list, so quality edits to the synced Products are
            // not seen here.
            return Industry is { IsProducing: true } && Industry.Products.Contains(resource);
        }
        
        public bool ActuallyProduces([NotNull] Resource resource)
        {
            return Products.Any(p => p.Resource == resource && p.IsReal);
        }
        
        public int ProductionOutput([NotNull] Resource resource)
        {
            return Products.Count(p => p.Resource == resource && p.IsReal);
        }
        
        /// <summary>
        /// True when there are no products at all.
        /// </summary>
        public bool IsExportingEverything => Products.All(p => p.ExportRoute != null);

        public bool HasAllNeedsMet => Needs.All(n => n.IsMet);

        public Need Need(Resource resource)
        {
            // Returns only the first need asking for the resource, or null.
            return Needs?.FirstOrDefault(n => n.AskingFor == resource);
        }
        
        public Product Product(Resource resource)
        {
            return Products?.FirstOrDefault(p => p.Resource == resource);
        }

        public IEnumerable<INode> ReachableNodes => World.Only<Reachability>().ReachableNodes(this);
        
        public bool DidHaveSituation(string situationName)
        {
            // Reads a counter kept in CustomData under "situation_happened:" plus the name; a
            // missing key counts as 0.
            return CustomData.GetAsOrDefault<int>("situation_happened:" + situationName) > 0;
        }

        public bool IsConnectedToProject(ProjectKind kind)
        {
            if (Elements<BuiltProject>().Any(p => p.Kind == kind)) return true;
            // The node's own projects are checked before those of nodes reachable from it.
            return ReachableNodes.Any(node => node.Elements<BuiltProject>().Any(p => p.Kind == kind));
        }

        public IEnumerable<TradeRoute> ExportRoutes => Products
            .Select(product => product.ExportRoute)
            .Where(route => route != null);

        public int ExportCount => Products.Count(p => p.ExportRoute != null);
        
        public IEnumerable<TradeRoute> ImportRoutes => Needs.SelectMany(need => need.ImportRoutes);
        /// <summary>
        /// Counts routes, which can differ from the number of needs with imports.
        /// </summary>
        public int ImportCount => Needs.Sum(n => n.ImportRoutes.Count);
    }
}
