using System;

namespace SQLStatistics
{
    /// <summary>
    /// Settings and helpers shared by the statistical aggregates.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The most rows a list aggregate (Median, the percentiles, Mode, Large, Small, ...) keeps.
        /// Ten million doubles serialize to about 80 MB, well inside the 2 GB that MaxByteSize = -1
        /// allows.
        /// </summary>
        public const int maxterms = 10000000;

        /// <summary>The ordinal suffix of k: 1st, 2nd, 3rd, 4th, 11th, 12th, 13th, 21st.</summary>
        public static string comparative(int k)
        {
            if (k % 100 >= 11 && k % 100 <= 13) return "th";
            switch (k % 10)
            {
                case 1: return "st";
                case 2: return "nd";
                case 3: return "rd";
                default: return "th";
            }
        }

        /// <summary>
        /// Merges the count, mean and sum of squared deviations of a second group into the first
        /// (Chan's parallel form of Welford's running variance); either side may be empty.
        /// </summary>
        public static void merge_variance(ref long N, ref double mean, ref double M2, long Ng, double meang, double M2g)
        {
            if (Ng == 0) return;
            long total = N + Ng;
            double delta = meang - mean;
            M2 += M2g + delta * delta * N * Ng / total;
            mean += delta * Ng / total;
            N = total;
        }
    }
}
