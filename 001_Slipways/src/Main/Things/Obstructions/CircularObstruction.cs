/*
 * Represents a circular obstacle centred on its positioned parent model, with a saved radius. The
 * circle is rebuilt when the element initializes and again each time the parent moves, and
 * ShapeChanged fires only for the rebuilds after the first. The class reports whether connections
 * and objects are blocked, computes how far to push a circle clear of the obstacle, and yields
 * sample points on its outline. Instances made through Transient are flagged so that
 * ShouldBePersisted returns false.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Indexing;
using Slipways.Main.Things.Nodes.Views;
using Slipways.Main.Things.Obstructions.Views;
using UnityEngine;

namespace Slipways.Main.Things.Obstructions
{
    [SpawnsView(typeof(VCircularObstruction))]
    public class CircularObstruction : Meve.Worlds.Elements.Element<IPositionedModel>, IObstruction
    {
        [Meve.Worlds.Persistence.Attributes.Saved]
        public float ObstructionRadius { get; private set; }

        [Meve.Worlds.Persistence.Attributes.Saved]
        public bool LetConnectionsThrough { get; private set; }

        [Meve.Worlds.Persistence.Attributes.Saved]
        public bool Strict { get; private set; }

        [Meve.Worlds.Persistence.Attributes.Saved]
        public bool? IsTransient { get; private set; }
        
        private CircularObstruction()
        {
        }
        
        public CircularObstruction(float radius, bool letConnectionsThrough = false, bool strict = false)
        {
            ObstructionRadius = radius;
            LetConnectionsThrough = letConnectionsThrough;
            Strict = strict;
            IsTransient = false;
        }

        public static CircularObstruction Transient(float radius, bool letConnectionsThrough = false, bool strict = false)
        {
            // The object initializer runs after the constructor, so it overrides the false set
            // there.
            return new CircularObstruction(radius, letConnectionsThrough, strict) { IsTransient = true };
        }

        protected override void OnInitialize()
        {
            // Passing true builds the first shape without raising ShapeChanged.
            RecreateShape(true);
            // The circle is centred on the parent, so it is rebuilt and announced whenever the
            // parent moves.
            ParentModel.ListenTo<IPositionedModel>(Positioned.Events.Moved, RecreateShape, this);
        }

        /// <summary>
        /// Parameterless overload so the method fits the Moved listener signature.
        /// </summary>
        private void RecreateShape()
        {
            RecreateShape(false);
        }
        
        private void RecreateShape(bool initial)
        {
            Shape = new CollidingCircle(ParentModel.Position, ObstructionRadius, Strict);
            if (!initial)
            {
                Trigger<IObstruction>(CollidingShape.Events.ShapeChanged, this);
            }
        }

        public override bool ShouldBePersisted()
        {
            return IsTransient != true;
        }
        
        public Meve.Worlds.Models.IModel Owner => ParentModel;

        public CollidingShape Shape { get; private set; }

        /// <summary>
        /// The channel is ignored, so every channel gets the same answer from
        /// LetConnectionsThrough.
        /// </summary>
        public bool ObstructsConnections(int channel)
        {
            return !LetConnectionsThrough;
        }

        public bool ObstructsObjects()
        {
            return true;
        }

        public Vector2 SeparationVector(Vector2 objectCenter, float objectRadius)
        {
            float distance = (objectCenter-ParentModel.Position).magnitude;
            Vector2 direction = (objectCenter-ParentModel.Position)/distance;
            float minDistance = objectRadius + ObstructionRadius;
            // Example: parent at (0,0) with radius 2 and an object at (3,0) with radius 2 give
            // distance 3, minDistance 4 and the result (1.001,0), which leaves the object just
            // past touching.
            return direction * (minDistance-distance+0.001f);
        }

        public IEnumerable<Vector2> FOWCheckPoints()
        {
            var circle = Shape as CollidingCircle;
            if (circle == null)
            {
                yield break;
            }

            yield return circle.Center;

            var angle = 0f;
            // The step is at most 15 degrees and shrinks for large circles. Radius 1 gives 25,
            // capped to 15, so 24 outline points. Radius 5 gives 5 degrees, so 72 points.
            var angleStep = Mathf.Min(15f, 25 / circle.Radius);
            Vector2 disp = Vector3.right * circle.Radius;

            while (angle < 360f)
            {
                // Rotates the rightward radius vector about the Z axis to get each point on the
                // outline.
                yield return circle.Center + (Vector2) (Quaternion.Euler(0, 0, angle) * disp);
                angle += angleStep;
            }
        }
    }
}
