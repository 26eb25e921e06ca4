/*
 * Checks two collision helpers: that CollidingSegment.BucketsFor lists every grid bucket a segment
 * passes through, even when it runs towards negative indices, and that
 * CollidingPolygon.CollidesWith reports a polygon lying inside another with no edges crossing.
 */
using System.Linq;
using Slipways.Main.Indexing;
using UnityEngine;
using Xunit;

namespace Tests.Main
{
    // The shapes that obstructions and planned slipways are tested with.
    public class CollisionTests
    {
        [Fact]
        public void ASegmentLeavingABucketCornerBackwardsListsEveryBucketItCrosses()
        {
            var start = Vector2.zero;
            var end = new Vector2(-30f, -5f);
            // With bucket size 13 the start sits on a bucket corner, and the end (-30, -5) floors
            // to bucket (-3, -1), so the walk must step into negative indices on both axes.
            var buckets = CollidingSegment.BucketsFor(start, end, 13f).ToList();

            // Samples a point every hundredth of the way along the segment and floors it to its
            // bucket, which BucketsFor must have listed.
            for (float t = 0.01f; t <= 1f; t += 0.01f)
                Assert.Contains(Vector2Int.FloorToInt(Vector2.Lerp(start, end, t) / 13f), buckets);
        }

        [Fact]
        public void APolygonCollidesWithOneLyingWhollyInsideIt()
        {
            var outer = new CollidingPolygon(new[]
            {
                new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10), new Vector2(0, 0)
            });
            var inner = new CollidingPolygon(new[]
            {
                new Vector2(4, 4), new Vector2(6, 4), new Vector2(6, 6), new Vector2(4, 6), new Vector2(4, 4)
            });

            // The two squares' edges never cross, so only a containment check can make this true.
            Assert.True(outer.CollidesWith(inner));
        }
    }
}
