using System;
using System.Collections.Generic;
using Meve.Collections;
using UnityEngine;

namespace Slipways.Main.Indexing;

/// <summary>
/// Non-generic entry point that builds an index over plain objects.
/// </summary>
public class SpatialAABBIndex
{
    public static SpatialAABBIndex<object> Create(float bucketSize, Func<object, Rect> extractAABB)
    {
        return new SpatialAABBIndex<object>(bucketSize, extractAABB);
    }
}

/// <summary>
/// A type of spatial index that extracts the bounding boxes of stored objects to partition
///    along relevant space.
/// </summary>
/// <typeparam name="T">The type of data being indexed.</typeparam>
public class SpatialAABBIndex<T>
{
    private Func<T, Rect> _extractAABB;
    public float BucketSize { get; }
    /// <summary>
    /// An element is listed in every bucket its AABB touches, so one element can sit in many
    /// buckets.
    /// </summary>
    private readonly MultiMap<(int X, int Y), T> _bucketsToElements = new();
    private readonly MultiMap<T, (int X, int Y)> _elementToBuckets = new();

    public SpatialAABBIndex(float bucketSize, Func<T, Rect> extractAABB)
    {
    	BucketSize = bucketSize;
        _extractAABB = extractAABB;
    }

    /// <param name="element">
    /// Element to use as the for bucketing and search radius.
    /// </param>
    /// <param name="maximumDistance">
    /// Maximum distance to consider a result. Point distance from the center of the
    ///    bounding box (stored in <see cref="_extractAABB"/>).
    /// </param>
    public IEnumerable<T> WithinRangeFrom(T element, float maximumDistance)
    {
    	return WithinRangeFromPoint(_extractAABB(element).center, maximumDistance, element);
    }

    /// <param name="origin">
    /// The point to consider the range from.
    /// </param>
    /// <param name="maximumDistance">
    /// Maximum distance to consider a result. Point distance from the center of the
    ///    bounding box (stored in <see cref="_extractAABB"/>).
    /// </param>
    public IEnumerable<T> WithinRangeFromPoint(Vector2 origin, float maximumDistance)
    {
    	// Keep track of already-returned entries as we may query the same
    	// bucket multiple times
    	var checkedElements = new HashSet<T>();
        // Compares squared distances to avoid a square root; a negative distance still squares to
        // a positive range.
        float maxSquared = maximumDistance * maximumDistance;
    	foreach (var bucket in BucketsFor(origin, maximumDistance))
    	{
			if (_bucketsToElements.TryGetValue(bucket, out var elementsInBucket))
			{
				foreach (var element in elementsInBucket)
				{
					// The set keeps an element spanning several buckets from being tested or
					// returned more than once.
					if (checkedElements.Contains(element))
						continue;
					checkedElements.Add(element);
					var distance = (_extractAABB(element).center - origin).sqrMagnitude;
					// Range is measured to the AABB center, not its nearest edge, so a large box
					// can overlap the circle yet be left out.
					if (distance <= maxSquared)
						yield return element;
				}
			}
		}
    }

    /// <param name="origin">
    /// The point to consider the range from.
    /// </param>
    /// <param name="maximumDistance">
    /// Maximum distance to consider a result. Point distance from the center of the
    ///    bounding box (stored in <see cref="_extractAABB"/>).
    /// </param>
    /// <param name="skip">
    /// One object to skip when searching for units in range. Used to skip the calling 
    ///    element in searches for points (not necessary in searches for elements).
    /// </param>
    public IEnumerable<T> WithinRangeFromPoint(Vector2 origin, float maximumDistance, T skip)
    {
    	// Keep track of already-returned entries as we may query the same
    	// bucket multiple times
    	var checkedElements = new HashSet<T>();
        float maxSquared = maximumDistance * maximumDistance;
    	foreach (var bucket in BucketsFor(origin, maximumDistance))
    	{
			if (_bucketsToElements.TryGetValue(bucket, out var elementsInBucket))
			{
				foreach (var element in elementsInBucket)
				{
					if (checkedElements.Contains(element))
						continue;
					checkedElements.Add(element);
					var distance = (_extractAABB(element).center - origin).sqrMagnitude;
					// Skip compares by reference, so an equal but distinct object is still
					// returned.
					if (distance <= maxSquared && !ReferenceEquals(element, skip))
						yield return element;
				}
			}
		}
    }

    /// <summary>
    /// Used to find all geometry that MIGHT be colliding with the given element. Uses Rects/AABBs to efficiently
    ///    narrow results.
    /// </summary>
    public IEnumerable<T> CrossingBoundingBoxesWith(T element)
    {
    	return CrossingBoundingBox(_extractAABB(element), element, true);
    }

    public IEnumerable<T> CrossingBoundingBox(Rect aabb)
    {
    	// With useSkip false the default skip value is never compared.
    	return CrossingBoundingBox(aabb, default, false);
    }
    
    private IEnumerable<T> CrossingBoundingBox(Rect aabb, T skip, bool useSkip = false)
    {
    	var checkedElements = new HashSet<T>();
    	var buckets = BucketsFor(aabb);
    	foreach (var bucket in buckets)
    	{
    		if (_bucketsToElements.TryGetValue(bucket, out var inBucket))
    		{
    			foreach (var geom in inBucket)
    			{
    				if (checkedElements.Contains(geom))
    					continue;
    				checkedElements.Add(geom);
    				var geomBounds = _extractAABB(geom);
    				// Bucket sharing only means nearby; the Overlaps test makes the result exact
    				// for rects.
    				if (geomBounds.Overlaps(aabb))
    				{
    					if (useSkip && ReferenceEquals(skip, geom))
    						continue;
    					yield return geom;
    				}
    			}
    		}
    	}
    }

    public void Add(T element)
    {
        // Adding an already indexed element is ignored, so a moved element keeps its old buckets
        // until Move is called.
        if (_elementToBuckets.ContainsKey(element))
        {
            return;
        }

        foreach (var bucket in BucketsFor(_extractAABB(element)))
        {
            _elementToBuckets.Add(element, bucket);
            _bucketsToElements.Add(bucket, element);
        }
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
        if (!_elementToBuckets.TryGetValue(element, out var buckets))
        {
            return false;
        }

        foreach (var bucket in buckets)
        {
            _bucketsToElements.Remove(bucket, element);
        }
        // All bucket entries for the element go at once, after each has been removed from the
        // reverse map.
        _elementToBuckets.RemoveAll(element);
        return true;
    }

    /// <summary>
    /// Always rebuckets in full, even when the AABB stayed in the same buckets.
    /// </summary>
    public void Move(T element)
    {
        Remove(element);
        Add(element);
    }

    private (int X, int Y) BucketFor(Vector2 coordinates)
    {
        int x = Mathf.FloorToInt(coordinates.x / BucketSize);
        int y = Mathf.FloorToInt(coordinates.y / BucketSize);
        return (x, y);
    }

    private IEnumerable<(int X, int Y)> BucketsFor(Vector2 origin, float maximumDistance)
    {
    	var relative = new Vector2(maximumDistance, maximumDistance);
   		var minPos = origin - relative;
   		var maxPos = origin + relative;
   		
    	// Square around the origin; a distance of 5 at (0,0) with bucket size 10 gives buckets
    	// (-1,-1) to (0,0).
    	return BucketsFor(new Rect(minPos, maxPos - minPos));
    }
    
    private IEnumerable<(int X, int Y)> BucketsFor(Rect aabb)
    {
    	var min = aabb.min;
   		var max = aabb.max;
   		var (minBucketX, minBucketY) = BucketFor(min);
   		// Max is floored too, so an edge landing exactly on a bucket boundary also pulls in the
   		// next bucket.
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
