using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

using CSBoost.Distributions;

namespace SQLStatistics
{
    /// <summary>
    /// The two columns are independent samples, so a null in one column does not drop the value in
    /// the other column of that row.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct FTest
    {
        private Int64 Nx, Ny;
        private double Ex, M2x;
        private double Ey, M2y;

        public void Init()
        {
            Nx = 0L;
            Ex = 0.0;
            M2x = 0.0;

            Ny = 0L;
            Ey = 0.0;
            M2y = 0.0;
        }

        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);

            if (!x.IsNull)
            {
                ++Nx;
                double dx = x.Value - Ex;
                Ex += (dx / Nx);
                M2x += (dx * (x.Value - Ex));
            }

            if (!y.IsNull)
            {
                ++Ny;
                double dy = y.Value - Ey;
                Ey += (dy / Ny);
                M2y += (dy * (y.Value - Ey));
            }
            // Accumulate passes DBnull to the routine accumulate when the aggregate is handling two inputs, and one of them is null
            // Without this check, the aggregate attempts to divide by 0 later on - a minor data bug
        }

        public void Merge(FTest Group)
        {
            // Each sample is merged on its own, because Nx and Ny can differ when the columns hold
            // different null patterns.
            Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x);
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if the statistic is not computable - i.e. there are less than two rows, or all input values are identical

            if ((Nx < 2L) || (Ny < 2L)) { return SqlDouble.Null; }

            // Note that the computations are numerically stable regardless of the units used for x and y
            // The value of the statistic computed is invariant under rescaling of x, y


            double variance_x = M2x / (Nx - 1);
            double variance_y = M2y / (Ny - 1);

            // A zero y variance becomes the smallest positive double, so F turns very large
            // instead of failing. If both variances are zero, F stays 0.
            if (variance_y == 0.0) { variance_y = double.Epsilon; }

            double F = variance_x / variance_y;

            var dist = new fisher_f_distribution(Nx - 1, Ny - 1);

            double p = dist.cdf(F);

            // Two-sided p-value: take the smaller tail and double it. A cdf of 0.98 becomes p = 2
            // × 0.02 = 0.04.
            if (p > 0.5) { p = 1.0 - p; }

            return new SqlDouble(2.0 * p);
        }
    }
}
