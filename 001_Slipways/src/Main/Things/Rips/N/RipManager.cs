/*
 * Owns every rip and joint definition in a world. At initialization it registers itself to
 * scripting as "rips" and runs the "generate_rips" rule so scripts can define and commit rips and
 * joints. Committing samples their points into an index of undiscovered points. When a region is
 * discovered, each revealed point becomes a reversible command that spawns RipSegment models for
 * the nearby line segments or the joint, and indexes those segments by position. Proximity queries
 * read the discovered segments, while side and zone tests read the full per-rip point lists. The
 * per-name closed flags are the saved field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Commands;
using Slipways.Main.Empires.Triggers;
using Slipways.Main.Things.Fogs;
using Slipways.Main.Indexing;
using Meve.Extensions;
using Newtonsoft.Json;
using Slipways.Main.Scripts;
using Slipways.Main.Things.Nodes;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N {
    public class RipManager : Model {
        /// <summary>
        /// Each spawned segment or marker piece is resampled with this many intervals, which gives
        /// 25 points.
        /// </summary>
        private const int RIP_DETAIL_LEVEL = 24;

        private List<RipDefinition> _ripDefinitions = new List<RipDefinition>();
        private List<JointDefinition> _jointDefinitions = new List<JointDefinition>();

        public IReadOnlyList<RipDefinition> RipDefinitions => _ripDefinitions;
        public IReadOnlyList<JointDefinition> JointDefinitions => _jointDefinitions;

        /// <summary>
        /// Maps each rip to the set of points that represent it.
        /// </summary>
        private Dictionary<RipDefinition, List<RipPoint>> _pointsByRip = new Dictionary<RipDefinition, List<RipPoint>>();

        /// <summary>
        /// Points that haven't been discovered yet.
        /// </summary>
        private SpatialIndex<RipPoint> _unprocessedPointsByPosition;

        /// <summary>
        /// Rips that have already been discovered.
        /// </summary>
        private SpatialIndex<RipSegment> _ripSegmentsByPosition;

        private RipDisplacer _displacer;

        /// <summary>
        /// This set is keyed by rip and segment index, so a segment reachable from two boundary
        /// points spawns only once.
        /// </summary>
        private HashSet<(RipDefinition rip, int seg)> _spawnedSegments = new HashSet<(RipDefinition, int)>();
        private HashSet<JointDefinition> _spawnedJoints = new HashSet<JointDefinition>();

        /// <summary>
        /// State is keyed by rip name, so rips sharing a name share one closed flag.
        /// </summary>
        [Saved] private Dictionary<string, RipSavedState> _ripStates = new Dictionary<string, RipSavedState>();

        public RipZones Zones => Element<RipZones>();

        public static RipManager CreateIfNeeded(World world) {
            // An existing manager, such as one restored with the world, is reused instead of a
            // second one being added.
            if (world.Any<RipManager>() != null) {
                Debug.Log("Using restored rip manager.");
                return world.Any<RipManager>();
            }

            Debug.Log("Creating new rip manager.");
            return world.Add(new RipManager());
        }
        protected override void OnInitialize() {
            var scriptingService = Services.Get<ScriptingService>();
            scriptingService.RegisterGlobal("rips", this);

            AddElement(new RipZones());
            _displacer = new RipDisplacer(World, Services);
            _unprocessedPointsByPosition = new SpatialIndex<RipPoint>(2f, pt => pt.position);
            _ripSegmentsByPosition = new SpatialIndex<RipSegment>(2f, rip => rip.Position);

            // The rule runs only after the displacer and both indices exist. Committing rips
            // inside it calls AddNoise and adds points to the undiscovered index.
            var registerRipsRule = scriptingService.GetDefinedRule<Action<RipManager>>("generate_rips");
            registerRipsRule(this);

            // The discovery event's remover, center, radius and triggering command are unpacked
            // and passed to ScanForSpawns.
            World.Only<Triggering>().RespondTo(global::Slipways.Main.Empires.Triggers.Trigger.DiscoveringRegion, data => {
                ScanForSpawns(
                    (IFogRemover)data["remover"],
                    (Vector2)data["center"],
                    (float)data["radius"],
                    (ICommand)data["command"]
                );
            }, this, 500);
        }

        public RipDefinition AddRip(string name, Func<float, Vector2> posEq, float tStart, float tEnd, int basePointCount) {
            var def = new RipDefinition(this, name, posEq, tStart, tEnd, basePointCount);
            _ripDefinitions.Add(def);
            return def;
        }

        public JointDefinition AddJoint() {
            var def = new JointDefinition(this);
            _jointDefinitions.Add(def);
            return def;
        }

        // Called on load.
        public void IndexRip(RipDefinition ripDefinition) {
            // The points are materialized once so that the same noisy points are both indexed and
            // stored. The generator is lazy, so enumerating it twice would sample twice.
            var points = ripDefinition.GenerateBasePoints().ToList();
            _unprocessedPointsByPosition.AddAll(points);
            // Committing the same rip again replaces its stored list while the spatial index
            // receives the new points as well.
            _pointsByRip[ripDefinition] = points;
        }

        // Called on load.
        public void IndexJoint(JointDefinition definition) {
            _unprocessedPointsByPosition.AddAll(definition.GetKeyPoints());
        }

        public RipDefinition RipByName(string name) 
            => _ripDefinitions.First(rd => rd.Name == name);

        /// <summary>
        /// Throws KeyNotFoundException for a rip that was never committed.
        /// </summary>
        public IReadOnlyList<RipPoint> PointsForRip(RipDefinition rip) => _pointsByRip[rip];

        public RipDefinition ClosestRip(Vector2 point) => ClosestRipPoint(point)?.rip;

        public RipSegment ClosestSegment(Vector2 point, bool allowJoints = false) {
            // Only discovered segments within 5 units are candidates. With none, the result is
            // null.
            var candidates = _ripSegmentsByPosition.WithinRangeFromPoint(point, 5f);

            // When joints are allowed they compete with a penalty of 4 added to their squared
            // distance. For example, a line at 5 beats a joint at 2 + 4 = 6.
            return allowJoints
                ? candidates.MinByOrDefault(c => (c.Position - point).sqrMagnitude + (c.Joint != null ? 4f : 0f))
                : candidates
                    .Where(c => c.Joint == null)
                    .MinByOrDefault(c => (c.Position - point).sqrMagnitude);
        }

        public RipPoint? ClosestRipPoint(Vector2 point, bool allowJoints = false) {
            var segment = ClosestSegment(point, allowJoints);
            if (segment == null) {
                return null;
            }

            // Segment points are compared after adding segment.Position, which places them in
            // world space. Because RipPoint is a struct, shifting closest does not alter the
            // stored point.
            var closest = segment.Points.MinBy(p => (segment.Position + p.position - point).sqrMagnitude);
            closest.position += segment.Position;
            return closest;
        }

        public float RipDistance(Vector2 point) {
            var closest = ClosestRipPoint(point);
            // Infinity means no discovered segment lies within 5 units.
            return closest.HasValue ? (closest.Value.position - point).magnitude : Mathf.Infinity;
        }

        public Vector2 OtherEdgeOfTheRip(Vector2 oneEdge) {
            var closest = ClosestRipPoint(oneEdge);
            if (!closest.HasValue) {
                throw new InvalidOperationException("Trying to find other edge from a point not on the edge.");
            }

            // Reflects oneEdge through the closest rip point. For example, an edge at (1,0) with
            // the closest point at (2,0) gives (3,0).
            return closest.Value.position + (closest.Value.position - oneEdge);
        }

        public bool IsRip(IModel model) => model is RipSegment;

        public RipSide WhichSideOfRip(IEnumerable<int> ripIndices, Vector2 point) {
            // The indices are positions in RipDefinitions. All base points of those rips are
            // searched, discovered or not, and the nearest one decides the side.
            var closestPointOnRip = ripIndices.SelectMany(idx => _pointsByRip[_ripDefinitions[idx]]).MinBy(rp => (rp.position - point).sqrMagnitude);
            var dot = Vector2.Dot(closestPointOnRip.direction.Rotate90Right(), (point - closestPointOnRip.position));

            // A point exactly on the line (dot 0) counts as RHS.
            return dot < 0f ? RipSide.LHS : RipSide.RHS;
        }

        public RipPoint Endpoint(RipDefinition rip, RipEnd end) {
            var points = _pointsByRip[rip];
            // Base points begin at the adjusted range, so a jointed end's endpoint sits JointSize
            // inside the curve.
            return end == RipEnd.Start ? points.First() : points.Last();
        }

        public IEnumerable<RipSegment> SpawnedSegmentsFor(RipDefinition rip)
            => World.All<RipSegment>().Where(seg => seg.Rip == rip);

        /// <summary>
        /// Builds a marker over every segment of the rip, discovered or not, using the same
        /// three-point segment ranges as discovery.
        /// </summary>
        public RipMarker CreateMarker(RipDefinition rip, float tScale = 1f) {
            var foundIndices = new HashSet<int>();
            var markerSegments = new List<RipMarkerSegment>();
            var allPoints = _pointsByRip[rip];
            foreach (var point in allPoints) {
                foreach (var ripIndex in point.SegmentIndices()) {
                    if (foundIndices.Contains(ripIndex)) {
                        continue;
                    }

                    // Segment k spans base points 3k to 3k+3, clamped to the last point. With 10
                    // points, segment 2 spans 6..9, while segment 3 (9..9) and segment -1 (0..0)
                    // are empty and skipped.
                    var startIdx = Math.Max(0, ripIndex * 3);
                    var endIdx = Math.Min(ripIndex * 3 + 3, allPoints.Count - 1);
                    if (startIdx < endIdx) {
                        float tStart = allPoints[startIdx].t;
                        float tEnd = allPoints[endIdx].t;
                        var pts = rip.GeneratePoints(tStart, tEnd, RIP_DETAIL_LEVEL).ToList();
                        var markerSeg = new RipMarkerSegment(RipMeshKind.Line, ripIndex, pts, tScale);
                        World.Add(markerSeg);
                        markerSegments.Add(markerSeg);
                    }

                    // Each index is recorded even when its range was empty, so it is evaluated
                    // only once.
                    foundIndices.Add(ripIndex);
                }
            }

            var marker = new RipMarker(rip, markerSegments);
            return World.Add(marker);
        }

        public RipPoint AddNoise(RipPoint p) {
            return _displacer.Adjust(p);
        }

        private void ScanForSpawns(IFogRemover remover, Vector2 position, float radius, ICommand command) {
            // The search reaches 0.2 beyond the radius, and the remover then confirms each point
            // with a 0.2 margin. ToArray snapshots the result before commands remove points from
            // the index.
            var pointsToDiscover = _unprocessedPointsByPosition
                .WithinRangeFromPoint(position, radius + 0.2f)
                .Where(p => remover.IsPointDiscovered(p.position, 0.2f))
                .ToArray();

            var issuer = World.Only<CommandIssuer>();
            foreach (var p in pointsToDiscover) {
                // Joint key points carry their joint, while base points carry only their rip.
                if (p.joint != null) {
                    issuer.Issue(new DiscoverRipJoint(World, this, p, command));
                } else {
                    issuer.Issue(new DiscoverRipLineSegment(World, this, p, command));
                }
            }
        }

        /// <summary>
        /// Spawns the segments touching one base point and records exactly what it added, so Revert
        /// can undo only its own work.
        /// </summary>
        private class DiscoverRipLineSegment : Command {
            private RipManager _manager;
            private RipPoint _point;
            private List<RipSegment> _addedRips = new List<RipSegment>();
            private List<int> _addedSegments = new List<int>();

            public DiscoverRipLineSegment(World world, RipManager manager, RipPoint point, ICommand parentCommand) 
                : base(world) {
                _manager = manager;
                _point = point;
                this.ParentCommand = parentCommand;
            }

            public override bool IsReversible => true;
            public override bool IsImplicit => true;
            public override bool IsQuiet => true;

            public override IEnumerable<INode> Apply() {
                var rip = _point.rip;
                foreach (var ripIndex in _point.SegmentIndices()) {
                    // Segments already spawned by another command are skipped and not recorded
                    // here, so reverting this command leaves them alone.
                    if (_manager._spawnedSegments.Contains((rip, ripIndex))) {
                        continue;
                    }

                    var startIdx = Math.Max(0, ripIndex * 3);
                    var endIdx = Math.Min(ripIndex * 3 + 3, _manager._pointsByRip[rip].Count - 1);
                    if (startIdx < endIdx) {
                        float prevT = _manager._pointsByRip[rip][startIdx].t;
                        float nextT = _manager._pointsByRip[rip][endIdx].t;
                        var pts = rip.GeneratePoints(prevT, nextT, RIP_DETAIL_LEVEL).ToList();
                        var ripSegment = new RipSegment(RipMeshKind.Line, ripIndex, pts);
                        // Every segment spawned is kept for Revert.
                        _addedRips.Add(World.Add(ripSegment));
                        _manager._ripSegmentsByPosition.Add(ripSegment);
                    }

                    // The segment is marked as spawned even when its range is empty, so it is
                    // never retried.
                    _manager._spawnedSegments.Add((rip, ripIndex));
                    _addedSegments.Add(ripIndex);
                }

                // Removing the point stops later discoveries from issuing commands for it again.
                _manager._unprocessedPointsByPosition.Remove(_point);

                return Enumerable.Empty<INode>();
            }

            public override IEnumerable<INode> Revert() {
                foreach (var added in _addedRips) {
                    added.Discard();
                    _manager._ripSegmentsByPosition.Remove(added);
                }
                _addedRips.Clear();

                // Revert makes the point discoverable again and unmarks only the segment indices
                // this command recorded.
                _manager._unprocessedPointsByPosition.Add(_point);
                foreach (var i in _addedSegments) {
                    _manager._spawnedSegments.Remove((_point.rip, i));
                }
                return Enumerable.Empty<INode>();
            }
        }

        /// <summary>
        /// A joint indexes all its key points, so several may be discovered. Only the first one
        /// discovered spawns the joint segment, and the others just remove their own point.
        /// </summary>
        private class DiscoverRipJoint : Command {
            private RipManager _manager;
            private RipPoint _point;
            private RipSegment _addedSegment;

            public DiscoverRipJoint(World world, RipManager manager, RipPoint point, ICommand parentCommand) 
                : base(world) {
                _manager = manager;
                _point = point;
                this.ParentCommand = parentCommand;
            }

            public override bool IsReversible => true;
            public override bool IsImplicit => true;
            public override bool IsQuiet => true;

            public override IEnumerable<INode> Apply() {
                var joint = _point.joint;
                if (!_manager._spawnedJoints.Contains(joint)) {
                    var jointKeyPoints = joint.GetKeyPoints();
                    var ripJoint = new RipSegment(RipMeshKind.Joint, 0, jointKeyPoints);
                    _addedSegment = World.Add(ripJoint);
                    _manager._ripSegmentsByPosition.Add(ripJoint);
                    _manager._spawnedJoints.Add(joint);
                }
                _manager._unprocessedPointsByPosition.Remove(_point);
                return Enumerable.Empty<INode>();
            }

            public override IEnumerable<INode> Revert() {
                // _addedSegment is null when another command spawned the joint, so only the point
                // is restored.
                if (_addedSegment != null) {
                    _addedSegment.Discard();
                    _manager._ripSegmentsByPosition.Remove(_addedSegment);
                    _manager._spawnedJoints.Remove(_point.joint);
                }
                _manager._unprocessedPointsByPosition.Add(_point);
                return Enumerable.Empty<INode>();
            }
        }

        /// <summary>
        /// False when the rip has no recorded state.
        /// </summary>
        public bool IsClosed(RipDefinition rip) => StateForRip(rip)?.wasClosed ?? false;

        public void SetClosed(RipDefinition rip, bool closed) {
            // State is created before the comparison, so even a no-op call leaves an entry for the
            // rip.
            var state = StateForRip(rip, true);
            // Segments are notified only when the flag actually changes.
            if (state.wasClosed == closed) {
                return;
            }

            state.wasClosed = closed;
            foreach (var seg in SpawnedSegmentsFor(rip)) {
                seg.Trigger(RipSegment.Events.OpenedOrClosed, closed);
            }
        }

        /// <summary>
        /// Returns null for a null rip, or for a missing entry unless autoCreate is set.
        /// </summary>
        public RipSavedState StateForRip(RipDefinition rip, bool autoCreate = false) {
            if (rip == null) {
                return null;
            }
            if (!_ripStates.ContainsKey(rip.Name)) {
                if (!autoCreate) {
                    return null;
                }
                _ripStates[rip.Name] = new RipSavedState();
            }
            return _ripStates[rip.Name];
        }
    }
}
