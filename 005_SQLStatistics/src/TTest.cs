using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

using CSBoost.Distributions;

namespace SQLStatistics
{
    /// <summary>
    /// A value of 0 in test or ntails means "not yet set". The first row fixes both, and every
    /// later row or merged group must match.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct TTest
    {
        private Int64 Nx, Ny;
        private double Ex, M2x;
        private double Ey, M2y;
        private byte test;
        private byte ntails;

        public void Init()
        {
            Nx = 0L;
            Ex = 0.0;
            M2x = 0.0;

            Ny = 0L;
            Ey = 0.0;
            M2y = 0.0;

            test = 0;
            ntails = 0;
        }

        public void Accumulate(tuple_4 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            SqlInt32 tails = Tuples.GetInt(DDValue.v3);
            SqlInt32 type = Tuples.GetInt(DDValue.v4); // 1 = x - mu_1 or 1-sample, 2 = pooled 2 sample, 3 = Welch 2-sample

            // Check that tails and test are valid
            if ((tails.IsNull) || (tails.Value < 1) || (tails.Value > 2)) { throw new System.ArgumentException("TTest: The tails argument must be supplied and must be 1 or 2"); }
            // The cast to byte is only reached after tails has been checked to be 1 or 2.
            if (ntails == 0) { ntails = (byte)tails.Value; }
            else if (ntails != tails.Value) { throw new System.ArgumentException(string.Format("TTest: The tails argument must be constant (got {0:G} and {1:G}).", ntails, tails.Value)); }

            if ((type.IsNull) || (type.Value < 1) || (type.Value > 3)) { throw new System.ArgumentException("TTest: The type argument must be supplied and must be 1, 2 or 3"); }
            if (test == 0) { test = (byte)type.Value; }
            else if (test != type.Value) { throw new System.ArgumentException(string.Format("TTest: The type argument must be constant (got {0:G} and {1:G}).", test, type.Value)); }

            // If we're computing a paired difference t-test, check that x and y are not null
            if (test == 1) { if (x.IsNull || y.IsNull) { throw new System.ArgumentException("TTest: null values for x and y are not allowed for paired difference tests (type = 1)"); } }

            // In the paired test (type 1), x is only subtracted from y. The x moments stay empty,
            // and Ny counts the pairs.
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
                // For type 1, the value accumulated is y minus x. For example, x = 3 and y = 5
                // adds 2.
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
        /// A group still at 0 for tails or test is one that saw no rows, so it is accepted whatever
        /// this side holds.
        /// </summary>
        public void Merge(TTest Group)
        {
            // Tails must be the same
            if (ntails == 0) { ntails = Group.ntails; }
            else if ((Group.ntails != 0) && (ntails != Group.ntails)) { throw new System.ArgumentException(string.Format("TTest: tails parameter must be constant (got both {0:G} and {1:G})", ntails, Group.ntails)); }

            if (test == 0) { test = Group.test; }
            else if ((Group.test != 0) && (test != Group.test)) { throw new System.ArgumentException(string.Format("TTest: test type parameter must be constant (got both {0:G} and {1:G})", test, Group.test)); }

            // For type 1 the x moments are never filled, so only the differences in Ey and M2y are
            // merged.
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
            double dx, dy;
            double denominator;
            double variance_x;
            double nu = 0.0;

            switch (test)
            {
                case 1:
                    // Now compute a paired difference test
                    // This time the input rows don't contain null values
                    // Give the mean as x, the variation as y

                    variance_y = M2y / (Ny - 1);
                    if (variance_y == 0.0) { variance_y = double.Epsilon; }
                    // t is the mean difference divided by its standard error, s / sqrt(Ny).
                    t = Ey / (Math.Sqrt(variance_y) / Math.Sqrt((double)Ny));

                    nu = Ny - 1; // 1 less than number of rows contributing to the statistic
                    break;

                case 2:
                    // Compute a pooled 2-sample t-test - it performs a
                    //	conventional t-test assuming, underneath, equal but unknown variances in X and Y

                    if (Nx < 2L) { return SqlDouble.Null; }

                    // The denominator factorises in a convenient numerically stable way

                    denominator = Math.Sqrt((M2x + M2y) / (Nx + Ny - 2)); // Somewhat arbitrary - make sure we don't end up dividing by zero because M2x = M2y = 0
                    // A zero pooled standard deviation becomes the smallest positive double, so t
                    // turns very large (or 0 if the means match) instead of failing.
                    if (denominator == 0.0) { denominator = double.Epsilon; }
                    denominator = denominator * Math.Sqrt(1.0 / (double)Nx + 1.0 / (double)Ny);


                    t = (Ex - Ey) / denominator;

                    // For example, Nx = 10 and Ny = 12 give 20 degrees of freedom.
                    nu = Nx + Ny - 2;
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
                    if (denominator == 0.0) { return SqlDouble.Null; }

                    t = (Ex - Ey) / denominator;
                    // This is the Welch–Satterthwaite effective degrees of freedom. It is usually
                    // not an integer, and the distribution below accepts that.
                    double z = (dx + dy) * (dx + dy) / (dx * dx / (Nx - 1) + dy * dy / (Ny - 1));

                    nu = z; // Effective degrees of freedom

                    break;
            }


            double p;

            // Given a t-statistic (q), work out the significance at N degrees of freedom
            var dist = new Students_T_Distribution(nu);
            p = dist.cdf(t);


            // Otherwise it's a two tailed test
            if (ntails == 1) { return new SqlDouble((test == 1) ? (1.0 - p) : p); } // For a paired difference test (test = 1), switch signs
            else
            {
                if (p > 0.5) { p = 1.0 - p; }
                return new SqlDouble(2.0 * p);
            }
        }
    }
}
