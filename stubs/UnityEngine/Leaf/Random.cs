// Stand-in for Unity's UnityEngine.Random (xorshift128 as Unity's, seeded the same way by InitState).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1;
            s2 = s1 * 1812433253u + 1;
            s3 = s2 * 1812433253u + 1;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
        }

        // max excluded; returns min when the range is empty.
        public static int Range(int min, int max) => max <= min ? min : (int)(min + Next() % (uint)(max - min));
    }
}
