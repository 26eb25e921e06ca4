/*
 * Polygon collision shape for the spatial indexes. The vertices are copied once and their
 * axis-aligned bounds are computed up front, and every query passes those bounds to the
 * Intersecting helpers. CollidesWith handles segments, circles and polygons and throws for any
 * other shape; FullyContains handles circles and segments only. Containment first requires the key
 * points to lie inside, then rejects the shape if any edge touches it. The edges checked include
 * the closing edge from the last vertex back to the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slipways.General.Maths;
using UnityEngine;

namespace Slipways.Main.Indexing;

/// <summary>
/// A generic independent polygon, defined by a set of 2D vertices.
/// </summary>
public class CollidingPolygon : CollidingShape
{
    public IReadOnlyList<Vector2> Vertices { get; }
    public Rect AABB { get; }

    public CollidingPolygon(IEnumerable<Vector2> vertices)
    {
        Vertices = vertices.ToArray();
        AABB = CalculateAABB(Vertices);
    }

    /// <summary>
    /// Requires at least one vertex, since the first seeds all four extremes; for example, (1,2),
    /// (4,0) and (3,5) give a Rect at (1,0) with width 3 and height 5.
    /// </summary>
    public static Rect CalculateAABB(IEnumerable<Vector2> vertices)
    {
        var enumerator = vertices.GetEnumerator();
        enumerator.MoveNext();
        var firstVert = enumerator.Current;
        float minX = firstVert.x;
        float maxX = firstVert.x;
        float minY = firstVert.y;
        float maxY = firstVert.y;
        while (enumerator.MoveNext())
        {
            var vert = enumerator.Current;
            if (vert.x < minX)
                minX = vert.x;
            if (vert.x > maxX)
                maxX = vert.x;
            if (vert.y < minY)
                minY = vert.y;
            if (vert.y > maxY)
                maxY = vert.y;
        }

        enumerator.Dispose();
        return new(minX, minY, maxX - minX, maxY - minY);
    }

    public bool ContainsPoint(Vector2 pt)
    {
        return Intersecting.PointInPolygon(pt, Vertices, AABB);
    }

    /// <summary>
    /// Buckets cover the bounds, not the exact outline: with bucketSize 10 and bounds from (5,-3)
    /// to (25,8), mins floor to (0,-1) and maxs to (2,0).
    /// </summary>
    public override IEnumerable<Vector2Int> CalculateOccupiedBuckets(float bucketSize)
    {
        var mins = AABB.min / bucketSize;
        var maxs = AABB.max / bucketSize;
        var miniX = Vector2Int.FloorToInt(mins);
        var maxiX = Vector2Int.FloorToInt(maxs);

        return BucketsInBucketRect(miniX, maxiX);
    }

    public override bool CollidesWith(CollidingShape other)
    {
        if (other is CollidingSegment seg)
            return Intersecting.SegmentIntersectsPolygon(seg.Start, seg.End, Vertices, AABB);
        else if (other is CollidingCircle c)
            return Intersecting.CircleIntersectsPolygon(c.Center, c.Radius, Vertices, AABB);
        else if (other is CollidingPolygon p)
            return Intersecting.PolygonsIntersect(Vertices, AABB, p.Vertices, p.AABB);
        else
            throw new InvalidOperationException($"Unrecognized shape type: {other.GetType()}");
    }

    public bool FullyContains(CollidingShape other)
    {
        if (other is CollidingCircle c)
            return FullyContainsCircle(c);
        else if (other is CollidingSegment s)
            return FullyContainsSegment(s);
        else
            throw new InvalidOperationException($"Unsupported shape type: {other.GetType()}");
    }

    public bool FullyContainsCircle(CollidingCircle c)
    {
        var center = c.Center;
        var radius = c.Radius;

        if (!ContainsPoint(c.Center))
            return false;

        int verts = Vertices.Count;
        for (int vert = 0; vert < verts; ++vert)
        {
            // Wraps to 0 at the final vertex so the closing edge is tested too; with 4 vertices,
            // vertex 3 pairs with 0.
            int last = (vert + 1) % verts;
            // An edge meeting the circle means part of the circle may reach outside the polygon.
            if (Intersecting.SegmentIntersectsCircleStrict(Vertices[vert], Vertices[last], center, radius))
                return false;
        }

        return true;
    }

    public bool FullyContainsSegment(CollidingSegment s)
    {
        var start = s.Start;
        var end = s.End;

        // Both endpoints inside is not enough for a concave polygon, because the segment can leave
        // and re-enter; the edge loop below catches that case.
        if (!ContainsPoint(start) || !ContainsPoint(end))
            return false;

        int verts = Vertices.Count;
        for (int vert = 0; vert < verts; ++vert)
        {
            int last = (vert + 1) % verts;
            if (Intersecting.SegmentsIntersect(Vertices[vert], Vertices[last], start, end))
                return false;
        }

        return true;
    }
}
