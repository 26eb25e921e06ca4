/*
 * Maps 2D points by scaling each axis and then adding an offset: with sx = 2 and ox = 1, x = 3
 * becomes 7.
 */
using UnityEngine;

namespace Slipways.General.Maths {
    /// <summary>
    /// A simple scaling and translating matrix for 2D space.
    /// </summary>
    [System.Serializable]
    public struct Scaling2D {
        public float sx;
        public float sy;

        public float ox;
        public float oy;

        public Scaling2D(float sx, float sy, float ox, float oy) : this() {
            this.sx = sx;
            this.sy = sy;
            this.ox = ox;
            this.oy = oy;
        }

        public Vector2 Transform(Vector2 source) {
            return new Vector2(this.sx * source.x + ox, this.sy * source.y + oy);
        }
    }
}
