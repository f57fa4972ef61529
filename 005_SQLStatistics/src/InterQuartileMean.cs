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
    /// With UserDefined format, all values must round-trip through Write/Read within 8000 bytes.
    /// That is 4 bytes for the count plus 8 per value, so at most 999 values.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
    public struct InterQuartileMean : IBinarySerialize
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
                // maxterms caps a single group's list. Merge enforces the same cap on the combined
                // list.
                if (theNumbers.Count >= Constants.maxterms) { throw new System.Exception(string.Format("InterQuartileMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms)); }
                theNumbers.Add(value.Value);
            }
        }

        public void Merge(InterQuartileMean Group)
        {
            // Note that this code benefits because there is no upper or lower limit
            // on the total number of input rows as a whole, just on the number
            // in each aggregation group
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) { throw new System.Exception(string.Format("InterQuartileMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms)); }
            theNumbers.AddRange(Group.theNumbers);
        }

        public SqlDouble Terminate()
        {
            // Returns a null if there were no non-null values - we have to remember there might be >0 rows but these could all be null, in which case we return a null
            if (theNumbers.Count == 0) { return SqlDouble.Null; }

            // Positions below are 1-based ranks on the sorted list, hence the index minus 1.
            theNumbers.Sort();
            int N = theNumbers.Count;

            // Note that we count from 0 in C# - so have to reflect that in our code by
            // subtracting 1 from these indices

            // Position of lower quartile
            double pos_0p25 = (((double)N) + 1.0)*0.25;
            double pos_0p75 = (((double)N) + 1.0)*0.75;

            // Ceiling = smallest integer not less than x
            int imin = (int)Math.Ceiling(pos_0p25);
            // For example, N = 8 gives positions 2.25 and 6.75, so ranks 3 to 6 are taken at full
            // weight.
            int imax = (int)Math.Floor(pos_0p75);

            double total = 0.0;
            int count = 0;

            // The interquartile mean includes data partially between quartiles, so
            // we need to include some data with less than weight 1

            for (int i = imin - 1; i < imax; ++i)
            {
                total += theNumbers[i];
                ++count;
            }

            // The visible bit of the transmit curve (because the IQR is not an integer number of points!
            total += (imin - pos_0p25)*theNumbers[Math.Max(imin - 2, 0)];
            total += (pos_0p75 - imax)*theNumbers[Math.Min(imax, N - 1)];

            // Weighted average
            total /= (count + imin - pos_0p25 + pos_0p75 - imax);

            return new SqlDouble(total);
        }

        /// <summary>
        /// Read must consume exactly what this writes: an Int32 count, then that many doubles in
        /// list order.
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
