/*
 * Holds one sampled point of a rip or one joint key point. SegmentIndices maps a base index onto
 * segments that span three base points each.
 */
using System.Collections.Generic;
using Meve.Extensions;
using Meve.Worlds.Persistence.Attributes;
using Newtonsoft.Json;
using UnityEngine;

namespace Slipways.Main.Things.Rips.N {
    public struct RipPoint {
        public float t;
        public Vector2 position;
        public Vector2 direction;
        public float width;
        public float depth;
        public RipDefinition rip;
        public int index;
        public JointDefinition joint;

        public IEnumerable<int> SegmentIndices() {
            // Every third point is a boundary shared by two segments. Index 6 gives segments 2 and
            // 1, index 0 gives 0 and -1, and index 7 gives only 2.
            if (index % 3 == 0) {
                yield return index / 3;
                yield return (index / 3) - 1;
            } else {
                yield return index / 3;
            }
        }

        public Vector2 normal => direction.Rotate90Right();
    }
}
