using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// SQL user-defined aggregate for the Pearson product-moment correlation coefficient
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Pearson
    {
        /// <summary>
        /// Raw power sums are kept so Merge is a plain addition of every field.
        /// </summary>
        double Sxy; // sum of product of corresponding x and y
        double Sx; // sum of x
        double Sy; // sum of y
        double Sx2; // sum of x squared
        double Sy2; // sum of y squared
        long N; // count of data points

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            Sxy = Sx = Sy = Sx2 = Sy2 = 0d;
            N = 0;
        }
		/// <summary>
        /// Accumulate a single (x,y) value into the aggregate
		/// </summary>
		/// <param name="DDValue.v1">y in (x,y)</param>
		/// <param name="DDValue.v2">x in (x,y)</param>
        public void Accumulate(tuple_2 DDValue)
        {
            // The first argument is y and the second x, the reverse of the usual (x, y) order.
            SqlDouble y = Tuples.GetDouble(DDValue.v1);
            SqlDouble x = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull)
                throw new Exception("Pearson: Null value encountered - all terms must be non-null");
            Sx += x.Value;
            Sy += y.Value;
            Sxy += x.Value * y.Value;
            Sx2 += x.Value * x.Value;
            Sy2 += y.Value * y.Value;
            N++;
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(Pearson Group)
        {
            Sx += Group.Sx;
            Sy += Group.Sy;
            Sxy += Group.Sxy;
            Sx2 += Group.Sx2;
            Sy2 += Group.Sy2;
            N += Group.N;
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>Pearson correlation coefficient</returns>
        public SqlDouble Terminate()
        {
            if (N == 0)
            {
                return (SqlDouble.Null);
            }
            else
            {
                // Computational form of sqrt(Sxx*Syy); constant x or y makes this zero and the
                // result NaN or infinity, and with large sums the subtraction can lose precision.
                double VAR1 = Math.Sqrt((Sx2 - ((Sx * Sx) / N)) * (Sy2 - ((Sy * Sy) / N)));
                // Sxy - Sx*Sy/N is N times the covariance; e.g. points (1,2),(2,4) give 10 - 3*6/2
                // = 1.
                double VAR2 = Sxy - ((Sx * Sy) / N);
                return new SqlDouble(VAR2 / VAR1);
            }
        }
    }

    /// <summary>
    /// SQL user-defined aggregate for the square of the Pearson product-moment correlation coefficient
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct RSQ
    {
        Pearson p;

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            p.Init();
        }
		/// <summary>
        /// Accumulate a single (x,y) value into the aggregate
		/// </summary>
		/// <param name="DDValue.v1">y in (x,y)</param>
		/// <param name="DDValue.v2">x in (x,y)</param>
        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble y = Tuples.GetDouble(DDValue.v1);
            SqlDouble x = Tuples.GetDouble(DDValue.v2);
            if (x.IsNull || y.IsNull)
                throw new Exception("RSQ: Null value encountered - all terms must be non-null");
            // Passed as (y, x) to keep the argument order Pearson expects.
            p.Accumulate(new tuple_2(y,x));
        }
        /// <summary>
        /// Merge another aggregate into this one
        /// </summary>
        /// <param name="Group">Aggregate to merge into this one</param>
        public void Merge(RSQ Group)
        {
            p.Merge(Group.p);
        }
        /// <summary>
        /// Compute and return a result
        /// </summary>
        /// <returns>square of Pearson correlation coefficient</returns>
        public SqlDouble Terminate()
        {
            SqlDouble s = p.Terminate();
            // Null from an empty group is passed through unsquared.
            if (s.IsNull)
                return s;
            else
                return new SqlDouble(s.Value * s.Value);
        }
    }
}
