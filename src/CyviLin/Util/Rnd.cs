using System;

namespace CyviLin.Util
{
    /// <summary>
    /// One shared, seedable random generator. The same seed gives the same sequence, so levels
    /// can be rebuilt from their seeds. Needs no engine, so it can be used from field initialisers.
    /// </summary>
    public static class Rnd
    {
        private static Random random = new Random();

        public static void SetSeed(int seed)
        {
            random = new Random(seed);
        }

        // Back to an unpredictable sequence
        public static void ResetSeed()
        {
            random = new Random();
        }

        // An int from min up to max, max excluded (so it serves as an index). Bounds given the
        // other way round give a value above max up to min.
        public static int Range(int min, int max)
        {
            if (max < min)
                return random.Next(max + 1, min + 1);
            return max == min ? min : random.Next(min, max);
        }

        // A float from min to max
        public static float Range(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        // An int from 0 up to max, max excluded
        public static int Next(int max)
        {
            return random.Next(max);
        }

        public static bool Bool()
        {
            return random.Next(2) == 1;
        }
    }
}
