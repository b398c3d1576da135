// Stand-in for Unity's maths types: UnityEngine.Mathf (the members the scripts call).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);

        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }

        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }

        // t is clamped to [0, 1].
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Abs(float f) { return Math.Abs(f); }
    }
}
