using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

using CSBoost.Distributions;

namespace SQLStatistics
{
    /// <summary>
    /// _sigma = 0 means "no sigma supplied". That is unambiguous because any supplied sigma must be
    /// &gt; 0.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct ZTest
    {
        private Int64 N;
        private double Ex;
        private double M2;
        private double xt;
        private double _sigma;
        private byte ntails;

        public void Init()
        {
            N = 0;
            Ex = 0.0;
            M2 = 0.0;

            xt = 0; _sigma = 0;
            ntails = 0;
        }

        public void Accumulate(tuple_4 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble x0 = Tuples.GetDouble(DDValue.v2);
            SqlDouble sigma = Tuples.GetDouble(DDValue.v3);

            SqlInt32 tails = Tuples.GetInt(DDValue.v4);

            // Check that tails and test are valid
            if ((tails.IsNull) || (tails.Value < 1) || (tails.Value > 2)) { throw new System.ArgumentException("ZTest: The tails argument must be supplied and must be 1 or 2"); }
            if (ntails == 0) { ntails = (byte)tails.Value; }
            else if (ntails != tails.Value) { throw new System.ArgumentException(string.Format("ZTest: The tails argument must be constant (got {0:G} and {1:G}).", ntails, tails.Value)); }

            // Check the test value - nulls are not permitted
            if (x0.IsNull) { throw new System.ArgumentException("ZTest: test value cannot be null"); }

            // The test value is fixed by the first row, and every later row must repeat it
            // exactly.
            if (N == 0) { xt = x0.Value; }
            else if (xt != x0.Value) { throw new System.ArgumentException(string.Format("ZTest: test value must be constant (got both {0:G} and {1:G}).", xt, x0.Value)); }

            // Check the value of sigma if supplied
            if ((!sigma.IsNull) && (sigma.Value <= 0.0)) { throw new System.ArgumentException(string.Format("ZTest: sigma - if supplied - must be > 0 (got {0:G}).", sigma.Value)); }

            // Rows with a null sigma are allowed. Once any row has supplied a sigma, every
            // supplied sigma must equal it.
            if (_sigma == 0.0) { if (!sigma.IsNull) { _sigma = sigma.Value; } }
            else if (!sigma.IsNull)
            {
                if (_sigma != sigma.Value) { throw new System.ArgumentException(string.Format("ZTest: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, sigma.Value)); }
            }

            if (x.IsNull) { return; }
            ++N;
            double dx = x.Value - Ex;
            Ex += (dx / N);
            M2 += (dx * (x.Value - Ex));
        }

        public void Merge(ZTest Group)
        {
            // Tails must be the same
            if (ntails == 0) { ntails = Group.ntails; }
            else if ((Group.ntails != 0) && (ntails != Group.ntails)) { throw new System.ArgumentException(string.Format("ZTest: tails parameter must be constant (got both {0:G} and {1:G})", ntails, Group.ntails)); }

            // A side with no rows takes the test value and sigma from the other group. The test
            // value is only compared when both sides have rows.
            if (N == 0)
            {
                xt = Group.xt;
                _sigma = Group._sigma;
            }
            else if (Group.N > 0)
            {
                if (xt != Group.xt) { throw new System.ArgumentException(string.Format("ZTest: test value must be constant (got both {0:G} and {1:G}).", xt, Group.xt)); }
            }

            // sigma is compared only when the merged group carried one.
            if (Group._sigma != 0.0)
            {
                if (_sigma != Group._sigma) { throw new System.ArgumentException(string.Format("ZTest: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, Group._sigma)); }
            }

            Constants.merge_variance(ref N, ref Ex, ref M2, Group.N, Group.Ex, Group.M2);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if the statistic is not computable - i.e. there are less than two rows

            if (N < 2L) { return SqlDouble.Null; } // At least two rows

            // Without a supplied sigma, the sample standard deviation is used, which needs N >= 2.
            // That is guaranteed by the check above.
            if (_sigma == 0.0)
            {
                // If Sigma is not supplied, we need N-1 >= 1 - or N > 1 - to avoid dividing by 0

                double _variance = M2 / (N - 1);
                _sigma = Math.Sqrt(_variance);
            }

            // Note that the computations are numerically stable regardless of the units used for x - both sigma and the computation of the mean change if we multiply all the inputs by the same constant

            double sigma_sample_mean = _sigma / Math.Sqrt((double)N);
            double z = (Ex - xt) / sigma_sample_mean;

            double p;

            // Given a z-statistic, work out the significance from the standard normal distribution
            var dist = new normal_distribution(0.0, 1.0);
            // cdfc gives the upper tail P(Z > z). The one-tailed result is therefore the chance of
            // a mean at least this far above xt.
            p = dist.cdfc(z);

            // Otherwise it's a two tailed test
            if (ntails == 1) { return new SqlDouble(p); }
            else
            {
                // Two-sided: the smaller tail doubled. For example, z = 1.96 gives about 0.05.
                if (p > 0.5) { p = 1.0 - p; }
                return new SqlDouble(2.0 * p);
            }
        }
    }
}
