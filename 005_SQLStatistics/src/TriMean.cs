using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.IO;

// Until we can guarantee maximum table sizes and find a way to access the size of the aggregate
// We cannot pre-reserve memory for it

namespace SQLStatistics
{
    /// <summary>
    /// Values round-trip through Write/Read within 8000 bytes: a 4-byte count plus 8 bytes per
    /// value.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public struct TriMean : IBinarySerialize
    {
        private List<double> theNumbers;

        public void Init()
        {
            theNumbers = new List<double>();
        }

        public void Accumulate(SqlDouble value)
        {
            // Accumulator semantics: ignore nulls

            if (!value.IsNull)
            {
                if (theNumbers.Count >= Constants.maxterms) { throw new System.Exception(string.Format("TriMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms)); }
                theNumbers.Add(value.Value);
            }
        }

        public void Merge(TriMean Group)
        {
            // Note that this code benefits because there is no upper or lower limit
            // on the total number of input rows as a whole, just on the number
            // in each aggregation group
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) { throw new System.Exception(string.Format("TriMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms)); }
            theNumbers.AddRange(Group.theNumbers);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if there were no non-null values - we have to remember there might be >0 rows but these could all be null, in which case we return a null
            if (theNumbers.Count == 0) { return SqlDouble.Null; }

            // Sorting is required before the quartile and median indices below are used.
            theNumbers.Sort();
            int N = theNumbers.Count;

            // Note that we count from 0 in C# - so have to reflect that in our code by
            // subtracting 1 from these indices

            double pos_0p25 = 0.25 * (N + 1);
            double pos_0p75 = 0.75 * (N + 1);

            // Integer part
            int i0p25 = (int)pos_0p25;
            int i0p75 = (int)pos_0p75;
            // Fractional part
            pos_0p25 -= i0p25;
            pos_0p75 -= i0p75;

            // The same interpolated quartiles as InterQuartileRange. The clamps keep small N in
            // range.
            double q25 = (1.0 - pos_0p25)*theNumbers[Math.Max(i0p25 - 1, 0)] + pos_0p25*theNumbers[Math.Min(i0p25, N - 1)];
            double q75 = (1.0 - pos_0p75)*theNumbers[Math.Max(i0p75 - 1, 0)] + pos_0p75*theNumbers[Math.Min(i0p75, N - 1)];

            double median;

            // If N is odd then the median is the middle item, otherwise the average of the two middle items
            if (N%2 == 1) { median = theNumbers[N/2]; }
            else { median = (theNumbers[N/2 - 1] + theNumbers[N/2])/2; }

            // The trimean weights the median twice. For example, quartiles 2 and 6 with median 3
            // give (2 + 6 + 6) / 4 = 3.5.
            double trimean = (q25 + q75 + 2*median)/4;

            return new SqlDouble(trimean);
        }

        /// <summary>
        /// Read must mirror this layout: an Int32 count followed by the doubles in order.
        /// </summary>
        public void Write(System.IO.BinaryWriter w)
        {
            w.Write(theNumbers.Count);
            foreach (double x in theNumbers) { double val = x; w.Write(val); }
        }

        public void Read(System.IO.BinaryReader r)
        {
            theNumbers = new List<double>();
            int N = r.ReadInt32();
            for (int i = 0; i < N; ++i) theNumbers.Add(r.ReadDouble());
        }
    }
}
