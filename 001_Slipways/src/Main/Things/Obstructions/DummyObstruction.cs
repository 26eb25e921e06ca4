/*
 * Implements IObstruction without blocking anything. Its shape is a zero-radius circle at the
 * origin, it obstructs neither connections nor objects, its separation is always zero, and it
 * yields no check points.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Elements;
using Meve.Worlds.Persistence.Attributes;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Indexing;
using Vector2 = UnityEngine.Vector2;

namespace Slipways.Main.Things.Obstructions
{
    [Transient]
    public class DummyObstruction : Element<Meve.Worlds.Models.IModel>, IObstruction
    {
        public Meve.Worlds.Models.IModel Owner { get; private set; }

        public CollidingShape Shape { get; private set; }

        protected override void OnInitialize()
        {
            // Owner is taken from the parent only here, so it stays null until initialization.
            Owner = ParentModel;
            Shape = new CollidingCircle(Vector2.zero, 0, false);
        }
        
        public bool ObstructsConnections(int channel)
        {
            return false;
        }

        public bool ObstructsObjects()
        {
            return false;
        }

        public Vector2 SeparationVector(Vector2 objectCenter, float radius)
        {
            return Vector2.zero;
        }

        public IEnumerable<Vector2> FOWCheckPoints()
        {
            return Enumerable.Empty<Vector2>();
        }
    }
}
