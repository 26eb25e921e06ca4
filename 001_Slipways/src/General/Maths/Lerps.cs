/*
 * Frame-rate independent exponential easing toward a target for floats, vectors and rotations.
 * Each call keeps resistance^(Δt·60) of the remaining gap. With resistance 0.9 at 60 frames per
 * second, 90% is kept each frame; at 30 frames per second the exponent is 2, so 81% is kept over
 * the doubled frame time, covering the same ground per second. Resistance 0 jumps straight to the
 * target and 1 never moves. The LerpTarget overloads only unpack target and resistance.
 */
using UnityEngine;

namespace Slipways.General.Maths {
    public static class Lerps {
        public static Vector2 DtLerp(this Vector2 current, Vector2 target, float resistance) {
            return Vector2.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
        }

        /// <summary>
        /// Snapping lets the value land exactly on the target instead of creeping toward it
        /// forever. squareLimit is compared with the squared distance, so 0.0001 means within 0.01
        /// units.
        /// </summary>
        public static Vector2 DtLerpAndSnap(this Vector2 current, Vector2 target, float resistance, float squareLimit = 0.0001f) {
            Vector2 lerped = Vector2.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
            return ((lerped - target).sqrMagnitude < squareLimit) ? target : lerped;
        }

        public static Vector3 DtLerp(this Vector3 current, LerpTarget<Vector3> tgt) {
            return DtLerp(current, tgt.target, tgt.resistance);
        }

        /// <summary>
        /// limit is passed on as a squared-distance threshold here, whereas the float overload
        /// treats its limit as an absolute difference.
        /// </summary>
        public static Vector3 DtLerpAndSnap(this Vector3 current, LerpTarget<Vector3> tgt, float limit) {
            return DtLerpAndSnap(current, tgt.target, tgt.resistance, limit);
        }

        public static Vector3 DtLerp(this Vector3 current, Vector3 target, float resistance) {
            return Vector3.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
        }

        public static Vector3 DtLerpAndSnap(this Vector3 current, Vector3 target, float resistance, float squareLimit = 0.0001f) {
            Vector3 lerped = Vector3.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
            return ((lerped - target).sqrMagnitude < squareLimit) ? target : lerped;
        }

        public static float DtLerp(this float current, LerpTarget<float> tgt) {
            return DtLerp(current, tgt.target, tgt.resistance);
        }

        public static float DtLerpAndSnap(this float current, LerpTarget<float> tgt, float limit) {
            return DtLerpAndSnap(current, tgt.target, tgt.resistance, limit);
        }

        public static float DtLerp(this float current, float target, float resistance) {
            return Mathf.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
        }

        public static float DtLerpAndSnap(this float current, float target, float resistance, float limit) {
            float lerped = Mathf.Lerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
            return Mathf.Abs(lerped - target) < limit ? target : lerped;
        }

        public static Quaternion DtSlerp(this Quaternion current, Quaternion target, float resistance) {
            return Quaternion.Slerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
        }

        /// <summary>
        /// Snaps once the remaining angle, in degrees, drops below angleLimit.
        /// </summary>
        public static Quaternion DtSlerpAndSnap(this Quaternion current, Quaternion target, float resistance, float angleLimit = 0.01f) {
            Quaternion lerped = Quaternion.Slerp(target, current, Mathf.Pow(resistance, Time.deltaTime * 60.0f));
            return Quaternion.Angle(lerped, target) < angleLimit ? target : lerped;
        }
    }

    /// <summary>
    /// Pairs a fixed target with a resistance that can still be changed.
    /// </summary>
    public struct LerpTarget<T> {
        public readonly T target;
        public float resistance;

        public LerpTarget(T target, float resistance) {
            this.target = target;
            this.resistance = resistance;
        }
    }
}
