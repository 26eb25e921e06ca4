/*
 * Holds one piece of a rip as a model. The constructor stores the points shifted so their average
 * lies at the origin and keeps that average as Position, so the geometry is built in local space.
 * Once initialized, it builds a polygon obstruction from the segment kind's outline unless the rip
 * manager reports the rip closed, and it rebuilds that obstruction whenever OpenedOrClosed fires.
 * A static list shared by all segments records which ones obstruct something, and only the first
 * entry reports ShowsUpAsObstructing.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Models;
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Obstructions;
using Slipways.Main.Things.Rips.N;
using UnityEngine;

namespace Slipways.Main.Things.Rips
{
    [Transient]
    [SpawnsView(typeof(VRipSegment), rigorous: true)]
    public class RipSegment : Model, IPositionedModel
    {
        private RipPoint[] _points;

        public static class Events
        {
            public static readonly Meve.Worlds.Events.Event<bool> ObstructionChanged = new("ObstructionChanged");

            public static readonly Meve.Worlds.Events.Event<bool> OpenedOrClosed     = new("OpenedOrClosed");
        }


        public IReadOnlyList<RipPoint> Points => _points;
        public Vector2                 Position { get; private set; }

        /// <summary>
        /// Rip and Joint are read from the first point only.
        /// </summary>
        public RipDefinition   Rip          => _points[0].rip;
        public JointDefinition Joint        => _points[0].joint;
        public RipMeshKind     SegmentKind  { get; }
        public int             SegmentIndex { get; }

        public RipSegment(RipMeshKind kind, int segmentIndex, IEnumerable<RipPoint> points)
        {
            // E.g. points (0,0), (2,0), (4,3) average to (2,1), so they are stored as (-2,-1),
            // (0,-1), (2,2) with Position (2,1).
            var (recenteredPoints, center) = RecenteredPoints(points);
            _points = recenteredPoints.ToArray();

            SegmentKind = kind;
            Position    = center;

            SegmentIndex = segmentIndex;
        }

        public void MoveTo(Vector2 newPosition)
        {
            Position = newPosition;
            // Only Position changes; the stored local points stay, so the drawn geometry moves as
            // a whole.
            TriggerChange();
        }

        protected override void OnFullyInitialized()
        {
            RecreateObstruction();

            ListenTo(Events.OpenedOrClosed, RecreateObstruction);
        }

        public static (IEnumerable<RipPoint> recentered, Vector2 translation) RecenteredPoints(IEnumerable<RipPoint> points)
        {
            var pointArray = points.ToArray();
            var center = pointArray.Aggregate(Vector2.zero, (sum, rp) => sum + rp.position);
            center /= pointArray.Length;

            return (TranslatePoints(pointArray, -center), center);
        }

        /// <summary>
        /// Yields shifted copies lazily; RecenteredPoints passes an array, so enumerating the
        /// result again gives the same points.
        /// </summary>
        public static IEnumerable<RipPoint> TranslatePoints(IEnumerable<RipPoint> points, Vector2 delta)
        {
            foreach (var rp in points)
            {
                var newRp = rp;
                newRp.position += delta;
                yield return newRp;
            }
        }

        private void RecreateObstruction()
        {
            // The old obstruction is discarded first, so a rebuild never leaves two of them and a
            // closed rip ends up with none.
            TryGetElement<TransientPolygonObstruction>()?.Discard();
            if (!World.Only<RipManager>().IsClosed(this.Rip))
            {
                // Empty settings mean each point's own width is used.
                var vertices = SegmentKind.GenerateColliderVertices(Points, new());
                AddElement(new TransientPolygonObstruction(vertices))
                    .ListenTo(Obstruction.Relations.Obstructs.Events.Changed, UpdateObstructing);
            }
        }

        static List<RipSegment> s_currentlyObstructing = new();

        private void UpdateObstructing()
        {
            if (TryGetElement<TransientPolygonObstruction>() is { } obstr && obstr.IsObstructingAnything())
            {
                if (!s_currentlyObstructing.Contains(this))
                    s_currentlyObstructing.Add(this);
            }
            else
            {
                s_currentlyObstructing.Remove(this);
                // A segment that stops obstructing is told false directly, because the loop below
                // only notifies segments still in the list.
                Trigger(Events.ObstructionChanged, false);
            }

            // All remaining entries are re-notified because removing or adding a segment can
            // change which one comes first.
            foreach (var rs in s_currentlyObstructing)
                rs.Trigger(Events.ObstructionChanged, rs.ShowsUpAsObstructing);
        }

        /// <summary>
        /// Only the earliest-added obstructing segment reports true, so at most one segment shows
        /// the obstruction at a time.
        /// </summary>
        public bool ShowsUpAsObstructing => s_currentlyObstructing.IndexOf(this) == 0;
    }
}
