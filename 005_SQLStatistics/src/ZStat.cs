/*
 * Computes a one-sample z statistic as a SQL Server aggregate: the mean of the non-null x values
 * minus a constant test value, divided by sigma over the square root of the count. Accumulate
 * checks that the test value and any supplied sigma stay constant, and keeps a running count, mean
 * and sum of squared deviations (M2). Merge combines two partial states through
 * Constants.merge_variance. Terminate estimates sigma from M2 when none was supplied.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct ZStat
    {
        private Int64 N;
        private double Ex;
        private double M2;
        private double xt;
        private double _sigma;

        public void Init()
        {
            N = 0;
            Ex = 0.0;
            M2 = 0.0;

            xt = 0; _sigma = 0;
        }

        public void Accumulate(tuple_3 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble x0 = Tuples.GetDouble(DDValue.v2);
            SqlDouble sigma = Tuples.GetDouble(DDValue.v3);

            // Check the test value - nulls are not permitted
            if (x0.IsNull) { throw new System.ArgumentException("ZStat: test value cannot be null"); }

            // N counts only non-null x, so until one is counted, each row sets xt instead of being
            // checked against it.
            if (N == 0) { xt = x0.Value; }
            else if (xt != x0.Value) { throw new System.ArgumentException(string.Format("ZStat: test value must be constant (got both {0:G} and {1:G}).", xt, x0.Value)); }

            // Check the value of sigma if supplied
            if ((!sigma.IsNull) && (sigma.Value <= 0.0)) { throw new System.ArgumentException(string.Format("ZStat: sigma - if supplied - must be > 0 (got {0:G}).", sigma.Value)); }

            // Zero marks sigma as not yet supplied, which works because any supplied sigma has
            // already passed the > 0 check.
            if (_sigma == 0.0) { if (!sigma.IsNull) { _sigma = sigma.Value; } }
            else if (!sigma.IsNull)
            {
                if (_sigma != sigma.Value) { throw new System.ArgumentException(string.Format("ZStat: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, sigma.Value)); }
            }

            // Rows with a null x still have their test value and sigma checked above, but add
            // nothing to the statistics.
            if (x.IsNull) { return; }
            ++N;
            // Running update, e.g. x = 2 then 4: Ex goes 2 then 3, and M2 goes 0 then 2.
            double dx = x.Value - Ex;
            Ex += (dx / N);
            M2 += (dx * (x.Value - Ex));
        }

        public void Merge(ZStat Group)
        {
            // An empty state takes its test value and sigma from the other group.
            if (N == 0)
            {
                xt = Group.xt;
                _sigma = Group._sigma;
            }
            else if (Group.N > 0)
            {
                if (xt != Group.xt) { throw new System.ArgumentException(string.Format("ZStat: test value must be constant (got both {0:G} and {1:G}).", xt, Group.xt)); }
            }

            if (Group._sigma != 0.0)
            {
                if (_sigma != Group._sigma) { throw new System.ArgumentException(string.Format("ZStat: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, Group._sigma)); }
            }

            Constants.merge_variance(ref N, ref Ex, ref M2, Group.N, Group.Ex, Group.M2);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if the statistic is not computable - i.e. there are less than two rows

            if (N < 2L) { return SqlDouble.Null; } // At least two rows

            if (_sigma == 0.0)
            {
                // If Sigma is not supplied, estimate it from the sample variance

                double _variance = M2 / (N - 1);
                // Sample variance with N - 1; for x = 2, 4 and xt = 1, sigma is sqrt(2),
                // sigma_sample_mean is 1 and z is 2.
                _sigma = Math.Sqrt(_variance);
            }

            double sigma_sample_mean = _sigma / Math.Sqrt((double)N);
            double z = (Ex - xt) / sigma_sample_mean;

            return new SqlDouble(z);
        }
    }
}
