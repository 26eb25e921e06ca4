/*
 * Tracks one zone during generation: its spec, the points counted toward its target, and the
 * signals later created from points it owns. The point generator asks Check whether a point
 * belongs to the zone and calls Add until the zone fills.
 */
using Meve.Randomizing;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Slipways.Main.Things.Maps.Generation
{
    public class GenerationZone
    {
        public int Index { get; }
        public ZoneSpec Spec { get; }

        public List<Vector2> Points { get; } = new List<Vector2>();
        public List<MapSignal> Signals { get; } = new List<MapSignal>();

        public GenerationZone(int index, ZoneSpec spec)
        {
            Index = index;
            Spec = spec;
        }

        /// <summary>
        /// This is the share of the target reached; for example, 3 of 12 points gives 0.25.
        /// </summary>
        public float Fullness => (float)Points.Count / Spec.TargetCount;
        public bool IsFull => Points.Count >= Spec.TargetCount;

        public enum PointFate { Accept, Ignore, Reject }

        /// <summary>
        /// Ignore means the point is outside the shape, and Reject means it is inside but the zone
        /// is already at its target.
        /// </summary>
        public PointFate Check(Vector2 point)
        {
            if (!Spec.Shape.IsIn(point)) return PointFate.Ignore;
            if (!IsFull) return PointFate.Accept;
            return PointFate.Reject;
        }

        /// <summary>
        /// Returns true exactly when this point brings the zone to its target, which tells the
        /// caller to retire the zone.
        /// </summary>
        public bool Add(Vector2 point)
        {
            if(IsFull) throw new System.InvalidOperationException("Attempting to add a point to a fully stocked zone.");
            Points.Add(point);
            return IsFull;
        }

        public void Add(MapSignal signal)
        {
            Signals.Add(signal);
        }

        public override string ToString()
        {
            return $"Zone:{Spec.ShapeDescription} [{Points.Count}/{Spec.TargetCount}]";
        }
    }
}
