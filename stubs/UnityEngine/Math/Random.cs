// Stand-in for Unity's maths types: UnityEngine.Random, one shared generator (thread-safe).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random();
        static readonly object s_Lock = new object();

        // Seeds the generator, so a run (e.g. a test) can be repeated.
        public static void InitState(int seed)
        {
            lock (s_Lock) s_Rng = new System.Random(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { lock (s_Lock) return s_Rng.Next(0, 16777217) / 16777216f; }
        }

        // min <= result < max; min when max == min; if min > max, max < result <= min.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            lock (s_Lock)
            {
                if (min < max) return (int)s_Rng.NextInt64(min, max);
                return (int)(min - s_Rng.NextInt64(0, (long)min - max));
            }
        }

        // min <= result <= max.
        public static float Range(float min, float max) { return min + (max - min) * value; }

        // A point inside or on the sphere of radius 1.
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
