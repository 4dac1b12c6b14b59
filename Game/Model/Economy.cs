/*
 * Turns a positive number of seconds into a cost of basef times seconds raised to exponent,
 * rounded, with a minimum of 1.
 */
using System;

namespace Model
{
    public static class Economy
    {
        public static int Cost(int seconds, float basef, float exponent)
        {
            if (seconds <= 0)
            {
                return 0;
            }
            var t = Math.Max(0, basef * Math.Pow(seconds, exponent));

            return Math.Max(1, (int)(t + 0.5));
        }
    }
}
