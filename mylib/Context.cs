/*
 * Wraps one static Random so all callers share one generator; each method forwards to it.
 */
using System;

namespace mylib
{
    public class ContextRandom
    {
        public static Random rand = new Random();

        public static double NextDouble()
        {
            return rand.NextDouble();
        }

        public static int Next()
        {
            return rand.Next();
        }

        public static int Next(int max)
        {
            return rand.Next(max);
        }

        public static int Next(int min, int max)
        {
            return rand.Next(min, max);
        }

        public static bool NextBoolean()
        {
            // Next(-1000, 1000) yields -1000..999, so 1000 of 2000 outcomes return true.
            return rand.Next(-1000, 1000) >= 0;
        }
    }
}
