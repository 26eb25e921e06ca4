/*
 * Models the part of a growing hole's rim from a start index through a point count as a band
 * between those rim points and their projections onto a fixed distance from the world origin. On
 * initialization it builds the band in world space, sets Position to the band's centroid, stores
 * the points relative to Position and adds a collision polygon. It then follows each resize of the
 * owner: it rebuilds its points, raises its own Resized event for its view and replaces the
 * obstruction.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Persistence.Attributes;
using Slipways.General;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Obstructions;
using UnityEngine;

namespace Slipways.Main.Things.Holes;

[SpawnsView(typeof(VGrowingHole), useRadius: true)]
[Transient]
public class InvertedHoleStretch : Node, IHoleModel
{
    public bool UseInvertedMeshesForViews => true;

    private GrowingHole _owner;

    private int _startIndex;

    private int _pointCount;

    private List<Vector2> _points;

    public IReadOnlyList<Vector2> Points => _points;
    // ReSharper disable once UnusedMember.Local
    private InvertedHoleStretch() { }


    public InvertedHoleStretch(GrowingHole owner, int startIndex, int pointCount)
    {
        _owner = owner;
        _startIndex = startIndex;
        _pointCount = pointCount;
    }

    protected override void OnInitialize()
    {
        var pts = GeneratePoints(_owner.Points);

        // Position is set only here, so points rebuilt on later resizes are converted against this
        // same Position.
        Position = pts.Centroid();
        _points = WorldToLocalSpace(pts).ToList();
        RecreateObstruction();

        _owner.ListenTo<GrowingHole.SizeChange>(GrowingHole.Events.Resized, WhenParentResized, this);
    }

    private void WhenParentResized(GrowingHole.SizeChange change)
    {
        var pts = WorldToLocalSpace(GeneratePoints(change.NewPoints)).ToList();
        var ch = new GrowingHole.SizeChange
        {
            IsGrowing = change.IsGrowing,
            PreviousPoints = _points,
            NewPoints = pts,
            PreviousProjection = null,
            NewProjection = null,
        };
        // The event fires before _points is reassigned, so PreviousPoints still holds the old
        // list; the new list is a different object, which is what the view checks to decide
        // whether to animate.
        Trigger(GrowingHole.Events.Resized, ch);

        _points = pts;

        RecreateObstruction();
    }

    private void RecreateObstruction()
    {
        TryGetElement<TransientPolygonObstruction>()?.Discard();

        var collisionPts = SimplifyForCollisions(_points);
        var obstruction = new TransientPolygonObstruction(collisionPts, false);
        AddElement(obstruction);
    }

    /// <summary>
    /// Keeps every inner-edge point but only the two ends of the outer edge, then repeats the first
    /// point to close the ring; with 7 points this yields indices 0, 1, 2, 3, 5 and 0.
    /// </summary>
    private IEnumerable<Vector2> SimplifyForCollisions(List<Vector2> points)
    {
        var outerStart = (points.Count - 1) / 2;
        var outerEnd = points.Count - 2;

        for (var i = 0; i < outerStart; i++)
        {
            yield return points[i];
        }

        yield return points[outerStart];
        yield return points[outerEnd];
        yield return points[0];
    }

    // Generates hole points in world coordinates
    public IEnumerable<Vector2> GeneratePoints(IReadOnlyList<Vector2> holePts)
    {
        // For pointCount p, the output is the inner points from end down to start, then the outer
        // projections from start up to end, then holePts[end] again, giving 2p+3 points; holePts
        // must reach index start+p.
        var start = _startIndex;
        var end = _startIndex + _pointCount; // inclusive, for this case anyway
        var holePos = _owner.Position;
        var outsideEdge = G.Constants.Float("hole.outside_limits");

        for (var i = end; i >= start; i--)
        {
            yield return holePos + holePts[i];
        }

        for (var i = start; i <= end; i++)
        {
            var pt = holePos + holePts[i];
            // Scales the direction of the world position, so the projection lies
            // hole.outside_limits from the world origin rather than from the hole.
            var proj = pt.normalized * outsideEdge;
            yield return proj;
        }

        yield return holePos + holePts[end];
    }

    public IEnumerable<Vector2> WorldToLocalSpace(IEnumerable<Vector2> pts)
    {
        return pts.Select(p => p - Position);
    }

    public override int Seed => 0;

    public override string NodeIdentifier => $"hole_stretch_{_startIndex}";
    public override string NodeType => "special.hole_stretch";
    public override string LDisplayName => Localization.L("special.hole");
    public override string LHeaderName => LDisplayName;
}
