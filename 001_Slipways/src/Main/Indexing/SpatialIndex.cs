using System;
using System.Collections.Generic;
using Meve.Collections;
using UnityEngine;

namespace Slipways.Main.Indexing
{
    /// <summary>
    /// A type of spatial index that extracts a single point (to use as the position) to use to partition along
    ///    its dimensions.
    /// </summary>
    /// <typeparam name="T">The type of data being indexed.</typeparam>
    public class SpatialIndex<T>
    {
        private Func<T, Vector2> _extractPosition;
        private readonly MultiMap<(int X, int Y), T> _bucketToElements = new();
        /// <summary>
        /// Each element lives in exactly one bucket, taken from its single position.
        /// </summary>
        private readonly Dictionary<T, (int X, int Y)> _elementToBucket = new();
        public float BucketSize { get; }

        /// <param name="bucketSize">Size of the buckets to use for the spatial index.</param>
        /// <param name="positionFn">
        ///    A function to extract the position of the element (to be used for indexing).
        /// </param>
        public SpatialIndex(float bucketSize, Func<T, Vector2> positionFn)
        {
            BucketSize = bucketSize;
            _extractPosition = positionFn;
        }

        /// <param name="element">
        /// Element to use as the for bucketing and search radius.
        /// </param>
        /// <param name="maximumDistance">
        /// Maximum distance to consider a result. Primitive point distance from
        ///    <see cref="_extractPosition"/>.
        /// </param>
        public IEnumerable<T> WithinRangeFrom(T element, float maximumDistance)
        {
            // Passes the element itself as skip so it is not reported as in range of itself.
            return WithinRangeFromPoint(_extractPosition(element), maximumDistance, element);
        }

        /// <param name="origin">
        /// The point to consider the range from.
        /// </param>
        /// <param name="maximumDistance">
        /// Maximum distance to consider a result. Primitive point distance from
        ///    <see cref="_extractPosition"/>.
        /// </param>
        public IEnumerable<T> WithinRangeFromPoint(Vector2 origin, float maximumDistance)
        {
            float maxSquared = maximumDistance * maximumDistance;
            // Each element sits in one bucket, so no duplicate check is needed here, unlike the
            // AABB index.
            foreach (var bucket in PossibleBuckets(origin, maximumDistance))
            {
                if (_bucketToElements.TryGetValue(bucket, out var elementsInBucket))
                {
                    foreach (var element in elementsInBucket)
                    {
                        // Squared compare; with distance 3 a point at (2,2) has 8 <= 9 and is
                        // included.
                        if ((_extractPosition(element) - origin).sqrMagnitude <= maxSquared)
                            yield return element;
                    }
                }
            }
        }

        /// <param name="origin">
        /// The point to consider the range from.
        /// </param>
        /// <param name="maximumDistance">
        /// Maximum distance to consider a result. Primitive point distance from
        ///    <see cref="_extractPosition"/>.
        /// </param>
        /// <param name="skip">
        /// One object to skip when searching for units in range. Used to skip the calling 
        ///    element in searches for points (not necessary in searches for elements).
        /// </param>
        public IEnumerable<T> WithinRangeFromPoint(Vector2 origin, float maximumDistance, T skip)
        {
            float maxSquared = maximumDistance * maximumDistance;
            foreach (var bucket in PossibleBuckets(origin, maximumDistance))
            {
                if (_bucketToElements.TryGetValue(bucket, out var elementsInBucket))
                {
                    foreach (var element in elementsInBucket)
                    {
                        if ((_extractPosition(element) - origin).sqrMagnitude <= maxSquared && !ReferenceEquals(element, skip))
                            yield return element;
                    }
                }
            }
        }

        public void Add(T element)
        {
            // A second Add is ignored; use Move to rebucket after a position change.
            if (_elementToBucket.ContainsKey(element))
                return;

            var bucket = BucketFor(_extractPosition(element));
            _elementToBucket[element] = bucket;
            _bucketToElements.Add(bucket, element);
        }

        public void AddAll(IEnumerable<T> elements)
        {
            foreach (var element in elements)
            {
                Add(element);
            }
        }

        public bool Remove(T element)
        {
            if (!_elementToBucket.TryGetValue(element, out var bucket))
                return false;

            _bucketToElements.Remove(bucket, element);
            _elementToBucket.Remove(element);
            return true;
        }

        public void Move(T element)
        {
            // An element not yet indexed is simply added.
            if (_elementToBucket.TryGetValue(element, out var bucket))
            {
                // bucket may need to change; see if it still applies to the given element
                var newBucket = BucketFor(_extractPosition(element));

                // if so, no need to move the element; keep its bucket the same
                if (newBucket.X == bucket.X && newBucket.Y == bucket.Y)
                    return;
                // otherwise, remove the element from the old bucket before re-adding
                _bucketToElements.Remove(bucket, element);
                _elementToBucket.Remove(element);
            }
            Add(element);
        }

        public IEnumerable<T> InBoundingBox(Rect aabb)
        {
            var relevantBuckets = BucketsFor(aabb);
            foreach (var bucket in relevantBuckets)
            {
                if (_bucketToElements.TryGetValue(bucket, out var elementsInBucket))
                {
                    foreach (var element in elementsInBucket)
                    {
                        Vector2 pos = _extractPosition(element);
                        // Rect.Contains includes min and excludes max, so points on the right or
                        // top edge are left out.
                        if (aabb.Contains(pos))
                            yield return element;
                    }
                }
            }
        }

        private (int X, int Y) BucketFor(Vector2 coordinates)
        {
            // Floor, not truncation, so -0.5 with size 1 lands in bucket -1 instead of sharing
            // bucket 0.
            int x = Mathf.FloorToInt(coordinates.x / BucketSize);
            int y = Mathf.FloorToInt(coordinates.y / BucketSize);
            return (x, y);
        }

        private IEnumerable<(int X, int Y)> PossibleBuckets(Vector2 origin, float maximumDistance)
        {
            var relative = new Vector2(maximumDistance, maximumDistance);
            var minPos = origin - relative;
            var maxPos = origin + relative;

            return BucketsFor(new(minPos, maxPos - minPos));
        }

        private IEnumerable<(int X, int Y)> BucketsFor(Rect aabb)
        {
            var min = aabb.min;
            var max = aabb.max;
            var (minBucketX, minBucketY) = BucketFor(min);
            var (maxBucketX, maxBucketY) = BucketFor(max);

            for (int bx = minBucketX; bx <= maxBucketX; ++bx)
            {
                for (int by = minBucketY; by <= maxBucketY; ++by)
                {
                    yield return (bx, by);
                }
            }
        }
    }
}
