/*
 * Wraps a Python shape object as three delegates: a point test, a random-point source, and an
 * in/out factor. Each public method calls straight through to one of them.
 */
using Meve.Randomizing;
using Slipways.General;
using System;
using UnityEngine;

namespace Slipways.Main.Things.Maps.Generation
{
    public class ZoneShape
    {
        public class Script
        {
            public Func<Vector2, bool> isInside;
            public Func<IRNG, Vector2> randomPointInside;
            public Func<Vector2, float> inOutFactor;
        }

        public Script _script;

        public ZoneShape(object pyObject)
        {
            // The Script delegates are bound to the Python object once, here, and reused for every
            // later call.
            _script = G.Scripting.SetupMethodAccess<Script>(new Script(), pyObject);
        }

        public bool IsIn(Vector2 point) => _script.isInside(point);
        public Vector2 RandomPoint(IRNG rng) => _script.randomPointInside(rng);
        public float InOutFactor(Vector2 point) => _script.inOutFactor(point);
    }
}
