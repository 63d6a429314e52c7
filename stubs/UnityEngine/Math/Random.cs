// Stand-in for Unity's Random, written for this project.
namespace UnityEngine
{
    /// <summary>Game-wide random numbers from one generator; InitState(seed) makes the sequence repeatable.</summary>
    public static class Random
    {
        static System.Random s_Rng = new System.Random();

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        /// <summary>Float in [0, 1], both ends included.</summary>
        public static float value { get { return s_Rng.Next(0x1000001) / (float)0x1000000; } }

        /// <summary>Float in [min, max], both ends included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>Int in [min, max); min when they are equal; in (max, min] when min is the greater.</summary>
        public static int Range(int min, int max)
        {
            if (min < max) return s_Rng.Next(min, max);
            if (min == max) return min;
            return max + 1 + s_Rng.Next(min - max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
