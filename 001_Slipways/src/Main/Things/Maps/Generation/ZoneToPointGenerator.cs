/*
 * Turns zone specs into placed points. Zones are made from the settings in list order.
 * GeneratePoints then works on the first unfilled zone, drawing random points in its shape and
 * keeping those far enough from the origin and from earlier points. Each kept point is offered to
 * every unfilled zone. A zone leaves the work list when it reaches its target or fails to place a
 * point within its attempt budget.
 */
using Meve.Collections;
using Meve.Randomizing;
using Meve.Worlds.Models;
using Slipways.General;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Potentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Slipways.Main.Things.Maps.Generation
{
    public class ZoneToPointGenerator : Model
    {
        public class Settings
        {
            public IList<ZoneSpec> zones = new List<ZoneSpec>();
            /// <summary>
            /// The fraction by which the spacing rule may be relaxed as attempts mount for a zone.
            /// </summary>
            public float distanceLeeway = 0.25f;
        }
        Settings _settings;
        private const int MaximumRetries = 150;

        public ZoneToPointGenerator(Settings settings)
        {
            _settings = settings;
        }

        public List<GenerationZone> MakeZones()
        {
            return _settings.zones.Select((spec,i) => new GenerationZone(i, spec)).ToList();
        }

        public List<(Vector2 point, GenerationZone zone)> GeneratePoints(IEnumerable<GenerationZone> zones, IRNG rng)
        {
            // PART 2 - ERRANT PLACEMENT

            float leeway = _settings.distanceLeeway;
            float minDistance = G.Constants.Float("planet.min_distance");
            // The origin check compares squared lengths against planet.min_distance squared times
            // this fixed factor.
            float minDistanceSq = minDistance * minDistance * 0.43560004f;
            var fullZones = new List<GenerationZone>();
            var pointsWithZone = new List<(Vector2 point, GenerationZone zone)>();

            var spatialIndex = new SpatialIndex<Vector2>(minDistance, v => v);
            // Holds the highest attempt count seen per zone; it only grows, so a zone that once
            // struggled keeps the looser spacing for its later points.
            var leewayGrowth = new DefaultDict<GenerationZone, int>(0);

            var remainingZones = zones.ToList();

            while (remainingZones.Count > 0)
            {
                var zone = remainingZones[0];

                // Get random point in shape until one fits.
                int retry = 100;
                bool placed = false;
                while (!placed && retry++ < MaximumRetries)
                {
                    // Get random point.
                    Vector2 point = zone.Spec.Shape.RandomPoint(rng);

                    // Discard if outside the spawn area.
                    if (!zone.Spec.Shape.IsIn(point)) continue;

                    // Track retries and expand leeway if needed.
                    if (retry > leewayGrowth[zone]) leewayGrowth[zone] = retry;
                    // For example, leeway 0.25 at retry 120 gives 0.2, which lowers the spacing to
                    // 80% of planet.min_distance; at retry 150 it is 75%.
                    float leewayForThisPointInThisZone = leeway * leewayGrowth[zone] / MaximumRetries;

                    // Keep this point?
                    if (TooCloseToOrigin(point, minDistanceSq)) continue;
                    if (TooCloseToAnother(point, spatialIndex, minDistance, leewayForThisPointInThisZone)) continue;

                    // Point found.
                    placed = true;
                    // The point is indexed before the zones are checked, so later points keep
                    // their distance from it whichever zone takes it.
                    spatialIndex.Add(point);

                    // Save point with tag assignment by zones.
                    bool pointAddedOnce = false;
                    // Every unfilled zone containing the point counts it toward its target, but
                    // only the first one in list order is recorded as the point's owner.
                    for (int i = 0; i < remainingZones.Count; i++)
                    {
                        var z = remainingZones[i];
                        switch (z.Check(point))
                        {
                            case GenerationZone.PointFate.Accept:
                                if (!pointAddedOnce)
                                {
                                    pointsWithZone.Add((point, z));
                                    pointAddedOnce = true;
                                }
                                if (z.Add(point))
                                {
                                    // Removing the filled zone and stepping i back stops the next
                                    // zone from being skipped.
                                    remainingZones.RemoveAt(i);
                                    fullZones.Add(z);
                                    i--;
                                }
                                break;
                            case GenerationZone.PointFate.Ignore: break;
                            case GenerationZone.PointFate.Reject: break;
                        }
                    }
                }

                // After 50 failed attempts the zone is dropped below its target, so the outer loop
                // can move on to the next zone.
                if (!placed)
                {
                    Debug.Log($"Point generation had to abandon zone {zone} at " +
                        $"{zone.Fullness*100:F1}% full - density was too high to achieve.");
                    remainingZones.Remove(zone);
                    fullZones.Add(zone);
                    continue;
                }

            }


            return pointsWithZone;
        }

        bool FallsInAFullZone(Vector2 point, IEnumerable<GenerationZone> fullZones)
        {
            foreach (var z in fullZones)
            {
                if (z.Check(point) == GenerationZone.PointFate.Reject)
                    return true;
            }
            return false;
        }
        bool TooCloseToOrigin(Vector2 point, float minimumDistanceSquared)
            => point.sqrMagnitude < minimumDistanceSquared;
        bool TooCloseToAnother(Vector2 point, SpatialIndex<Vector2> index, float minimumDistance, float leeway)
        {
            var reducedMinimum = minimumDistance * (1 - leeway);
            // Any indexed point closer than the reduced minimum rejects the candidate; for
            // example, with a minimum of 1 and leeway 0.2, that is any point closer than 0.8.
            return index.WithinRangeFromPoint(point, reducedMinimum).Any();
        }

    }
}
