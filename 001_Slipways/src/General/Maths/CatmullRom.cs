/*
 * Evaluates a single cubic curve segment running from p1 to p2, shaped by the neighbouring points
 * p0 and p3. The constructor turns the four points into polynomial coefficients once, and Evaluate
 * then runs only Horner's scheme, so each instance describes one fixed segment.
 */
using UnityEngine;

namespace Slipways.General.Maths {
    /// <summary>
    /// 2-dimensional centripetal Catmull-Rom splines
    /// http://stackoverflow.com/questions/9489736/catmull-rom-curve-with-no-cusps-and-no-self-intersections/23980479#23980479
    /// </summary>
    public class CatmullRom {
        private readonly Vector2 _p0;
        private readonly Vector2 _p1;
        private readonly Vector2 _p2;
        private readonly Vector2 _p3;

        private readonly float _alpha;
        private readonly float _tension;

        private Vector2 _a;
        private Vector2 _b;
        private Vector2 _c;
        private Vector2 _d;

        public CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float alpha = 0.5f, float tension = 0.0f) {
            _p0 = p0;
            _p1 = p1;
            _p2 = p2;
            _p3 = p3;

            _alpha = alpha;
            _tension = tension;

            PrecalculateCoefficients();
        }

        private void PrecalculateCoefficients() {
            float t0 = 0.0f;
            // Knot spacing is distance raised to alpha: 0 spaces knots evenly, 0.5 by the square
            // root of distance and 1 by distance. Consecutive points must differ, or a zero gap
            // makes the divisions below non-finite.
            float t1 = t0 + Mathf.Pow(Vector2.Distance(_p0, _p1), _alpha);
            float t2 = t1 + Mathf.Pow(Vector2.Distance(_p1, _p2), _alpha);
            float t3 = t2 + Mathf.Pow(Vector2.Distance(_p2, _p3), _alpha);

            // Tension as described in the CardinalSplines section of RapierPhysics:
            //   https://code.google.com/p/rapierphysics/wiki/CardinalSplines

            var tension1 = (1f - _tension) * (t2 - t1) * ((_p1 - _p0) / (t1 - t0) - (_p2 - _p0) / (t2 - t0) + (_p2 - _p1) / (t2 - t1));
            var tension2 = (1f - _tension) * (t2 - t1) * ((_p2 - _p1) / (t2 - t1) - (_p3 - _p1) / (t3 - t1) + (_p3 - _p2) / (t3 - t2));

            // These coefficients give f(0) = p1, f(1) = p2, f'(0) = tension1 and f'(1) = tension2;
            // a tension of 1 zeroes both tangents.
            _a = 2 * (_p1 - _p2) + tension1 + tension2;
            _b = -3 * (_p1 - _p2) - tension1 - tension1 - tension2;
            _c = tension1;
            _d = _p1;
        }

        /// <summary>
        /// t runs from 0 at p1 to 1 at p2.
        /// </summary>
        public Vector2 Evaluate(float t) {
            return ((_a * t + _b) * t + _c) * t + _d;
        }
    }
}
