using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// SQL user-defined aggregate for the covariance
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct CoVar
    {
        /// <summary>
        /// Running means and co-moment use the single-pass update, which stays accurate when values
        /// are large relative to their spread.
        /// </summary>
        double Ex; // average x value
        double Ey; // average y value
        double C; // covariance
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Ex = Ey = C = 0d;
            N = 0;
        }
		/// <summary>
        /// Accumulate a single (x,y) value into the aggregate
		/// </summary>
		/// <param name="DDValue.v1">y in (x,y)</param>
		/// <param name="DDValue.v2">x in (x,y)</param>
        public void Accumulate(tuple_2 DDValue)
        {
            // x reads v1 and y reads v2, but covariance is symmetric so the swap does not change
            // the result.
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull)
                throw new Exception("CoVar: Null value encountered - all terms must be non-null");
            N++;
            double dx = x.Value - Ex;
            // The x mean is updated before y, and C uses the updated y mean with the old x
            // deviation; this pairing yields the exact co-moment.
            Ex += dx / N;
            double dy = y.Value - Ey;
            Ey += dy / N;
            C += (y.Value - Ey) * dx;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(CoVar Group)
        {
            if (Group.N == 0)
                return;
            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;
            // Combines co-moments: C = C1 + C2 + dx*dy*n1*n2/(n1+n2); e.g. n1=n2=1, dx=2, dy=4
            // adds 4.
            C += Group.C + dx * dy * N * Group.N / (N + Group.N);
            // N is updated before the means so Group.N/N is the new group's weight.
            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Covariance of the x and y values</returns>
        public SqlDouble Terminate()
        {
            // Sample covariance divides by N-1, so a single point gives null rather than a
            // division by zero.
            if (N < 2)
            {
                return (SqlDouble.Null);
            }
            else
                return new SqlDouble(C / (N - 1));
        }
    }

    /// <summary>
    /// SQL user-defined aggregate for the population covariance
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct CoVarP
    {
        double Ex; // average x value
        double Ey; // average y value
        double C; // covariance
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Ex = Ey = C = 0d;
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
                throw new Exception("CoVarP: Null value encountered - all terms must be non-null");
            N++;
            double dx = x.Value - Ex;
            Ex += dx / N;
            double dy = y.Value - Ey;
            Ey += dy / N;
            C += (y.Value - Ey) * dx;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(CoVarP Group)
        {
            if (Group.N == 0)
                return;
            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;
            C += Group.C + dx * dy * N * Group.N / (N + Group.N);
            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Population covariance of the x and y values</returns>
        public SqlDouble Terminate()
        {
            // Population covariance divides by N, so one point gives 0.
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
                return new SqlDouble(C / N);
        }
    }

    /// <summary>
    /// SQL user-defined aggregate for the sum of squared deviations about the sample mean
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct DevSq
    {
        /// <summary>
        /// Welford's running mean and sum of squared deviations, avoiding large sums of squares.
        /// </summary>
        double mean; // mean
        double M2; // sum of squared deviations about the mean
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            mean = M2 = 0d;
            N = 0;
        }
        /// <summary>
        /// Accumulate a single value into the aggregate; null values are skipped
        /// </summary>
        /// <param name="value">x</param>
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                N++;
                double dx = value.Value - mean;
                mean += dx / N;
                // Uses the old deviation times the new deviation; e.g. values 1 then 3 give M2 =
                // 2*1 = 2.
                M2 += dx * (value.Value - mean);
            }
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(DevSq Group)
        {
            if (Group.N == 0)
                return;
            // Here N is updated first, so N - Group.N is this side's old count in the correction
            // term.
            N += Group.N;
            double dx = Group.mean - mean;
            mean += dx * ((double)Group.N / N);
            M2 += Group.M2 + dx * dx * (N - Group.N) * Group.N / N;
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Sum of squared deviations about the sample mean</returns>
        public SqlDouble Terminate()
        {
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
                return new SqlDouble(M2);
        }
    }
}
