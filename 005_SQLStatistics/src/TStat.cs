using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    /// <summary>
    /// Same input rules as TTest, but the t statistic itself is returned. test = 0 means "not yet
    /// set", and the first row fixes it.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct TStat
    {
        private Int64 Nx, Ny;
        private double Ex, M2x;
        private double Ey, M2y;
        private byte test;

        public void Init()
        {
            Nx = 0L;
            Ex = 0.0;
            M2x = 0.0;

            Ny = 0L;
            Ey = 0.0;
            M2y = 0.0;

            test = 0;
        }

        public void Accumulate(tuple_3 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            SqlInt32 type = Tuples.GetInt(DDValue.v3); // 1 = x - mu_1 or 1-sample, 2 = pooled 2 sample, 3 = Welch 2-sample

            // Check that type is valid
            if ((type.IsNull) || (type.Value < 1) || (type.Value > 3)) { throw new System.ArgumentException("TStat: The type argument must be supplied and must be 1, 2 or 3"); }
            if (test == 0) { test = (byte)type.Value; }
            else if (test != type.Value) { throw new System.ArgumentException(string.Format("TStat: The type argument must be constant (got {0:G} and {1:G}).", test, type.Value)); }

            // If we're computing a paired difference t-test, check that x and y are not null
            if (test == 1) { if (x.IsNull || y.IsNull) { throw new System.ArgumentException("TStat: null values for x and y are not allowed for paired difference tests (type = 1)"); } }

            // For type 1, x only serves as the subtrahend. Ey and M2y then hold the moments of the
            // differences y - x.
            double _x = 0.0;

            if (!x.IsNull)
            {
                _x = x.Value;

                if (test != 1)
                {
                    // Do this only if we're not computing a paired difference t-test - otherwise we set Nx = Ny = the number of paired differences
                    ++Nx;
                    double dx = _x - Ex;
                    Ex += (dx / Nx);
                    M2x += (dx * (_x - Ex));
                }
            }


            if (!y.IsNull)
            {
                // For example, the pair x = 3, y = 5 contributes 2 when test is 1.
                double _y = (test == 1) ? (y.Value - _x) : y.Value;

                // There is either a contribution from x, or we are computing a (paired) 1-sample t-test. In either case, y will deliver values of Nx

                ++Ny;
                double dy = _y - Ey;
                Ey += (dy / Ny);
                M2y += (dy * (_y - Ey));
            }
            // Accumulate passes DBnull to the routine accumulate when the aggregate is handling two inputs, and one of them is null
            // Without this check, the aggregate attempts to divide by 0 later on - a minor data bug
        }

        /// <summary>
        /// A group with test still 0 saw no rows and is accepted as it is.
        /// </summary>
        public void Merge(TStat Group)
        {
            if (test == 0) { test = Group.test; }
            else if ((Group.test != 0) && (test != Group.test)) { throw new System.ArgumentException(string.Format("TStat: test type parameter must be constant (got both {0:G} and {1:G})", test, Group.test)); }

            // The x moments are empty for type 1, so only the difference moments are merged.
            if (test != 1) { Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x); }
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if the statistic is not computable - i.e. there are less than two rows, or all input values are identical

            if (Ny < 2L) { return SqlDouble.Null; }

            // Note that the computations are numerically stable regardless of the units used for x and y
            // The value of the statistic computed is invariant under rescaling of x, y

            double t = 0.0;
            double variance_y;
            double variance_x;
            double denominator;
            double dx, dy;


            switch (test)
            {
                case 1:
                    // Now compute a paired difference test
                    // This time the input rows don't contain null values
                    // Give the mean as x, the variation as y

                    variance_y = M2y / (Ny - 1);
                    if (variance_y == 0.0) { variance_y = double.Epsilon; }
                    // Mean difference divided by its standard error. A zero variance is first
                    // replaced by the smallest positive double.
                    t = Ey / (Math.Sqrt(variance_y) / Math.Sqrt((double)Ny));
                    break;

                case 2:
                    // Compute a pooled 2-sample t-test - it performs a
                    //	conventional t-test assuming, underneath, equal but unknown variances in X and Y

                    if (Nx < 2L) { return SqlDouble.Null; }

                    // The denominator factorises in a convenient numerically stable way

                    denominator = Math.Sqrt((M2x + M2y) / (Nx + Ny - 2)); // Somewhat arbitrary - make sure we don't end up dividing by zero because M2x = M2y = 0
                    // A zero pooled standard deviation becomes the smallest positive double, so t
                    // is 0 when the means match, and null when it is not finite.
                    if (denominator == 0.0) { denominator = double.Epsilon; }
                    denominator = denominator * Math.Sqrt(1.0 / (double)Nx + 1.0 / (double)Ny);


                    t = (Ex - Ey) / denominator;
                    if (double.IsNaN(t) || double.IsInfinity(t)) { return SqlDouble.Null; }

                    break;


                case 3:
                    // Compute Welch's 2-sample t-test - does not assume equal variances in X and Y
                    if (Nx < 2L) { return SqlDouble.Null; }

                    // Estimate the variance of x from M2x/(Nx-1) - then the variance of (mean x) = variance of x / Nx - note that the unit of x has a square in it - so we get the same results
                    //	regardless of what multiple we choose to work in
                    variance_x = M2x / (Nx - 1);
                    variance_y = M2y / (Ny - 1);

                    dx = variance_x / Nx;
                    dy = variance_y / Ny;

                    denominator = Math.Sqrt(dx + dy);

                    t = (Ex - Ey) / denominator;
                    if (double.IsNaN(t) || double.IsInfinity(t)) { return SqlDouble.Null; }
                    // z is the Welch effective degrees of freedom. Only t is returned from this
                    // aggregate.
                    double z = (dx + dy) * (dx + dy) / (dx * dx / (Nx - 1) + dy * dy / (Ny - 1));

                    break;
            }


            return new SqlDouble(t);
        }
    }
}
