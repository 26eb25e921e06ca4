using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Extensions;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Meve.Worlds.Relations;
using Meve.Worlds.Views;
using Slipways.General.Localizations;
using Slipways.General.Permissions;
using Slipways.Main.Commands;
using Slipways.Main.Commands.Explicit;
using Slipways.Main.Costs;
using Slipways.Main.Empires;
using Slipways.Main.Empires.Conds;
using Slipways.Main.Indexing;
using Slipways.Main.States;
using Slipways.Main.Things.Connections.Views;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using UnityEngine;
using static Slipways.General.Localizations.Localization;

namespace Slipways.Main.Things.Connections
{
    [Transient]
    public class PlannedConnection : Model, IPlannedOperation, IStateSource, IReportsCost
    {
        private const float SnappingThreshold = 0.36f;
        
        public delegate Permission? CustomConnectionValidityRule(PlannedConnection pc);
        
        public INode StartNode { get; }
        public INode EndNode { get; set; }
        
        public BuildConnection Command { get; private set; }
        public bool CostsIncreased { get; private set; }
        
        public IConnectionKind Kind => Command.Kind;
        public Vector2 StartPoint => StartNode.Position;
        public Vector2 EndPoint => EndNode?.Position ?? _endPosition;
        
        public IList<IObstruction> Obstructions => RelatedList(Obstruction.Relations.IsObstructedBy);

        public Vector2 AdjustedStart => CalculateAdjustedStart();
        public Vector2 AdjustedEnd => CalculateAdjustedEnd();
        /// <summary>
        /// Length of the straight segment between the two slipway rims, projected on the
        /// start-to-end axis. It is clamped at zero so that nodes whose radii overlap give 0, not a
        /// negative range. Example: centres 5 apart with radii 1 and 1.5 give 2.5.
        /// </summary>
        public float AdjustedLength => Mathf.Max(0, Vector2.Dot(AdjustedEnd - AdjustedStart, (EndPoint - StartPoint).normalized));

        ICommand IPlannedOperation.PlannedCommand => Command;

        public IEnumerable<ISingleCost> GetReportedCosts()
        {
            // Virtual connections report no costs, so they don't show up in cost displays.
            if (_virtual)
            {
                return Enumerable.Empty<ISingleCost>();
            }

            return Command.Costs();
        }

        private Vector2 _endPosition;
        private bool _commandInitialized;
        private INode _lastCommandEndNode;
        private GlobalCostModifiers _globalCostModifiers;
        private Latch<IConnectionKind> _connectionKind = null;
        private List<CustomConnectionValidityRule> _globalCustomRules = new();
        private View<PlannedConnection> _currentView;
        private bool _virtual;
        private IConnectionKind _virtualKind;
        
        public PlannedConnection(INode startNode)
        {
            StartNode = startNode;
            EndNode = null;
            _endPosition = StartPoint;
        }

        private PlannedConnection(INode startNode, INode endNode, IConnectionKind kind)
        {
            StartNode = startNode;
            EndNode = endNode;
            _endPosition = EndNode.Position;
            _virtual = true;
            _virtualKind = kind;
        }

        public static PlannedConnection SpawnVirtual(World world, INode startNode, INode endNode, IConnectionKind kind)
        {
            PlannedConnection pc = new(startNode, endNode, kind);
            return world.Add(pc);
        }

        protected override void OnInitialize()
        {
            Command = new BuildConnection(World, StartNode, _virtualKind ?? World.Only<ConnectionKinds>().Selected, this);
            // Custom rules are collected once, at initialization. Conditions added later are not
            // consulted by this planned connection.
            _globalCustomRules = World.Only<GlobalConditions>().Supporting("global_connection_validation").Select(gc => gc.GetMethod<CustomConnectionValidityRule>("global_connection_validation")).ToList();
            // Virtual connections skip cost modifiers, dragging and views. They exist only so
            // validity can be queried between two known nodes.
            if (!_virtual)
            {
                _globalCostModifiers = GlobalCostModifiers.For(this);
                DragEndTo(_endPosition);
            }
            // The latch starts null, so this first call always applies the kind, spawns its view
            // and marks the command dirty.
            ChangeKind(Command.Kind);
        }

        protected override void OnFullyInitialized()
        {
            if (!_virtual)
            {
                Services.Get<ViewSystem>().SpawnView<VPlannedConnection>(this, activating: true, connected: true);
            }
        }
        
        public bool IsObstructed
        {
            get
            {
                // Real connections rely on obstructions kept current by DragEndTo. Virtual ones
                // never drag, so they run the check directly each time.
                if (!_virtual)
                {
                    return Obstructions.Count > 0;
                }
                // This recomputes obstruction hits every time the property is read.
                return Obstruction.CheckForObstructionsNow(World, this, new CollidingSegment(StartPoint, EndPoint), Command.Kind.ObstructionFilter(this)).Any();
            }
        }

        public bool IsAffordable => Command.Cost.IsAffordable(World.Only<Empire>()); 
        public bool CrossesFogOfWar => World.Only<FogOfWar>().CrossedByLine(StartPoint, EndPoint);
        public bool IsInRange => AdjustedLength <= Command.Kind.MaximumRange(StartNode, EndNode);
        
        /// <summary>
        /// With no end node, the null-conditional makes this false rather than reporting a
        /// rejection.
        /// </summary>
        public bool EndRejects => EndNode?.GetConnectivity(StartNode).status == ConnectivityStatus.RejectsConnections;
        public bool StartRejects => EndNode != null && StartNode.GetConnectivity(EndNode).status == ConnectivityStatus.RejectsConnections;
        
        public bool AlreadyExists => World.All<IConnection>().Any(s => s.From == StartNode && s.To == EndNode ||
                                                                       s.From == EndNode && s.To == StartNode);

        public Permission StartCustomRulesCheckOut => StartNode?.CheckSpecificConnection(this) ?? Permission.Yes();
        public Permission EndCustomRulesCheckOut => EndNode?.CheckSpecificConnection(this) ?? Permission.Yes();
        public Permission ConnectionKindChecksOut => Command.Kind.ValidBetween(StartNode, EndNode);
        /// <summary>
        /// Rules returning null abstain. The first explicit denial wins, and if nothing denies, the
        /// connection is allowed.
        /// </summary>
        public Permission GlobalCustomRulesCheckOut => _globalCustomRules.Select(r => r(this)).FirstOrDefault(p => p.HasValue && !p.Value.Allowed) ?? Permission.Yes();
        
        public bool IsAllowedInGameState()
        {
            var currentState = GameState.Current;

            if (!currentState.ActionTypeAllowed("connection"))
            {
                return false;
            }

            // While the end is unsnapped, only the generic action-type gate applies.
            if (EndNode == null)
            {
                return true;
            }
            
            // A per-pair permission may be keyed in either direction, so both orderings are tried.
            var key1 = "connection/" + StartNode.NodeIdentifier + "/" + EndNode.NodeIdentifier;
            var key2 = "connection/" + EndNode.NodeIdentifier + "/" + StartNode.NodeIdentifier;
            return currentState.ActionTypeAllowed(key1) || currentState.ActionTypeAllowed(key2);
        }
        
        /// <summary>
        /// The checks run in a fixed priority, and only the first failing reason is reported.
        /// Affordability comes last, so a connection that is both blocked and too expensive shows
        /// the block.
        /// </summary>
        public Permission OperationValid()
        {
            if (!IsAllowedInGameState())
                return LS("problem.not_allowed", "not allowed now");
            
            if (AlreadyExists)
                return LS("problem.exists", "already exists");
            
            // The implicit bool conversion tests the permission. The same Permission is then
            // returned, so its own message is kept.
            if (!ConnectionKindChecksOut)
                return ConnectionKindChecksOut;
            
            if (!IsInRange)
                return LS("problem.out_of_range", "out of range");
            
            if (IsObstructed)
                return LS("problem.obstructed", "obstructed");
            
            if (CrossesFogOfWar)
                return LS("problem.fogged", "uncharted");
            
            if (StartRejects)
                return StartNode.GetConnectivity(EndNode).rejectionMessage;
            
            if (EndRejects)
                return EndNode.GetConnectivity(StartNode).rejectionMessage;
            
            Permission p;
            if (!(p = StartCustomRulesCheckOut))
                return p;
            
            if (!(p = EndCustomRulesCheckOut))
                return p;

            if (!(p = GlobalCustomRulesCheckOut))
                return p;

            if (!IsAffordable)
                return Cost.LSCantAfford;

            return Permission.Yes();
        }

        public string GetAdditionalDisplayInfo()
        {
            if (HasMoreKindsAvailable)
            {
                var t = Localization.L(Command.Kind.TypedID);
                // The reduced-size newline adds a small gap above the kind name.
                return "<size=40%>\n</size>" + t + "\n" + (string) LS("menus.connections.change_type", "RMB to change");
            }

            return (string) LocalizedString.Empty;
        }

        public LocalizedString GetWarning()
        {
            // A null warning means there is nothing to show.
            if (!CostsIncreased)
                return null;
            return LS("problem.costs_increased");
        }
        
        private void UpdateCommand()
        {
            _commandInitialized = true;
            Command.To = EndNode;
            // The cost is recomputed only when the end node changes, or on every drag while no end
            // is snapped. This is because PotentialCost may depend on the free end position.
            if (Command.To == null || _lastCommandEndNode != Command.To)
            {
                var (cost, increased) = Command.Kind.PotentialCost(this);
                cost = _globalCostModifiers?.Apply(cost) ?? cost;
                Command.Cost = cost.IncludingModifiers("everything");
                CostsIncreased = increased;
                _lastCommandEndNode = Command.To;
            }
        }

        private void MakeDirty()
        {
            // Clearing the cached end node forces UpdateCommand to re-price the command for a new
            // kind on the next drag.
            _lastCommandEndNode = null;
            _commandInitialized = false;
        }

        public bool HasMoreKindsAvailable => World.Only<ConnectionKinds>().AreMultipleAvailable;

        public void ChangeToNextKind()
        {
            var nextKind = World.Only<ConnectionKinds>().NextAfter(Command.Kind);
            ChangeKind(nextKind);
        }

        public void ChangeKind(IConnectionKind newKind)
        {
            if (_connectionKind.WasNot(newKind))
            {
                Command.Kind = newKind;
                
                // The old kind's view is discarded before the new one spawns, so at most one
                // kind-specific view is active at a time.
                if (_currentView)
                {
                    _currentView.Discard(false);
                    _currentView = null;
                }
                
                if (newKind != null && !_virtual)
                {
                    var viewType = newKind.PlannedViewClass;
                    if (viewType != null)
                    {
                        _currentView = (View<PlannedConnection>) Services.Get<ViewSystem>()
                            .SpawnView(this, viewType, activating: false, connected: true);
                    }
                }
                MakeDirty();
            }
        }

        private Vector2 CalculateAdjustedStart()
        {
            var start = StartPoint;
            // A null start node would give a zero radius, so the segment starts at the node
            // centre.
            var radius = StartNode?.EffectiveSlipwayRadius ?? 0;
            var direction = (EndPoint - StartPoint).normalized;
            return start + direction * radius;
        }

        private Vector2 CalculateAdjustedEnd()
        {
            // A free end has no slipway rim, so the raw cursor position is used.
            if (EndNode == null)
            {
                return EndPoint;
            }
            
            var end = EndPoint;
            var radius = EndNode.EffectiveSlipwayRadius;
            var direction = (StartPoint - EndPoint).normalized;
            return end + direction * radius;
        }

        public void DragEndTo(Vector2 position)
        {
            // Skip recomputing only when nothing moved and the command is still valid. After
            // MakeDirty, the same position must still rerun the snap and recompute the cost.
            if (_endPosition == position && _commandInitialized)
                return;
            
            _endPosition = position;
            
            // Snap to the nearest node that doesn't ignore connections from the start node,
            // excluding the start node itself. The distance returned is squared, so 0.36 against
            // it means a snap radius of 0.6 world units.
            INode newEnd = World.All<INode>()
                .Where(n => n.GetConnectivity(StartNode).status != ConnectivityStatus.IgnoresConnections && n != StartNode)
                .MinByOrDefault(n => (n.Position - position).sqrMagnitude, out float distance);
            
            if (newEnd != null && distance < SnappingThreshold)
                EndNode = newEnd;
            else
                EndNode = null;
            
            // Obstructions are refreshed after the end node is resolved, because EndPoint depends
            // on whether it snapped.
            Obstruction.UpdateObstructions(this, new CollidingSegment(StartPoint, EndPoint), Command.Kind.ObstructionFilter(this));
            
            // UpdateCommand runs before TriggerChange so listeners see the updated cost and end
            // node.
            UpdateCommand();
            TriggerChange();
        }

        public void Finish()
        {
            // Execution is attempted only when the end node accepts connections. ExecuteIfPossible
            // makes the final check, and the planned connection is discarded either way.
            if (EndNode?.GetConnectivity(StartNode).status == ConnectivityStatus.AcceptsConnections)
            {
                PlannedOperation.ExecuteIfPossible(this);
            }

            Trigger(GameState.Events.TooltipsDismissed, this);
            Discard();
        }
        
        public void Cancel()
        {
            Trigger(GameState.Events.TooltipsDismissed, this);
            Discard();
        }
        
        public GameStateOverrides DesiredGameState()
        {
            if (_virtual)
            {
                return null;
            }
            return PlannedOperation.OperationGameState().SuppressTooltips();
        }
    }
}
