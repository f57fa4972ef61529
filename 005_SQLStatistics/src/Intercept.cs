using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Calculate the point at which a line will intersect the y-axis by using existing x-values and y-values.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Intercept
    {
        double Ex; // average x value
        double Ey; // average y value
        double C; // covariance
        double M2x; // sum of squared deviations about the mean for the x value
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Ex = Ey = C = M2x = 0d;
            N = 0;
        }
		/// <summary>
        /// Accumulate a single (x,y) value into the aggregate
		/// </summary>
		/// <param name="DDValue.v1">y in (x,y)</param>
		/// <param name="DDValue.v2">x in (x,y)</param>
        public void Accumulate(tuple_2 DDValue)
        {
            // v2 feeds the x sums and v1 the y sums, so the first argument is the response.
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull)
                throw new Exception("Intercept: Null value encountered - all terms must be non-null");
            double xv = x.Value;
            double yv = y.Value;
            N++;
            double dx = yv - Ex;
            Ex += dx / N;
            double dy = xv - Ey;
            Ey += dy / N;
            C += (xv - Ey) * dx;
            M2x += (yv - Ex) * dx;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(Intercept Group)
        {
            if (Group.N == 0)
                return;
            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;
            C += Group.C + dx * dy * N * Group.N / (N + Group.N);
            M2x += Group.M2x + dx * dx * N * Group.N / (N + Group.N);
            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Intercept of the regression line with the y-axis</returns>
        public SqlDouble Terminate()
        {
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
            {
                // Slope from co-moment and x squared deviation; identical x values give a zero
                // divisor and a NaN or infinite result.
                double m = C / M2x;
                // The intercept is where the line through the means, with slope m, meets x = 0.
                double b = Ey - m * Ex;
                return new SqlDouble(b);
            }
        }
    }
}
