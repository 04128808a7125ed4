// Stand-in for the Unity engine: Random, seeded anew each run.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_random = new System.Random();

        /// <summary>
        /// Internal in this stub, while Unity's Random.InitState is public; each call replaces the
        /// generator, so the same seed repeats the same later values.
        /// </summary>
        internal static void InitState(int seed) => s_random = new System.Random(seed);

        // 0..1, both ends included.
        public static float value => s_random.Next(0x1000001) / (float)0x1000000;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max excluded; min when both are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return s_random.Next(minInclusive, maxExclusive);
            if (minInclusive == maxExclusive) return minInclusive;
            return maxExclusive + 1 + s_random.Next(minInclusive - maxExclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                var z = 2f * value - 1f;
                var phi = 2f * Mathf.PI * value;
                var r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                var phi = 2f * Mathf.PI * value;
                var r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi));
            }
        }

        // Uniformly distributed rotation.
        public static Quaternion rotation
        {
            get
            {
                double u1 = s_random.NextDouble(), u2 = 2 * Math.PI * s_random.NextDouble(), u3 = 2 * Math.PI * s_random.NextDouble();
                double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
