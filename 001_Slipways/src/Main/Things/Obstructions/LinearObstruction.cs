/*
 * Represents a straight wall whose saved Start and End are offsets from the parent model's
 * position. As with the circular obstruction, the segment is rebuilt on initialization and on each
 * parent move, and ShapeChanged fires only after the first build. It blocks connections on every
 * channel and also blocks objects. Separation is found by projecting the object centre onto the
 * line through the segment, and FOWCheckPoints samples points evenly along it.
 */
using System.Collections.Generic;
using Meve.Worlds.Events;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Indexing;
using Vector2 = UnityEngine.Vector2;

namespace Slipways.Main.Things.Obstructions
{
    public class LinearObstruction : Element<IPositionedModel>, IObstruction
    {
        /// <summary>
        /// Relative offsets: the world endpoints are ParentModel.Position plus Start and End.
        /// </summary>
        [Saved] public Vector2 Start { get; private set; }
        [Saved] public Vector2 End { get; private set; }
        
        private LinearObstruction()
        {
        }

        public LinearObstruction(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Returns the separate TransientLinearObstruction type rather than a flagged
        /// LinearObstruction.
        /// </summary>
        public static TransientLinearObstruction Transient(Vector2 start, Vector2 end)
        {
            return new TransientLinearObstruction(start, end);
        }

        protected override void OnInitialize()
        {
            RecreateShape(true);
            ParentModel.ListenTo<IPositionedModel>(Slipways.Main.Things.Nodes.Positioned.Events.Moved, RecreateShape, this);
        }

        private void RecreateShape()
        {
            RecreateShape(false);
        }
        
        private void RecreateShape(bool initial)
        {
            Shape = new CollidingSegment(ParentModel.Position + Start, ParentModel.Position + End);
            if (!initial)
            {
                Trigger<IObstruction>(CollidingShape.Events.ShapeChanged, this);
            }
        }
        
        public Meve.Worlds.Models.IModel Owner => ParentModel;

        public CollidingShape Shape { get; private set; }

        public bool ObstructsConnections(int channel)
        {
            return true;
        }

        public bool ObstructsObjects()
        {
            return true;
        }

        public Vector2 SeparationVector(Vector2 objectCenter, float radius)
        {
            var start = ParentModel.Position + Start;
            var end = ParentModel.Position + End;
            return SeparationVector(start, end, objectCenter, radius);
        }

        /// <summary>
        /// The projection is not clamped to the endpoints, so centres beyond either end are
        /// measured against the extended line. Example: start (0,0), end (4,0) and an object at
        /// (1,0.5) with radius 1 give projection (1,0), distance 0.5 and result (0,0.501).
        /// </summary>
        public static Vector2 SeparationVector(Vector2 start, Vector2 end, Vector2 objectCenter, float radius)
        {
            Vector2 direction = (end - start).normalized;
            float dotLength = Vector2.Dot(objectCenter - start, direction);
            Vector2 projection = start + dotLength * direction;

            float distance = (objectCenter - projection).magnitude;
            return (objectCenter - projection) / distance * (radius - distance + 0.001f);
        }

        public IEnumerable<Vector2> FOWCheckPoints()
        {
            var seg = Shape as CollidingSegment;
            if (seg == null)
            {
                yield break;
            }

            Vector2 from = seg.Start;
            var dt = seg.End - seg.Start;
            var length = dt.magnitude;
            var dir = dt / length;

            // Samples every 0.25 units from Start. A length of 1 yields 0, 0.25, 0.5 and 0.75, and
            // then End is added after the loop. A zero-length segment yields only End.
            for (var dist = 0f; dist < length; dist += 0.25f)
            {
                yield return from + dir * dist;
            }

            yield return seg.End;
        }
    }
}
