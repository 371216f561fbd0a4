// Stand-in of the Unity engine for this build (not Unity's code): Random, a seedable static generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rnd = new System.Random();

        public static void InitState(int seed) => rnd = new System.Random(seed);
        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
            => minInclusive + (maxInclusive - minInclusive) * (float)(rnd.Next(0, 16777217) / 16777216.0);
        // The upper end excluded; an empty range gives min.
        public static int Range(int minInclusive, int maxExclusive)
            => maxExclusive > minInclusive ? rnd.Next(minInclusive, maxExclusive) : maxExclusive < minInclusive ? maxExclusive + 1 + rnd.Next(0, minInclusive - maxExclusive) : minInclusive;
    }
}
