using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Predict exponential growth by using existing values to calculate y-values for a given set of new x-values
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Growth
    {
        /// <summary>
        /// A linear fit of ln(y) on x; Ey holds the mean of ln(y), not of y.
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
            SqlDouble x0 = Tuples.GetDouble(DDValue.v1);
            SqlDouble x = Tuples.GetDouble(DDValue.v3);
            // The second field is y and the third x, as in Forecast; the null message still names
            // Forecast.
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull || x0.IsNull)
                throw new ArgumentException("Forecast: null value encountered - all terms must be non-null");
            if (N > 0 && x0.Value != NewX)
                throw new Exception(string.Format("Growth: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, x0.Value));
            if (N == 0)
                NewX = x0.Value;
            N++;
            // Math.Log gives NaN for negative y and negative infinity for zero, which poison every
            // later sum.
            double xv = Math.Log(y.Value);
            double yv = x.Value;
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
        public void Merge(Growth Group)
        {
            // Empty groups carry no target, so they skip the constant check.
            if (N > 0 && Group.N > 0 && NewX != Group.NewX)
                throw new Exception(string.Format("Value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, Group.NewX));
            if (N == 0 && Group.N > 0)
                NewX = Group.NewX;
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
        /// <returns>Predicted y value for the given x on the exponential curve</returns>
        public SqlDouble Terminate()
        {
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
            {
                double m = C / M2x;
                double b = Ey - m * Ex;
                // Exponentiating the fitted line gives e^b * (e^m)^x; e.g. b 0, m ln 2, x 3 gives
                // 8.
                double y = Math.Exp(b + m * NewX);
                return new SqlDouble(y);
            }
        }
    }
}
