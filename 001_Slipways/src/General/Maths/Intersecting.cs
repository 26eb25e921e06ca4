/*
 * Intersection and distance tests for segments, circles and polygons in 2D. Polygons are given as
 * vertex lists with a precomputed bounding rectangle. SegmentIntersectsPolygon and
 * CircleIntersectsPolygon test each edge and then fall back to PointInPolygon for containment, and
 * PolygonsIntersect runs SegmentIntersectsPolygon over every edge of the first polygon. A shared
 * Epsilon treats near-zero orientations and projections at segment ends as touching, and touching
 * usually does not count as intersecting.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.General.Maths {
    public static class Intersecting {
        /// <summary>
        /// Absolute tolerance, not scaled by coordinate size.
        /// </summary>
        private const float Epsilon = 0.0002f;

        /// <summary>
        /// True only for a proper crossing, where each segment's endpoints lie strictly on opposite
        /// sides of the other. Shared endpoints, an endpoint lying on the other segment and
        /// collinear overlap all return false.
        /// </summary>
        public static bool SegmentsIntersect(Vector2 aStart, Vector2 aEnd, Vector2 bStart, Vector2 bEnd) {
            int aOrientBStart = TriangleOrientation(bStart, bEnd, aStart);
            int aOrientBEnd   = TriangleOrientation(bStart, bEnd, aEnd);
            int bOrientAStart = TriangleOrientation(aStart, aEnd, bStart);
            int bOrientAEnd   = TriangleOrientation(aStart, aEnd, bEnd);

            return aOrientBStart != aOrientBEnd &&
                   bOrientAStart != bOrientAEnd &&
                   aOrientBStart != 0 &&
                   aOrientBEnd != 0 &&
                   bOrientAStart != 0 &&
                   bOrientAEnd != 0;
        }

        /// <summary>
        /// Projects the center onto the segment's line to get t, the position of the closest point
        /// (0 at start, 1 at end). Segment (0,0)-(10,0) with circle (5,1) r 2 gives t = 0.5 and
        /// distance² 1 &lt; 4, so true; circle (-1,0) r 2 gives t = -0.1, so false even though the
        /// start lies inside. A zero-length segment makes t NaN, which also returns false.
        /// </summary>
        public static bool SegmentIntersectsCircleLenient(Vector2 sStart, Vector2 sEnd, Vector2 cCenter, float cRadius) {
            float cRadiusSquared = cRadius * cRadius;
            Vector2 segmentDirection = sEnd - sStart;
            float intersectionPos = Vector2.Dot(segmentDirection, cCenter - sStart) / segmentDirection.sqrMagnitude;

            if (intersectionPos > Epsilon && intersectionPos < 1 - Epsilon) {
                // If the intersection is not at the very start or end point of the
                // segment, it's fine at either 0 or within-but-not-at-edges.
                return ((sStart + segmentDirection * intersectionPos) - cCenter).sqrMagnitude < cRadiusSquared;
            }

            return false;
        }

        /// <summary>
        /// Same as the lenient test, but it first returns true when either endpoint lies strictly
        /// inside the circle.
        /// </summary>
        public static bool SegmentIntersectsCircleStrict(Vector2 sStart, Vector2 sEnd, Vector2 cCenter, float cRadius) {
            float cRadiusSquared = cRadius * cRadius;

            // If starting/ending point is within the circle, it intersects.
            if ((sStart - cCenter).sqrMagnitude < cRadiusSquared ||
                (sEnd - cCenter).sqrMagnitude < cRadiusSquared) {
                return true;
            }

            Vector2 segmentDirection = sEnd - sStart;
            float intersectionPos = Vector2.Dot(segmentDirection, cCenter - sStart) / segmentDirection.sqrMagnitude;

            if (intersectionPos > Epsilon && intersectionPos < 1 - Epsilon) {
                // If the intersection is not at the very start or end point of the
                // segment, it's fine at either 0 or within-but-not-at-edges.
                return ((sStart + segmentDirection * intersectionPos) - cCenter).sqrMagnitude < cRadiusSquared;
            }

            return false;
        }

        /// <summary>
        /// Lazily yields the line crossings whose position lies within [0, 1], endpoints included,
        /// so the result holds zero to two points.
        /// </summary>
        public static IEnumerable<Vector2> SegmentCircleIntersectionPoints(Vector2 sStart, Vector2 sEnd, Vector2 cCenter, float cRadius) {
            var delta = sEnd - sStart;

            foreach (Vector2 inter in FindLineCircleIntersections(sStart, sEnd, cCenter, cRadius)) {
                float intersectionPos = Vector2.Dot(inter - sStart, delta) / delta.sqrMagnitude;
                if (intersectionPos >= 0 && intersectionPos <= 1) {
                    // If the intersection is within the limits of the segment, say so.
                    yield return inter;
                }
            }
        }

        /// https://stackoverflow.com/a/13055420
        private static IEnumerable<Vector2> FindLineCircleIntersections(
            Vector2 sStart, Vector2 sEnd,
            Vector2 objectCenter, float radius) {
            // Substituting start + t·d into the circle equation gives A t² + B t + C = 0 with A =
            // |d|². A near-zero A or a negative discriminant yields nothing, an exactly zero
            // discriminant yields the tangent point, and otherwise both roots come back, larger t
            // first. Points may lie beyond the segment.
            float cx = objectCenter.x;
            float cy = objectCenter.y;

            float dx = sEnd.x - sStart.x;
            float dy = sEnd.y - sStart.y;

            float A = dx * dx + dy * dy;
            float B = 2 * (dx * (sStart.x - cx) + dy * (sStart.y - cy));
            float C = (sStart.x - cx) * (sStart.x - cx) + (sStart.y - cy) * (sStart.y - cy) - radius * radius;

            float det = B * B - 4 * A * C;

            if (A <= 0.0000001 || det < 0) {
                yield break;
            }

            if (det == 0) {
                float t = -B / (2 * A);
                yield return new Vector2(sStart.x + t * dx, sStart.y + t * dy);
            } else {
                float t = (float)((-B + Mathf.Sqrt(det)) / (2 * A));
                yield return new Vector2(sStart.x + t * dx, sStart.y + t * dy);
                t = (float)((-B - Mathf.Sqrt(det)) / (2 * A));
                yield return new Vector2(sStart.x + t * dx, sStart.y + t * dy);
            }
        }

        /// <summary>
        /// Sign of a cross product: +1 or -1 for the two turn directions of a→b→c, and 0 within
        /// Epsilon of collinear.
        /// </summary>
        private static int TriangleOrientation(Vector2 a, Vector2 b, Vector2 c) {
            float result = (b.y - a.y) * (c.x - b.x) - (b.x - a.x) * (c.y - b.y);

            return Mathf.Abs(result) < Epsilon ? 0 : (int)Mathf.Sign(result);
        }

        /// <summary>
        /// Strict comparison, so circles that only touch do not intersect.
        /// </summary>
        public static bool CirclesIntersect(Vector2 aCenter, float aRadius, Vector2 bCenter, float bRadius) {
            var sumRadius = aRadius + bRadius;
            return (bCenter - aCenter).sqrMagnitude < sumRadius * sumRadius;
        }

        /// <summary>
        /// Non-zero winding test. Edges pair vertex i with i+1, so the ring is closed only if the
        /// list repeats its first vertex at the end. The rectangle must contain the polygon,
        /// because points outside it return false without looking at the edges.
        /// </summary>
        public static bool PointInPolygon(Vector2 point, IReadOnlyList<Vector2> vertices, Rect aabb) {
            // If outside AABB, early exit.
            if (point.x < aabb.xMin || point.y < aabb.yMin || point.x > aabb.xMax || point.y > aabb.yMax) {
                return false;
            }

            float wn = 0.0f;

            for (int i = 0; i < vertices.Count - 1; i++) {
                var edgeStart = vertices[i];
                var edgeEnd = vertices[i + 1];

                // These two signs have different value for X if either point is above
                // test point (else both - then we have a horizontal segment, which we
                // simply ignore here altogether, and the math magically works out).
                float checkStartSign = Mathf.Sign(point.y - edgeStart.y);
                float checkEndSign = Mathf.Sign(point.y - edgeEnd.y);

                // Mathf.Sign gives +1 for 0, so a vertex at the point's exact height counts as
                // below the point, and a crossing through that vertex is counted by only one of
                // its two edges.
                if (checkStartSign != checkEndSign) {
                    // edge is fully to the left?
                    if (point.x > edgeStart.x && point.x > edgeEnd.x) {
                        continue;
                    }

                    // Not on counter-clockwise side of the line.
                    var edge = edgeEnd - edgeStart;
                    var normalToLeft = new Vector2(edge.y, -edge.x);
                    // Keeps only edges that pass on the +x side of the point: an upward edge must
                    // have the point on its left, and a downward edge must have it on its right.
                    // Downward crossings add 1 and upward ones subtract 1, so an inside point gets
                    // ±1 whichever way the polygon winds.
                    if (Vector2.Dot(normalToLeft, point - edgeStart) * edge.y >= 0) {
                        continue;
                    }

                    // Both are sign (-1 and +1), their product is negative for
                    // opposite signs. We can get the fully signed quantity by
                    // multiplying the first one with the edge Y coord.
                    wn += edgeStart.y > edgeEnd.y ? 1 : -1;
                }
            }

            return wn != 0;
        }

        /// <summary>
        /// A segment wholly inside the polygon crosses no edge, so its start point is tested for
        /// containment last. A segment that only touches an edge or vertex and starts outside
        /// returns false.
        /// </summary>
        public static bool SegmentIntersectsPolygon(Vector2 sStart, Vector2 sEnd, IReadOnlyList<Vector2> vertices, Rect aabb) {
            // Do rectangle test, for quick early discard.
            var sMin = new Vector2(Mathf.Min(sStart.x, sEnd.x), Mathf.Min(sStart.y, sEnd.y));
            var sMax = new Vector2(Mathf.Max(sStart.x, sEnd.x), Mathf.Max(sStart.y, sEnd.y));

            if (sMax.x < aabb.xMin || sMin.x > aabb.xMax || sMax.y < aabb.yMin || sMin.y > aabb.yMax) {
                return false;
            }

            for (int i = 0; i < vertices.Count - 1; i++) {
                if (SegmentsIntersect(sStart, sEnd, vertices[i], vertices[i + 1])) {
                    return true;
                }
            }

            return PointInPolygon(sStart, vertices, aabb);
        }

        /// <summary>
        /// Compares bounding boxes, then tests each edge with the strict circle test, then checks
        /// whether the center is inside, which catches a circle lying entirely within the polygon.
        /// </summary>
        public static bool CircleIntersectsPolygon(Vector2 center, float radius, IReadOnlyList<Vector2> vertices, Rect aabb) {
            var cMin = new Vector2(center.x - radius, center.y - radius);
            var cMax = new Vector2(center.x + radius, center.y + radius);

            if (cMax.x < aabb.xMin || cMin.x > aabb.xMax || cMax.y < aabb.yMin || cMin.y > aabb.yMax) {
                return false;
            }

            for (int i = 0; i < vertices.Count - 1; i++) {
                if (SegmentIntersectsCircleStrict(vertices[i], vertices[i + 1], center, radius)) {
                    return true;
                }
            }

            return PointInPolygon(center, vertices, aabb);
        }

        /// <summary>
        /// The modulo includes the first polygon's closing edge from its last vertex back to its
        /// first, while SegmentIntersectsPolygon reads the second polygon's edges as consecutive
        /// pairs.
        /// </summary>
        public static bool PolygonsIntersect(IReadOnlyList<Vector2> vertices1, Rect aabb1, IReadOnlyList<Vector2> vertices2, Rect aabb2) {
            // Trivial discard.
            if (!aabb1.Overlaps(aabb2)) {
                return false;
            }

            for (int i = 0; i < vertices1.Count; i++) {
                int iNext = (i + 1) % vertices1.Count;

                if (SegmentIntersectsPolygon(vertices1[i], vertices1[iNext], vertices2, aabb2)) {
                    return true;
                }
            }

            // No edge of the first crossed or started inside the second; the second may still lie
            // wholly inside the first.
            return vertices2.Count > 0 && PointInPolygon(vertices2[0], vertices1, aabb1);
        }

        public static float DistancePointToSegment(Vector2 point, Vector2 a, Vector2 b) {
            return Mathf.Sqrt(DistancePointToSegmentSquared(point, a, b));
        }

        /// <summary>
        /// Projects the point onto the line and clamps to the ends. For a = (0,0), b = (4,0) and
        /// point (6,3), the distance along the line is 6 &gt; 4, so the result is the squared
        /// distance to b, 4 + 9 = 13. Equal endpoints return early, avoiding division by a zero
        /// length.
        /// </summary>
        public static float DistancePointToSegmentSquared(Vector2 point, Vector2 a, Vector2 b) {
            if (a == b) {
                return (a - point).sqrMagnitude;
            }

            float length = (b - a).magnitude;
            Vector2 direction = (b - a) / length;
            float distanceAlongLine = Vector2.Dot(direction, point - a);

            if (distanceAlongLine < 0) {
                return (a - point).sqrMagnitude;
            }

            if (distanceAlongLine > length) {
                return (b - point).sqrMagnitude;
            }

            return (a + direction * distanceAlongLine - point).sqrMagnitude;
        }
    }
}
