using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
using CSBoost;
using CSBoost.Distributions;

namespace SQLStatistics
{
    /// <summary>
    /// Statistic for test for independence in a multinomial experiment (the chi-squared test).
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public struct Chi2IndStat : IBinarySerialize
    {
        /// <summary>
        /// Counts accepted cells; it also serves as the required cell count, the divisor of the
        /// expected counts, and the number of serialized cells Read expects.
        /// </summary>
        private int count; // count on the number of rows read
        /// <summary>
        /// Grown from the largest indexes seen, implying a maxrow x maxcol table.
        /// </summary>
        private int maxrow, maxcol; // the dimensions of the table, given that the lowest number in either table is 1
        private List<cell> cells;  // a cell must be a structure, because we cannot define a structure array of variable size

        /// <summary>
        /// Initialize the algorithm
        /// </summary>
        public void Init()
        {
            count = 0;
            maxrow = 0;
            maxcol = 0;
            cells = new List<cell>();
        }

        /// <summary>
        /// Accumulate a single row of data
        /// </summary>
        /// <param name="DDValue">Row, Column, Value (3 fields, named v1,v2,v3)</param>
        public void Accumulate(tuple_3 DDValue)
        {
            SqlInt32 row = Tuples.GetInt(DDValue.v1);
            SqlInt32 column = Tuples.GetInt(DDValue.v2);
            SqlDouble value = Tuples.GetDouble(DDValue.v3);
            if (row.IsNull || column.IsNull || value.IsNull)
                throw new Exception("Chi2IndStat: Null value encountered - all terms must be non-null");
            if (row.Value <= 0 || column.Value <= 0)
                throw new Exception("Chi2IndStat: Row and column numbers must be > 0");
            // The check runs after the increment, so the row that crosses the limit is rejected;
            // the message carries the AvgDev prefix.
            if (++count > Constants.maxterms/2-1)
                throw new Exception(string.Format("AvgDev: Too many rows to process - maximum for this function as configured is {0:###,#}", Constants.maxterms / 2 - 1));
            if (row.Value > maxrow)
                maxrow = row.Value;
            if (column.Value > maxcol)
                maxcol = column.Value;
            // Each (row, column) pair must appear once so row and column totals count each
            // observation once.
            if (cells.Exists(p => p.row == row.Value && p.col == column.Value))
                throw new Exception(string.Format("Chi2IndStat: Duplicate cell encountered at ({0:G}, {1:G})", row.Value, column.Value));
            cells.Add(new cell(row.Value, column.Value, value.Value));
        }

        /// <summary>
        /// Merge two intermediate aggregates
        /// </summary>
        /// <param name="Group">Second intermediate aggregate</param>
        public void Merge(Chi2IndStat Group)
        {
            // Safe to add because a duplicate across groups throws below.
            count += Group.count;
            if (Group.maxrow > maxrow)
                maxrow = Group.maxrow;
            if (Group.maxcol > maxcol)
                maxcol = Group.maxcol;
            foreach (cell ce in Group.cells)
            {
                if (cells.Exists(delegate(cell p) { return p.row == ce.row && p.col == ce.col; }))
                    throw new Exception(string.Format("Chi2IndStat: Duplicate cell encountered at ({0:G}, {1:G})", ce.row, ce.col));
                cells.Add(ce);
            }
        }

        /// <summary>
        /// Return a result
        /// </summary>
        /// <returns>Chi-squared statistic</returns>
        public SqlDouble Terminate()
        {
            double T, Ti, ti, t, x2;
            T = 0d; // the chi-squared sum over all cells
            double N = 0d; // the grand total of all values
            foreach (cell ce in cells)
                N += ce.value;
            // With duplicates rejected and indexes at least 1, count equal to maxrow*maxcol means
            // every cell exists; 3x3 needs 9 rows.
            if (maxcol * maxrow != count)
                throw new Exception(string.Format("Chi2IndStat: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));
            for (int i = 1; i <= maxrow; i++)
            {
                Ti = 0d;
                for (int k = 1; k <= maxcol; k++)
                    Ti += cells.Find(p => p.row == i && p.col == k).value;
                for (int j = 1; j <= maxcol; j++)
                {
                    if (!cells.Exists(p => p.row == i && p.col == j))
                        throw new Exception(string.Format("Chi2IndStat: data missing for cell ({0:G}, {1:G})", i, j));
                    ti = 0d;
                    for (int k = 1; k <= maxrow; k++)
                        ti += cells.Find(p => p.row == k && p.col == j).value;
                    // Expected count divides the product of the row and column totals by the grand
                    // total of values.
                    t = Ti * ti / N;
                    double x = cells.Find(p => p.row == i && p.col == j).value;
                    // A zero expected value yields NaN or infinity rather than an exception.
                    x2 = (x - t) * (x - t) / t;
                    T += x2;
                }
            }
            // Returns the raw statistic; Chi2IndTest turns the same sum into a p-value.
            return new SqlDouble(T);            
        }

        /// <summary>
        /// Write the intermediate aggregate to serialized data
        /// </summary>
        /// <param name="w">Serialized writer</param>
        public void Write(BinaryWriter w)
        {
            // Layout must match Read: count, maxrow, maxcol, then a (row, col, value) triple per
            // cell.
            w.Write(count);
            w.Write(maxrow);
            w.Write(maxcol);
            foreach (cell ce in cells)
            {
                w.Write(ce.row);
                w.Write(ce.col);
                w.Write(ce.value);
            }
        }

        /// <summary>
        /// Read the intermediate aggregate from serialized data
        /// </summary>
        /// <param name="r">Serialized reader</param>
        public void Read(BinaryReader r)
        {
            cells = new List<cell>();
            count = r.ReadInt32();
            maxrow = r.ReadInt32();
            maxcol = r.ReadInt32();
            for (int i=0; i<count; i++)
            {
                cells.Add(new cell(r.ReadInt32(), r.ReadInt32(), r.ReadDouble()));
            }
        }

        // a cell consists of its row, column, and a value
        private struct cell
        {
            public int row;
            public int col;
            public double value;
            public cell(int r, int c, double v)
            {
                row = r;
                col = c;
                value = v;
            }
        }
    }
}
