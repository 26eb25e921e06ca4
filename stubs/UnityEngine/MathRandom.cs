// Stand-in for the game engine's Random (UnityEngine): a seedable xorshift128 generator.
// The engine seeds it at random on start; here it starts from a fixed seed so that runs repeat.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State s_state = Seeded(0);

        static State Seeded(int seed)
        {
            var st = new State { s0 = (uint)seed };
            st.s1 = st.s0 * 1812433253u + 1u;
            st.s2 = st.s1 * 1812433253u + 1u;
            st.s3 = st.s2 * 1812433253u + 1u;
            return st;
        }

        public static void InitState(int seed) => s_state = Seeded(seed);

        public static State state
        {
            get => s_state;
            set => s_state = value;
        }

        static uint NextUInt()
        {
            uint t = s_state.s0 ^ (s_state.s0 << 11);
            s_state.s0 = s_state.s1;
            s_state.s1 = s_state.s2;
            s_state.s2 = s_state.s3;
            s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
            return s_state.s3;
        }

        // A float in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // The upper end excluded; with max below min the range runs downwards.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + NextUInt() % (uint)((long)maxExclusive - minInclusive));
            if (maxExclusive < minInclusive)
                return (int)(minInclusive - NextUInt() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2f - 1f;
                float phi = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi), z);
            }
        }

        // Evenly spread through the volume of the ball of radius 1.
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float phi = value * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi));
            }
        }
    }
}
