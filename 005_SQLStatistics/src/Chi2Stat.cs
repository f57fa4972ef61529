using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using CSBoost;
using CSBoost.Distributions;

namespace SQLStatistics
{
    /// <summary>
    /// Statistic value for test for independence in a multinomial experiment (the chi-squared test).
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct Chi2Stat
    {
        /// <summary>
        /// Running sum of (observed - expected)^2 / expected over all rows.
        /// </summary>
        private double total;
        private int count; // count on the number of rows read
        private int maxrow, maxcol; // the dimensions of the table, given that the lowest number in either table is 1

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            total = 0d;
            count = 0;
            maxrow = 0;
            maxcol = 0;
        }

        /// <summary>
        /// Accumulate a single row of data
        /// </summary>
        /// <param name="DDValue">Row, Column, Value, Expected value (4 fields, named v1,v2,v3, v4)</param>
        public void Accumulate(tuple_4 DDValue)
        {
            SqlInt32 row = Tuples.GetInt(DDValue.v1);
            SqlInt32 column = Tuples.GetInt(DDValue.v2);
            SqlDouble value = Tuples.GetDouble(DDValue.v3);
            SqlDouble evalue = Tuples.GetDouble(DDValue.v4);
            if (row.IsNull || column.IsNull || value.IsNull || evalue.IsNull)
                throw new Exception("Chi2Stat: Null value encountered - all terms must be non-null");
            if (row.Value <= 0 || column.Value <= 0)
                throw new Exception("Chi2Stat: Row and column numbers must be > 0");
            if (row.Value > maxrow)
                maxrow = row.Value;
            if (column.Value > maxcol)
                maxcol = column.Value;
            // Unlike the list-based aggregates, duplicates are not detected here, so the size
            // check in Terminate only compares counts.
            count++;
            double v, e;
            v = value.Value;
            e = evalue.Value;
            double x2 = v - e;
            // An expected value of zero makes this term infinite or NaN; e.g. v 8, e 5 adds 9/5 =
            // 1.8.
            total += x2 * x2 / e;
        }

        /// <summary>
        /// Merge two intermediate aggregates
        /// </summary>
        /// <param name="Group">Second intermediate aggregate</param>
        public void Merge(Chi2Stat Group)
        {
            total += Group.total;
            count += Group.count;
            if (Group.maxrow > maxrow)
                maxrow = Group.maxrow;
            if (Group.maxcol > maxcol)
                maxcol = Group.maxcol;
        }

        /// <summary>
        /// Return a result
        /// </summary>
        /// <returns>Chi-squared statistic</returns>
        public SqlDouble Terminate()
        {
            // Requires exactly one row per cell of the maxrow x maxcol table implied by the
            // largest indexes seen.
            if (maxcol * maxrow != count)
                throw new Exception(string.Format("Chi2Stat: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));
            return new SqlDouble(total);
        }
    }
}
