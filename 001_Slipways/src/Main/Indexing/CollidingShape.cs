/*
 * Describes obstacles as circles, segments or polygons and answers two questions about them: which
 * square grid cells of a given size a shape touches, and whether two shapes overlap. Cell lists
 * are produced lazily, except for the one- and two-cell cases, which return small arrays. Overlap
 * tests branch on the runtime type of the other shape and hand the geometry to Intersecting. A
 * segment tested against a circle defers to the circle, so both orders give the same answer. Any
 * shape type other than the three handled ones makes CollidesWith throw.
 */
using System.Collections.Generic;
using Meve.Worlds.Events;
using Slipways.General.Maths;
using Slipways.Main.Things.Obstructions;
using UnityEngine;

namespace Slipways.Main.Indexing
{
    public abstract class CollidingShape
    {
        public static class Events
        {
            /// <summary>
            /// Shared event declared under the name ShapeChanged, carrying an IObstruction.
            /// </summary>
            public static readonly Event<IObstruction> ShapeChanged = new Event<IObstruction>(nameof(ShapeChanged));
        }

        /// <summary>
        /// Returns the cells, in whole-cell coordinates, that the shape touches when the plane is
        /// cut into squares of side bucketSize; coordinates are divided by this size, so it must be
        /// positive.
        /// </summary>
        public abstract IEnumerable<Vector2Int> CalculateOccupiedBuckets(float bucketSize);

        /// <summary>
        /// Enumerates every cell of the inclusive rectangle from bottom-left bl to top-right tr; if
        /// tr lies left of or below bl, nothing is yielded.
        /// </summary>
        public static IEnumerable<Vector2Int> BucketsInBucketRect(Vector2Int bl, Vector2Int tr)
        {
            if (bl == tr)
            {
                return new[]
                {
                    bl
                };
            }
            return BucketsInBucketRectIterator(bl, tr);
        }

        private static IEnumerable<Vector2Int> BucketsInBucketRectIterator(Vector2Int bl, Vector2Int tr)
        {    
            // Walks column by column, so bl=(0,0), tr=(1,1) yields (0,0), (0,1), (1,0), (1,1).
            for (var x = bl.x; x <= tr.x; x++)
            {
                for (var y = bl.y; y <= tr.y; y++)
                {
                    yield return new Vector2Int(x, y);
                }
            }
        }

        public abstract bool CollidesWith(CollidingShape other);
    }
    
    public class CollidingCircle : CollidingShape
    {
        public Vector2 Center { get; }
        public float Radius { get; }
        /// <summary>
        /// Picks between the strict and lenient segment tests only; circle and polygon tests ignore
        /// it.
        /// </summary>
        public bool StrictCollisions { get; }

        public CollidingCircle(Vector2 center, float radius, bool strictCollisions = false)
        {
            Center = center;
            Radius = radius;
            StrictCollisions = strictCollisions;
        }

        public override bool CollidesWith(CollidingShape other)
        {
            if (other is CollidingCircle)
            {
                var circle = (CollidingCircle) other;
                return Intersecting.CirclesIntersect(Center, Radius, circle.Center, circle.Radius);
            }

            if (other is CollidingSegment)
            {
                var seg = (CollidingSegment) other;
                if (StrictCollisions)
                {
                    return Intersecting.SegmentIntersectsCircleStrict(seg.Start, seg.End, Center, Radius);
                }
                else
                {
                    return Intersecting.SegmentIntersectsCircleLenient(seg.Start, seg.End, Center, Radius);
                }
            }

            if (other is CollidingPolygon)
            {
                var polygon = (CollidingPolygon) other;
                return Intersecting.CircleIntersectsPolygon(Center, Radius, polygon.Vertices, polygon.AABB);
            }

            throw new System.InvalidOperationException($"Unrecognized shape type: {other.GetType()}");
        }

        public override IEnumerable<Vector2Int> CalculateOccupiedBuckets(float bucketSize)
        {
            return BucketsFor(Center, Radius, bucketSize);
        }

        /// <summary>
        /// Covers the circle's bounding square rather than the disc, so corner cells the circle
        /// never reaches can be included. Example: center (5,5), radius 2, size 4 scale to center
        /// (1.25,1.25), radius 0.5; the corners floor to (0,0) and (1,1), giving four cells.
        /// </summary>
        public static IEnumerable<Vector2Int> BucketsFor(Vector2 center, float radius, float bucketSize)
        {
            center /= bucketSize;
            radius /= bucketSize;
            var r = new Vector2(radius, radius);
            var bl = Vector2Int.FloorToInt(center - r);
            var tr = Vector2Int.FloorToInt(center + r);
            return BucketsInBucketRect(bl, tr);
        }
    }

    public class CollidingSegment : CollidingShape
    {
        public Vector2 Start { get; }
        public Vector2 End { get; }
        
        public CollidingSegment(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public override IEnumerable<Vector2Int> CalculateOccupiedBuckets(float bucketSize)
        {
            return BucketsFor(Start, End, bucketSize);
        }
        
        public override bool CollidesWith(CollidingShape other)
        {
            if (other is CollidingCircle)
            {
                // Delegating lets the circle's StrictCollisions flag choose the test.
                return ((CollidingCircle) other).CollidesWith(this);
            }

            if (other is CollidingSegment)
            {
                var segment = (CollidingSegment) other;
                return Intersecting.SegmentsIntersect(Start, End, segment.Start, segment.End);
            }

            if (other is CollidingPolygon)
            {
                var polygon = (CollidingPolygon) other;
                return Intersecting.SegmentIntersectsPolygon(Start, End, polygon.Vertices, polygon.AABB);
            }

            throw new System.InvalidOperationException($"Unrecognized shape type: {other.GetType()}");
        }

        public float DistanceTo(Vector2 point)
        {
            return Intersecting.DistancePointToSegment(point, Start, End);
        }

        // Fast Voxel Traversal Algorithm (2D version)
        public static IEnumerable<Vector2Int> BucketsFor(Vector2 start, Vector2 end, float bucketSize)
        {
            start /= bucketSize;
            end /= bucketSize;
            var sBucket = Vector2Int.FloorToInt(start);
            var eBucket = Vector2Int.FloorToInt(end);
            if (sBucket == eBucket)
            {
                return new[] { sBucket };
            }

            // A squared distance of 1 means the end cells share an edge, so no third cell can be
            // crossed; diagonal neighbours (squared distance 2) still need the walk, since the
            // segment passes through one of the two side cells.
            if ((sBucket - eBucket).sqrMagnitude == 1)
            {
                return new[] { sBucket, eBucket };
            }
            
            return BucketsOnNormalizedSegment(start, end, sBucket, eBucket);
        }

        private static IEnumerable<Vector2Int> BucketsOnNormalizedSegment(Vector2 start, Vector2 end, Vector2Int sBucket, Vector2Int eBucket)
        {
            var diff = end - start;
            var stepX = (int)Mathf.Sign(diff.x);
            var stepY = (int)Mathf.Sign(diff.y);
            
            float distToNextX;
            if (stepX < 0)
            {
                // Distance from start back to the previous integer boundary; a start exactly on a
                // boundary gives 0.
                distToNextX = start.x - Mathf.Floor(start.x);
            }
            else
            {
                distToNextX = Mathf.Floor(start.x + 1) - start.x;
            }
            
            float distToNextY;
            if (stepY < 0)
            {
                distToNextY = start.y - Mathf.Floor(start.y);
            }
            else
            {
                distToNextY = Mathf.Floor(start.y + 1) - start.y;
            }
            
            // remainingX and remainingY are the fractions of the whole segment, 0 at start and 1
            // at end, at which the next vertical and horizontal cell edges are reached;
            // deltaPerCell is how much that fraction grows per cell. A zero component gives
            // infinity, so that axis never wins the comparison.
            var remainingX = diff.x != 0 ? distToNextX / Mathf.Abs(diff.x) : float.PositiveInfinity;
            var remainingY = diff.y != 0 ? distToNextY / Mathf.Abs(diff.y) : float.PositiveInfinity;
            var deltaPerCellX = diff.x != 0 ? 1f/Mathf.Abs(diff.x) : float.PositiveInfinity;
            var deltaPerCellY = diff.y != 0 ? 1f/Mathf.Abs(diff.y) : float.PositiveInfinity;
            var pos = sBucket;

            while (pos != eBucket)
            {
                yield return pos;
                
                // Steps along the axis whose next edge comes first, but never past the end column,
                // and always in x once the end row is reached, so the walk ends exactly on
                // eBucket. Example: start (0.5,0.5), end (2.5,1.5) gives remainingX 0.25,
                // remainingY 0.5 and deltas 0.5 and 1, yielding (0,0), (1,0), (1,1), (2,1).
                if (remainingX < remainingY && pos.x != eBucket.x || pos.y == eBucket.y)
                {
                    remainingX += deltaPerCellX;
                    pos.x += stepX;
                }
                else
                {
                    remainingY += deltaPerCellY;
                    pos.y += stepY;
                }
            }
            // The end cell comes after the loop because the loop stops on reaching it.
            yield return eBucket;
        }
    }
}
