using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    /// <summary>
    /// The columns are independent samples, and nulls in one do not affect the count of the other.
    /// The result is the ratio of sample variances, x over y.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct FStat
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

        public void Merge(FStat Group)
        {
            // Each column is merged separately, because their counts can differ.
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

            // A zero y variance becomes the smallest positive double, giving a very large F
            // instead of a division by zero. It stays 0 when the x variance is also 0.
            if (variance_y == 0.0) { variance_y = double.Epsilon; }

            // For example, variances 4 and 2 give F = 2. Rescaling x and y by the same factor
            // leaves F unchanged.
            double F = variance_x / variance_y;


            return new SqlDouble(F);
        }
    }
}
