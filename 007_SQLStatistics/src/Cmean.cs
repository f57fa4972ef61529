/*
 * Implements SQL Server CLR user-defined aggregates for alternative averages. Geometric and
 * harmonic means are kept as running sums, while the interquartile mean, interquartile range,
 * trimean and truncated mean store every non-null value in a list. The summing aggregates use
 * Format.Native, so SQL Server serializes their fields itself. The list-based ones use
 * Format.UserDefined with Write and Read, which must handle the same fields in the same order. The
 * list-based aggregates cap their row count at Constants.maxterms in both Accumulate and Merge,
 * and sort the list once in Terminate before picking quartile positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Data.Sql;

namespace SQLStatistics
{
#pragma warning disable 660,661


    /// <summary>
    /// Geometric mean computed as exp of the mean of natural logs, which avoids overflow from
    /// multiplying many values. Example: 2 and 8 give (ln 2 + ln 8) / 2 = ln 4, so the result is 4.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct GeometricMean
    {
        private double total;
        private Int64 count;

        // initialise yourself
        public void Init()
        {
            total = 0;
            count = 0;
        }

        // accumulate a new term
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                // Logarithms need positive input, so zero or negative values throw rather than
                // being skipped.
                if (value.Value <= 0) throw new ArgumentException(String.Format("Geometric Mean: input values must all be > 0 (got {0:G}).", value.Value));
                total += Math.Log(value.Value);
                count++;
            }
        }

        // merge with another item
        public void Merge(GeometricMean Group)
        {
            // Log sums and counts simply add, so merging partial states is exact.
            total += Group.total;
            count += Group.count;
        }

        // return the result
        public SqlDouble Terminate()
        {
            // Only all-null input or no rows gives SQL NULL.
            if (count == 0) return SqlDouble.Null;
            return new SqlDouble(Math.Exp(total / count));
        }
    }

    /// <summary>
    /// Harmonic mean computed as count divided by the sum of reciprocals. Example: 1 and 3 give 2 /
    /// (1 + 1/3) = 1.5.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct HarmonicMean
    {
        private double total;
        private Int64 count;

        // initialise yourself
        public void Init()
        {
            total = 0;
            count = 0;
        }

        // accumulate a new term
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                if (value.Value <= 0) throw new ArgumentException(String.Format("Harmonic Mean: input values must all be > 0 (got {0:G}).", value.Value));
                total += 1.0 / value.Value;
                count++;
            }
        }

        // merge with another item
        public void Merge(HarmonicMean Group)
        {
            total += Group.total;
            count += Group.count;
        }

        // return the result
        public SqlDouble Terminate()
        {
            if (count == 0) return SqlDouble.Null;
            return new SqlDouble(count / total);
        }
    }

    /// <summary>
    /// Mean of the middle half of the sorted values, with fractional weights at the quartile
    /// boundaries. MaxByteSize -1 lifts the size limit on the serialized list.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct InterQuartileMean : IBinarySerialize
    {
        private System.Collections.Generic.List<double> theNumbers;

        // initialise yourself
        public void Init()
        {
            theNumbers = new System.Collections.Generic.List<double>();
        }

        // accumulate a new term
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                // The cap keeps the in-memory list and its serialized form bounded.
                if (theNumbers.Count >= Constants.maxterms) throw new Exception(String.Format("InterQuartileMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
                theNumbers.Add(value.Value);
            }
        }

        // merge with another item
        public void Merge(InterQuartileMean Group)
        {
            // The combined size is checked before appending, so a merge never leaves a list over
            // the cap.
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) throw new Exception(String.Format("InterQuartileMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
            theNumbers.AddRange(Group.theNumbers);
        }

        // return the result
        public SqlDouble Terminate()
        {
            if (theNumbers.Count == 0) return SqlDouble.Null;
            // Sorting is needed because values arrive, and Merge appends lists, in no particular
            // order.
            theNumbers.Sort();
            int nnn = theNumbers.Count;
            // Quartile positions are 1-based: (n + 1)/4 and 3(n + 1)/4. Whole positions from the
            // ceiling of the lower to the floor of the upper count with weight 1. For n = 8 the
            // positions are 2.25 and 6.75, so positions 3 to 6 (indices 2 to 5) count fully.
            double idexer = (nnn + 1) * 0.25;
            double iuper = (nnn + 1) * 0.75;
            int i = (int)Math.Ceiling(idexer);
            int j = (int)Math.Floor(iuper);
            double r = 0;
            int ct = 0;
            for (int k = i - 1; k < j; k++)
            {
                r += theNumbers[k];
                ct++;
            }
            // Adds fractional weights for the values just outside the whole range. For n = 8 that
            // is 0.75 times index 1 and 0.75 times index 6.
            // A position outside 1..n (small n) takes the nearest end value.
            r += (i - idexer) * theNumbers[Math.Max(i - 2, 0)] + (iuper - j) * theNumbers[Math.Min(j, nnn - 1)];
            // The divisor is the total weight used: 4 + 0.75 + 0.75 = 5.5 for n = 8. For n = 1 it
            // is 1 + 0.5 + 0.5 = 2, and the result is the single value.
            r /= ct + i - idexer + iuper - j;
            return new SqlDouble(r);
        }

        /// <summary>
        /// Writes the count first, then each value, which is the layout Read expects.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            w.Write(theNumbers.Count);
            foreach (double cursor in theNumbers) w.Write(cursor);
        }

        // Read in the contents of the array in the correct order.
        public void Read(BinaryReader r)
        {
            theNumbers = new System.Collections.Generic.List<double>();
            int i = r.ReadInt32();
            for (int j = 0; j < i; j++)
                theNumbers.Add(r.ReadDouble());
        }
    }

    /// <summary>
    /// Interquartile range Q3 - Q1, using quartiles interpolated linearly at 1-based positions (n +
    /// 1)/4 and 3(n + 1)/4.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct InterQuartileRange : IBinarySerialize
    {
        private System.Collections.Generic.List<double> theNumbers;

        // initialise yourself
        public void Init()
        {
            theNumbers = new System.Collections.Generic.List<double>();
        }

        // accumulate a new term
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                if (theNumbers.Count >= Constants.maxterms) throw new Exception(String.Format("InterQuartileRange: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
                theNumbers.Add(value.Value);
            }
        }

        // merge with another item
        public void Merge(InterQuartileRange Group)
        {
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) throw new Exception(String.Format("InterQuartileRange: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
            theNumbers.AddRange(Group.theNumbers);
        }

        // return the result
        public SqlDouble Terminate()
        {
            if (theNumbers.Count == 0) return SqlDouble.Null;
            theNumbers.Sort();
            int nnn = theNumbers.Count;
            double idexer = 0.25 * (nnn + 1);
            double iuper = 0.75 * (nnn + 1);
            // i and j are the whole parts of the positions; idexer and iuper are then reduced to
            // their fractional parts, which serve as interpolation weights.
            int i = (int)idexer;
            int j = (int)iuper;
            idexer -= i;
            iuper -= j;
            // A position outside 1..n (small n) takes the nearest end value.
            double q1 = theNumbers[Math.Max(i - 1, 0)] * (1 - idexer) + theNumbers[Math.Min(i, nnn - 1)] * idexer;
            // Example for n = 8, with 0-based indices: Q1 = 0.75 * x[1] + 0.25 * x[2] and Q3 =
            // 0.25 * x[5] + 0.75 * x[6]. For any n >= 1 the upper position is at least 1.5, so j -
            // 1 stays in range.
            double q3 = theNumbers[j - 1] * (1 - iuper) + theNumbers[Math.Min(j, nnn - 1)] * iuper;
            return new SqlDouble(q3 - q1);
        }

        public void Write(BinaryWriter w)
        {
            w.Write(theNumbers.Count);
            foreach (double cursor in theNumbers) w.Write(cursor);
        }

        // Read in the contents of the array in the correct order.
        public void Read(BinaryReader r)
        {
            theNumbers = new System.Collections.Generic.List<double>();
            int i = r.ReadInt32();
            for (int j = 0; j < i; j++)
                theNumbers.Add(r.ReadDouble());
        }
    }

    /// <summary>
    /// Trimean (Q1 + 2 * median + Q3) / 4, with quartiles interpolated the same way as in
    /// InterQuartileRange.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct TriMean : IBinarySerialize
    {
        private System.Collections.Generic.List<double> theNumbers;

        // initialise yourself
        public void Init()
        {
            theNumbers = new System.Collections.Generic.List<double>();
        }

        // accumulate a new term
        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                if (theNumbers.Count >= Constants.maxterms) throw new Exception(String.Format("TriMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
                theNumbers.Add(value.Value);
            }
        }

        // merge with another item
        public void Merge(TriMean Group)
        {
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) throw new Exception(String.Format("TriMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
            theNumbers.AddRange(Group.theNumbers);
        }

        // return the result
        public SqlDouble Terminate()
        {
            if (theNumbers.Count == 0) return SqlDouble.Null;
            theNumbers.Sort();
            int nnn = theNumbers.Count;
            double idexer = 0.25 * (nnn + 1);
            double iuper = 0.75 * (nnn + 1);
            int i = (int)idexer;
            int j = (int)iuper;
            idexer -= i;
            iuper -= j;
            // A position outside 1..n (small n) takes the nearest end value.
            double q1 = theNumbers[Math.Max(i - 1, 0)] * (1 - idexer) + theNumbers[Math.Min(i, nnn - 1)] * idexer;
            double q3 = theNumbers[j - 1] * (1 - iuper) + theNumbers[Math.Min(j, nnn - 1)] * iuper;
            double m2;
            // Odd n takes the middle element; even n averages the two middle ones, for example
            // indices 1 and 2 for n = 4.
            if ((1 & nnn) == 1) m2 = theNumbers[nnn / 2];
            else m2 = (theNumbers[nnn / 2 - 1] + theNumbers[nnn / 2]) / 2;
            double r = (q1 + q3 + 2 * m2) / 4;
            return new SqlDouble(r);
        }

        public void Write(BinaryWriter w)
        {
            w.Write(theNumbers.Count);
            foreach (double cursor in theNumbers) w.Write(cursor);
        }

        // Read in the contents of the array in the correct order.
        public void Read(BinaryReader r)
        {
            theNumbers = new System.Collections.Generic.List<double>();
            int i = r.ReadInt32();
            for (int j = 0; j < i; j++)
                theNumbers.Add(r.ReadDouble());
        }
    }

    /// <summary>
    /// Mean after dropping a fixed percentage of the sorted values from each end. Unlike the other
    /// aggregates here, a null data or discard value throws instead of being skipped.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = -1)]
    public struct TruncatedMean : IBinarySerialize
    {
        private List<double> theNumbers;
        /// <summary>
        /// -1 marks the percentage as unset until the first row or merged group supplies it.
        /// </summary>
        private double discardpc;

        // initialise yourself
        public void Init()
        {
            theNumbers = new List<double>();
            discardpc = -1;
        }

        // accumulate a new term
        public void Accumulate(SqlDouble data, SqlDouble discard)
        {
            if (data.IsNull || discard.IsNull) throw new Exception("TruncatedMean: null value encountered - all values must be non-null");
            if (theNumbers.Count >= Constants.maxterms) throw new Exception(String.Format("TruncatedMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
            if (discardpc == -1)
            {
                // Because the percentage is below 50, fewer than half of the values are dropped
                // from each side, so at least one value is always left to average.
                if (discard < 0 || discard >= 50) throw new ArgumentException(String.Format("TruncatedMean: the requested discard percentage per side of {0:#}% is outside the supported range. It should be >= 0% and < 50%.", discard));
                discardpc = (double)discard;
            }
            else
            {
                if (discardpc != discard) throw new ArgumentException(String.Format("Truncated Mean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.", discardpc, discard));
            }
            theNumbers.Add((double)data);
        }

        // merge with another item
        public void Merge(TruncatedMean Group)
        {
            if (theNumbers.Count + Group.theNumbers.Count > Constants.maxterms) throw new Exception(String.Format("TruncatedMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
            // A group still at -1 saw no rows and so does not conflict.
            if (discardpc == -1) discardpc = Group.discardpc;
            else if (Group.discardpc != -1 && Group.discardpc != discardpc) throw new ArgumentException(String.Format("TruncatedMean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.", discardpc, Group.discardpc));
            theNumbers.AddRange(Group.theNumbers);
     }

        // return the result
        public SqlDouble Terminate()
        {
            if (theNumbers.Count == 0) return SqlDouble.Null;
            theNumbers.Sort();
            int nnn = theNumbers.Count;
            // The number of sorted values dropped from each end. For n = 20 and discard 10,
            // 20*10/100 = 2, so two are dropped from each end.
            int discardterms = (int)Math.Floor(nnn * discardpc / 100);
            double result = 0;
            int ctr = 0;
            for (int j = discardterms; j < nnn - discardterms; j++)
            {
                result += theNumbers[j];
                ctr++;
            }
            // ctr is at least 1 whenever n > 0, because discardterms is below n / 2.
            result /= ctr;
            return new SqlDouble(result);
        }

        // Write out the contents of the array in the correct order.

        public void Write(System.IO.BinaryWriter w)
        {
            // Writes the percentage first, then the count and the values; Read restores them in
            // this order.
            w.Write(discardpc);
            w.Write(theNumbers.Count);
            foreach (double cursor in theNumbers) w.Write(cursor);
        }

        // Read in the contents of the array in the correct order.
        public void Read(System.IO.BinaryReader r)
        {
            theNumbers = new List<double>();
            discardpc = r.ReadDouble();
            int nnn = r.ReadInt32();
            for (int j = 0; j < nnn; j++) theNumbers.Add(r.ReadDouble());
        }
    }

#pragma warning restore 660,661
}
