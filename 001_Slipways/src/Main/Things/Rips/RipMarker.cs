/*
 * Shows placeholder markers for the segments of one rip, and hides each marker while a real
 * segment with the same rip and index exists. RipMarker keeps its RipMarkerSegment children in a
 * dictionary keyed by segment index. It listens world-wide for RipSegment things that finish
 * initialization or are discarded, ignores segments of other rips, and forwards the rest to the
 * matching marker, which flips IsVisible and raises a change. A marker also checks once, when
 * fully initialized, whether the closest existing segment already matches it, and discarding the
 * RipMarker discards all of its markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meve;
using Meve.Extensions;
using Meve.Worlds.Models;
using Slipways.Main.Things.Rips.N;
using Slipways.Main.Things.Nodes;
using Meve.Worlds.Persistence.Attributes;
using UnityEngine;
using Meve.Worlds.Events;
using Meve.Worlds.Attributes;

namespace Slipways.Main.Things.Rips;

[Transient]
public class RipMarker : Model {
    RipDefinition Rip { get; }
    Dictionary<int, RipMarkerSegment> Segments { get; }

    public RipMarker(RipDefinition rip, IEnumerable<RipMarkerSegment> segments) {
        Rip = rip;
        // ToDictionary throws when two segments share a SegmentIndex, so indices must be unique
        // within one marker.
        Segments = segments.ToDictionary(seg => seg.SegmentIndex);
    }

    protected override void OnInitialize() {
        World.EventSystem.ListenTo(EventSelector.ThingsOfType<RipSegment>(), Model.Events.AfterFullyInitialized, this,
            SegmentAdded);
        World.EventSystem.ListenTo(EventSelector.ThingsOfType<RipSegment>(), Model.Events.AfterDiscarded, this,
            SegmentRemoved);
    }

    protected override void OnDiscard() {
        Segments.Values.ForEach(s => s.Discard());
    }

    private void SegmentRemoved(Model obj) {
        RipSegment segment = (RipSegment)obj;
        if (segment.Rip != Rip) {
            return;
        }

        // The lookup throws KeyNotFoundException when no marker has this index, so every segment
        // index of the rip needs a marker here.
        Segments[segment.SegmentIndex].SegmentDisappeared(segment);
    }

    private void SegmentAdded(Model obj) {
        RipSegment segment = (RipSegment)obj;
        if (segment.Rip != Rip) {
            return;
        }

        Segments[segment.SegmentIndex].SegmentAppeared(segment);
    }
}

[Transient]
[SpawnsView(typeof(VRipMarkerSegment), true)]
public class RipMarkerSegment : Model, IPositionedModel {
    private RipPoint[] _points;
    public IReadOnlyList<RipPoint> Points => _points;
    public Vector2 Position { get; }

    /// <summary>
    /// Rip and Joint are read from the first point, so the points passed to the constructor must
    /// not be empty.
    /// </summary>
    public RipDefinition Rip => _points[0].rip;
    public JointDefinition Joint => _points[0].joint;

    public RipMeshKind SegmentKind { get; }
    public int SegmentIndex { get; set; }
    public float TScale { get; }
    public bool IsVisible { get; set; } = true;

    public RipMarkerSegment(RipMeshKind kind, int segmentIndex, IEnumerable<RipPoint> points, float tScale) {
        (IEnumerable<RipPoint> localPts, Vector2 center) = RipSegment.RecenteredPoints(points);
        _points = localPts.ToArray();

        SegmentKind = kind;
        SegmentIndex = segmentIndex;
        Position = center;
        TScale = tScale;
    }

    protected override void OnFullyInitialized() {
        // Handles a real segment that was initialized before the listener existed, which the
        // AfterFullyInitialized event would never report to this marker.
        RipSegment closest = World.Only<RipManager>().ClosestSegment(Position, false);
        if (closest != null && SegmentMatches(closest)) {
            SetVisibility(false);
        }
    }

    public void SegmentAppeared(RipSegment segment) {
        SetVisibility(false);
    }

    public void SegmentDisappeared(RipSegment segment) {
        SetVisibility(true);
    }

    private bool SegmentMatches(RipSegment segment) {
        return segment.Rip == Rip && segment.SegmentIndex == SegmentIndex;
    }

    private void SetVisibility(bool visible) {
        IsVisible = visible;
        TriggerChange();
    }

    public void MoveTo(Vector2 newPosition) {
        throw new NotSupportedException();
    }
}
