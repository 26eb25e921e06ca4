using System;
using System.Collections.Generic;
using Meve.Collections;
using UnityEngine;

namespace Slipways.Main.Indexing;

/// <summary>
/// A type of spatial index that extracts segments, circles, and polygons to partition into a grid along each
///    collider's bounds. Useful for quick collision testing against generalized shapes.
/// </summary>
/// <typeparam name="TElement">The type of data being indexed.</typeparam>
public class CollisionIndex<TElement>
{
    /// <summary>
    /// Shapes are asked for on every query, so an element whose shape changes must be rebucketed or
    /// its buckets go stale.
    /// </summary>
    private readonly Func<TElement, CollidingShape> _shapeFn;
    /// <summary>
    /// Both maps are kept in step: every (bucket, element) pair appears in each direction.
    /// </summary>
    private MultiMap<Vector2Int, TElement> _elementsByBucket = new();
    private MultiMap<TElement, Vector2Int> _bucketsByElement = new();
    public float BucketSize { get; }

    /// <param name="bucketSize">Size of the buckets to use for the spatial index.</param>
    /// <param name="shapeFn">
    ///    A function to extract the collision shape for our indexed element type. We don't require
    ///       a particular interface to keep this more generically reusable.
    /// </param>
    public CollisionIndex(float bucketSize, Func<TElement, CollidingShape> shapeFn)
    {
        _shapeFn = shapeFn;
        BucketSize = bucketSize;
    }

    public void AddAll(IEnumerable<TElement> elements)
    {
        foreach (var element in elements)
            Add(element);
    }

    public void Add(TElement element)
    {
        // Adding twice throws instead of doubling the element's bucket entries.
        if (_bucketsByElement.ContainsKey(element))
            throw new InvalidOperationException("Cannot add element again, already part of index (use Rebucket() if you want to move an existing element).");

        var shape = _shapeFn(element);
        var buckets = shape.CalculateOccupiedBuckets(BucketSize);
        _bucketsByElement.AddAll(element, buckets);
        // Reads back the stored buckets rather than the original sequence, so a lazy bucket
        // enumeration is walked only once.
        foreach (var bucket in _bucketsByElement[element])
            _elementsByBucket.Add(bucket, element);
    }

    public void Remove(TElement element)
    {
        if (!_bucketsByElement.ContainsKey(element))
            throw new InvalidOperationException("Cannot remove element, it does not belong to the index.");

        foreach (var bucket in _bucketsByElement[element])
            _elementsByBucket.Remove(bucket, element);
        _bucketsByElement.Remove(element);
    }

    public void Rebucket(TElement element)
    {
        if (!_bucketsByElement.ContainsKey(element))
            throw new InvalidOperationException("Cannot rebucket element, it does not belong to the index.");

        // Remove must run first so the old buckets are cleared before the shape's current buckets
        // are added.
        Remove(element);
        Add(element);
    }

    public void AddOrRebucket(TElement element)
    {
        if (_bucketsByElement.ContainsKey(element))
            Rebucket(element);
        else
            Add(element);
    }

    /// <summary>
    /// Finds all indexed objects that actually collide with the given shape.
    /// </summary>
    public IEnumerable<TElement> FindAllCollisions(CollidingShape checkedShape)
    {
        // An element spanning several of the queried buckets is yielded once per shared bucket, so
        // results can repeat.
        var buckets = checkedShape.CalculateOccupiedBuckets(BucketSize);
        foreach (var bucket in buckets)
        {
            _elementsByBucket.TryGetValue(bucket, out var elementsInBucket);
            if (elementsInBucket is null) continue; // bucket contains no elements we're tracking

            foreach (var element in elementsInBucket)
            {
                if (_shapeFn(element).CollidesWith(checkedShape))
                    yield return element;
            }
        }
    }

    /// <summary>
    /// Finds all indexed objects that actually collide with the given shape.
    /// </summary>
    /// <param name="filterFn">An additional filter to apply on all elements backed by fast buckets (like a maximum distance function or other filter).</param>
    public IEnumerable<TElement> FindAllCollisions(CollidingShape checkedShape, Func<TElement, bool> filterFn)
    {
        var buckets = checkedShape.CalculateOccupiedBuckets(BucketSize);
        foreach (var bucket in buckets)
        {
            _elementsByBucket.TryGetValue(bucket, out var elementsInBucket);
            if (elementsInBucket is null) continue; // bucket contains no elements we're tracking

            foreach (var element in elementsInBucket)
            {
                // The filter runs before the exact shape test so a cheap filter can skip the
                // costlier collision check.
                if (filterFn(element) && _shapeFn(element).CollidesWith(checkedShape))
                    yield return element;
            }
        }
    }
}
