using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Forecast the linear determination of y for a given x using the least squares regression method.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Forecast
    {
        /// <summary>
        /// Same running co-moment as CoVar, plus the x squared deviation for the slope.
        /// </summary>
        double Ex; // average x value
        double Ey; // average y value
        double C; // covariance
        double M2x; // sum of squared deviations about the mean for the x value
        double NewX; // desired forecast x value
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Ex = Ey = C = M2x = NewX = 0d;
            N = 0;
        }
        /// <summary>
        /// Accumulate a single (x0,x,y) value into the aggregate
        /// </summary>
        /// <param name="DDValue.v1">x0 in (x0,x,y)</param>
        /// <param name="DDValue.v2">y in (x0,x,y)</param>
        /// <param name="DDValue.v3">x in (x0,x,y)</param>
        public void Accumulate(tuple_3 DDValue)
        {
            // The second field is y and the third x, so the (x0, x, y) order in the doc comment
            // does not match positions.
            SqlDouble x0 = Tuples.GetDouble(DDValue.v1);
            SqlDouble x = Tuples.GetDouble(DDValue.v3);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull || x0.IsNull)
                throw new ArgumentException("Forecast: null value encountered - all terms must be non-null");
            // The target x must be the same on every row; the first row fixes it.
            if (N > 0 && x0.Value != NewX)
                throw new Exception(string.Format("Forecast: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, x0.Value));
            if (N == 0)
                NewX = x0.Value;
            N++;
            double xv = x.Value;
            double yv = y.Value;
            double dx = xv - Ex;
            Ex += dx / N;
            double dy = yv - Ey;
            Ey += dy / N;
            C += (yv - Ey) * dx;
            M2x += (xv - Ex) * dx;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(Forecast Group)
        {
            // Groups that saw no rows carry no target and are ignored in the consistency check.
            if (N > 0 && Group.N > 0 && NewX != Group.NewX)
                throw new Exception(string.Format("Forecast: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, Group.NewX));
            // An empty accumulator takes the other group's target before the early return.
            if (N == 0 && Group.N > 0)
                NewX = Group.NewX;
            if (Group.N == 0)
                return;
            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;
            C += Group.C + dx * dy * N * Group.N / (N + Group.N);
            // Same correction as for C with dy replaced by dx.
            M2x += Group.M2x + dx * dx * N * Group.N / (N + Group.N);
            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Forecast y value for the given x</returns>
        public SqlDouble Terminate()
        {
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
            {
                // Slope is co-moment over x squared deviation; all-equal x or a single point gives
                // M2x 0 and a NaN or infinite slope.
                double m = C / M2x;
                // The least-squares line passes through the means, so b follows from them; e.g.
                // means (2,5), m 2 gives b 1.
                double b = Ey - m * Ex;
                double y = b + m * NewX;
                return new SqlDouble(y);
            }
        }
    }

    /// <summary>
    /// Compute the standard error of a sale of y values.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Steyx
    {
        /// <summary>
        /// Field names refer to the accumulated roles, but Accumulate feeds v2 into the x sums and
        /// v1 into the y sums.
        /// </summary>
        double Ex; // average x value
        double Ey; // average y value
        double C; // covariance
        double M2x; // sum of squared deviations about the mean for the x value
        double M2y; // sum of squared deviations about the mean for the y value
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Ex = Ey = C = M2x = M2y = 0d;
            N = 0;
        }
		/// <summary>
        /// Accumulate a single (x,y) value into the aggregate
		/// </summary>
		/// <param name="DDValue.v1">y in (x,y)</param>
		/// <param name="DDValue.v2">x in (x,y)</param>
        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull)
                throw new Exception("Steyx: Null value encountered - all terms must be non-null");
            N++;
            double xv = x.Value;
            double yv = y.Value;
            // Here the value read as y is used as the regressor and the value read as x as the
            // response.
            double dx = yv - Ex;
            Ex += dx / N;
            double dy = xv - Ey;
            Ey += dy / N;
            C += (xv - Ey) * dx;
            M2x += (yv - Ex) * dx;
            M2y += (xv - Ey) * dy;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(Steyx Group)
        {
            if (Group.N == 0)
                return;
            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;
            C += Group.C + dx * dy * N * Group.N / (N + Group.N);
            M2x += Group.M2x + dx * dx * N * Group.N / (N + Group.N);
            M2y += Group.M2y + dy * dy * N * Group.N / (N + Group.N);
            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Standard error of the predicted y values</returns>
        public SqlDouble Terminate()
        {
            // The residual variance divides by N-2, so fewer than three points give null.
            if (N < 3)
            {
                return (SqlDouble.Null);
            }
            else
            {
                // Residual sum of squares is Syy - Sxy^2/Sxx; rounding can make it slightly
                // negative, giving NaN.
                double ret = Math.Sqrt((M2y - C * C / M2x) / (N - 2));
                return new SqlDouble(ret);
            }
        }
    }
}
