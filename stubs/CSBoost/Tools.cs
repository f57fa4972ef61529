// Stand-in for CSBoost (available nowhere): the numerical tools and the random generator that the
// stand-in's distributions and functions share. Written from the callers; see README.md.
using System;

namespace CSBoost.Math
{
    public static class tools
    {
        /// <summary>
        /// The x in [lo, hi] where the increasing function f reaches target, by bisection; an
        /// infinite end is first moved out from a finite start until it brackets the target.
        /// </summary>
        public static double solve(Func<double, double> f, double target, double lo, double hi, double start = 0)
        {
            if (double.IsNaN(target)) return double.NaN;
            if (double.IsNegativeInfinity(lo))
            {
                double step = 1;
                lo = double.IsPositiveInfinity(hi) ? System.Math.Min(start, 0) - 1 : hi - 1;
                while (f(lo) > target && step < 1e300) { lo -= step; step *= 2; }
            }
            if (double.IsPositiveInfinity(hi))
            {
                double step = 1;
                hi = System.Math.Max(lo, start) + 1;
                while (f(hi) < target && step < 1e300) { hi += step; step *= 2; }
            }
            for (int i = 0; i < 2200; i++)
            {
                double mid = lo + (hi - lo) / 2;
                if (mid <= lo || mid >= hi) break;
                if (f(mid) < target) lo = mid; else hi = mid;
            }
            return lo + (hi - lo) / 2;
        }

        /// <summary>The x in [lo, hi] where the unimodal f is largest, by ternary search.</summary>
        public static double maximise(Func<double, double> f, double lo, double hi)
        {
            for (int i = 0; i < 100; i++)
            {
                double m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) < f(m2)) lo = m1; else hi = m2;
            }
            return lo + (hi - lo) / 2;
        }

        /// <summary>The smallest whole k at or above from where the increasing f(k) reaches target.</summary>
        public static double solve_whole(Func<double, double> f, double target, double from, double to)
        {
            double lo = from, hi = from;
            double step = 1;
            while (hi < to && f(hi) < target) { lo = hi; hi = System.Math.Min(to, hi + step); step *= 2; }
            if (f(lo) >= target) return lo;
            while (hi - lo > 1)
            {
                double mid = System.Math.Floor(lo + (hi - lo) / 2);
                if (f(mid) < target) lo = mid; else hi = mid;
            }
            return hi;
        }
    }
}

namespace CSBoost.Random
{
    /// <summary>
    /// A SplitMix64 generator. Its whole state is one 64-bit word, so a caller can store it and go
    /// on with the same sequence after loading it back.
    /// </summary>
    public class generator
    {
        public ulong state;

        public generator(ulong seed)
        {
            state = seed;
        }

        public generator() : this((ulong)System.Random.Shared.NextInt64())
        {
        }

        /// <summary>A uniform draw in the open interval (0, 1).</summary>
        public double uniform()
        {
            state += 0x9E3779B97F4A7C15UL;
            ulong z = state;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            z ^= z >> 31;
            return ((z >> 11) + 0.5) / 9007199254740992.0;
        }
    }
}
