// Stand-in for the game engine's AnimationCurve and Keyframe (UnityEngine): cubic Hermite evaluation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    // Outside its keys the curve holds the first or last key's value (the engine's default wrap mode).
    [System.Serializable]
    public class AnimationCurve
    {
        readonly List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => _keys.ToArray();
            set
            {
                _keys.Clear();
                if (value != null) _keys.AddRange(value);
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>
        /// Unity also applies the curve's preWrapMode and postWrapMode, which can loop or
        /// ping-pong, and honours weighted tangents. This stub has neither, so it always clamps at
        /// the end keys and treats every segment as an unweighted Hermite curve.
        /// </summary>
        public float Evaluate(float time)
        {
            if (_keys.Count == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            Keyframe last = _keys[_keys.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (_keys[i].time < time) i++;
            Keyframe k0 = _keys[i - 1], k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
