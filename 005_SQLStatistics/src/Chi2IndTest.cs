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
    /// Test for independence in a multinomial experiment (the chi-squared test).
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public struct Chi2IndTest : IBinarySerialize
    {
        /// <summary>
        /// Counts accepted cells; Terminate also uses it as the required cell count, and Read
        /// uses it as the number of serialized cells.
        /// </summary>
        private int count; // count on the number of rows read
        /// <summary>
        /// Grown from the largest row and column seen, so an expected table of maxrow x maxcol
        /// cells is implied even if some indexes never appear.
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
                throw new Exception("Chi2IndTest: Null value encountered - all terms must be non-null");
            if (row.Value <= 0 || column.Value <= 0)
                throw new Exception("Chi2IndTest: Row and column numbers must be > 0");
            // The limit is checked before the cell is stored, so the row that crosses it is
            // rejected; the message text still carries the AvgDev prefix.
            if (++count > Constants.maxterms/2-1)
                throw new Exception(string.Format("AvgDev: Too many rows to process - maximum for this function as configured is {0:###,#}", Constants.maxterms / 2 - 1));
            if (row.Value > maxrow)
                maxrow = row.Value;
            if (column.Value > maxcol)
                maxcol = column.Value;
            // Duplicates are rejected because each (row, column) pair must map to exactly one
            // observed count for the marginal sums to be right.
            if (cells.Exists(p => p.row == row.Value && p.col == column.Value))
                throw new Exception(string.Format("Chi2IndTest: Duplicate cell encountered at ({0:G}, {1:G})", row.Value, column.Value));
            cells.Add(new cell(row.Value, column.Value, value.Value));
        }

        /// <summary>
        /// Merge two intermediate aggregates
        /// </summary>
        /// <param name="Group">Second intermediate aggregate</param>
        public void Merge(Chi2IndTest Group)
        {
            // Counts add because duplicates across the two groups throw below, so the merged count
            // equals the merged cell list length.
            count += Group.count;
            if (Group.maxrow > maxrow)
                maxrow = Group.maxrow;
            if (Group.maxcol > maxcol)
                maxcol = Group.maxcol;
            foreach (cell ce in Group.cells)
            {
                if (cells.Exists(delegate(cell p) { return p.row == ce.row && p.col == ce.col; }))
                    throw new Exception(string.Format("Chi2IndTest: Duplicate cell encountered at ({0:G}, {1:G})", ce.row, ce.col));
                cells.Add(ce);
            }
        }

        /// <summary>
        /// Return a result
        /// </summary>
        /// <returns>Chi-squared value</returns>
        public SqlDouble Terminate()
        {
            double T, Ti, ti, t, x2;
            T = 0d; // the chi-squared sum over all cells
            // Since duplicates are rejected and indexes start at 1, count equal to maxrow*maxcol
            // means every cell is present; a 2x3 table needs 6 rows.
            if (maxcol * maxrow != count)
                throw new Exception(string.Format("Chi2IndTest: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));
            double N = 0d; // the grand total of all cell values
            foreach (cell ce in cells)
                N += ce.value;
            for (int i = 1; i <= maxrow; i++)
            {
                Ti = 0d;
                for (int k = 1; k <= maxcol; k++)
                    Ti += cells.Find(p => p.row == i && p.col == k).value;
                for (int j = 1; j <= maxcol; j++)
                {
                    if (!cells.Exists(p => p.row == i && p.col == j))
                        throw new Exception(string.Format("Chi2IndTest: data missing for cell ({0:G}, {1:G})", i, j));
                    ti = 0d;
                    for (int k = 1; k <= maxrow; k++)
                        ti += cells.Find(p => p.row == k && p.col == j).value;
                    // Expected count is row total times column total divided by the grand total,
                    // the sum of all values; e.g. Ti 10, ti 12, total 40 gives 3.
                    t = Ti * ti / N;
                    double x = cells.Find(p => p.row == i && p.col == j).value;
                    // A zero expected value makes this term divide by zero, giving NaN or infinity
                    // rather than an exception.
                    x2 = (x - t) * (x - t) / t;
                    T += x2;
                }
            }
            int deg;
            // A 1 x n or n x 1 table falls back to n-1 degrees of freedom; a single cell has none
            // and is rejected.
            if (maxrow > 1 && maxcol > 1)
                deg = (maxrow-1)*(maxcol-1);
            else if (maxcol > 1 && maxrow == 1)
                deg = maxcol - 1;
            else if (maxrow > 1 && maxcol == 1)
                deg = maxrow - 1;
            else
                throw new Exception("Chi2IndTest: number of rows and/or number of columns must be > 1");
            // the degree of freedom is (number of rows in data table -1)(number of columns in data table -1)
            chisquared_distribution dist = new chisquared_distribution(deg);
            // The upper tail probability, so the result is a p-value, not the statistic itself.
            double ul = dist.cdfc(T);
            return new SqlDouble(ul);       
        }

        /// <summary>
        /// Write the intermediate aggregate to serialized data
        /// </summary>
        /// <param name="w">Serialized writer</param>
        public void Write(BinaryWriter w)
        {
            // Format is count, maxrow, maxcol, then one (int, int, double) triple per cell, 16
            // bytes each, which Read must mirror exactly.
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
            // Reads count triples, relying on count matching the list length written by Write.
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
