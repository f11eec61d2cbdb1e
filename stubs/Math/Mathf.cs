// Stand-in for Unity's UnityEngine (math types), written for this project from its callers.
using System;

namespace UnityEngine
{
    /// <summary>Single-precision maths helpers.</summary>
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI * 2f / 360f;
        public const float Rad2Deg = 360f / (PI * 2f);

        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(params float[] values)
        {
            if (values.Length == 0) return 0;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
            return m;
        }
        public static float Max(params float[] values)
        {
            if (values.Length == 0) return 0;
            float m = values[0];
            for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
            return m;
        }

        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Acos(float f) => (float)Math.Acos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);

        public static int FloorToInt(float f) => (int)Math.Floor(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
    }

    /// <summary>Global seeded pseudo-random generator (wraps System.Random).</summary>
    public static class Random
    {
        /// <summary>
        /// Values come from System.Random, so a seed passed to InitState gives other numbers than
        /// the same seed gives in Unity.
        /// </summary>
        private static System.Random rng = new System.Random();

        /// <summary>Restarts the sequence from seed; equal seeds give equal sequences.</summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        /// <summary>Integer in [minInclusive, maxExclusive); minInclusive if the range is empty.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }
}
