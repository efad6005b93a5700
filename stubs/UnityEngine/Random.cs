// Stand-in for the engine's Random (seeded pseudo-random numbers).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();
        static int s_Seed = Environment.TickCount;

        public static int seed
        {
            get => s_Seed;
            set => InitState(value);
        }
        public static void InitState(int newSeed) { s_Seed = newSeed; s_Random = new System.Random(newSeed); }

        /// <summary>
        /// value and the float Range never return 1 or max, because NextDouble stays below 1.
        /// Unity's versions include both ends of the range.
        /// </summary>
        public static float value => (float)s_Random.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * (float)s_Random.NextDouble();
        public static int Range(int min, int max) => min >= max ? min : s_Random.Next(min, max);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));

        internal static void Reset() { InitState(Environment.TickCount); }
    }
}
