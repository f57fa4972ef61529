// Stand-in for CSBoost (available nowhere): the prime tests that primeslist calls. See README.md.
using System;

namespace CSBoost
{
    public static partial class XMath
    {
        /// <summary>Miller-Rabin with the first twelve primes as witnesses, which is exact for every 64-bit n.</summary>
        public static bool isprime(ulong n)
        {
            if (n < 2) return false;
            ulong[] witnesses = { 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37 };
            foreach (ulong p in witnesses)
                if (n % p == 0) return n == p;
            ulong d = n - 1;
            int s = 0;
            while ((d & 1) == 0) { d >>= 1; s++; }
            foreach (ulong a in witnesses)
            {
                ulong x = PowMod(a, d, n);
                if (x == 1 || x == n - 1) continue;
                bool composite = true;
                for (int r = 1; r < s && composite; r++)
                {
                    x = (ulong)((UInt128)x * x % n);
                    if (x == n - 1) composite = false;
                }
                if (composite) return false;
            }
            return true;
        }

        static ulong PowMod(ulong b, ulong e, ulong m)
        {
            UInt128 result = 1, x = b % m;
            while (e > 0)
            {
                if ((e & 1) == 1) result = result * x % m;
                x = x * x % m;
                e >>= 1;
            }
            return (ulong)result;
        }

        /// <summary>The smallest prime strictly greater than n.</summary>
        public static ulong nextprime(ulong n)
        {
            ulong candidate = n + 1;
            while (!isprime(candidate)) candidate++;
            return candidate;
        }
    }
}
