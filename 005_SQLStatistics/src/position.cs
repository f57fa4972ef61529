/*
 * Implements SQL Server CLR user-defined aggregates for order statistics: trimmed mean, inclusive
 * and exclusive quartiles, median, mid-range, binned mode, inclusive and exclusive percentiles,
 * and percentile rank. Each struct follows the aggregate contract. Init resets state, Accumulate
 * takes one row, Merge folds in another partial aggregate, and Terminate returns the result. Most
 * of them buffer every value in a list capped by Constants.maxterms, sort it in Terminate, and
 * serialize it through Write and Read with a count-prefixed layout that both methods must keep in
 * the same order. MidRange and PercentileRankInc hold only fixed-size fields and use native
 * serialization instead. Per-row parameters such as the quartile, percentile, discard percentage
 * or bar width arrive packed in tuple types. The first row fixes each parameter, a sentinel marks
 * it as not yet set, and every later row or merged group must match it.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Server;
using System.IO;
using System.Collections.Generic;

using tuple_2   = Tuples.tuple_2;
using tuple_3   = Tuples.tuple_3;
using tuple_4   = Tuples.tuple_4;
using tuple_9   = Tuples.tuple_9;
using tuple_13  = Tuples.tuple_13;

namespace SQLStatistics
{

    /// <summary>
    /// Computes the mean after dropping a fixed percentage of the sorted values from each end. Each
    /// row supplies a value and the discard percentage. The value list is the whole state, so its
    /// serialized size must fit within MaxByteSize.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct TruncatedMean : IBinarySerialize
{
    /// <summary>
    /// Every accepted value, unsorted until Terminate. Its length is capped at Constants.maxterms
    /// by both Accumulate and Merge.
    /// </summary>
    private List<Double>   theNumbers;
    /// <summary>
    /// Percentage dropped from each end. Constants.dNegativeOne marks that no row has set it yet.
    /// </summary>
    private Double         discardpc;
    
    public void Init()
    {
        theNumbers          = new List<Double>();
        discardpc           = Constants.dNegativeOne;
	}
	
    public void Accumulate (tuple_2 DDValue)
    {
        // Both tuple members are read as SqlDouble, so a missing value shows up as IsNull and is
        // rejected just below.
        SqlDouble value     = Tuples.GetDouble (DDValue.v1);
        SqlDouble disc      = Tuples.GetDouble (DDValue.v2);

        if (value.IsNull || disc.IsNull)
            throw (new Exception ("TruncatedMean: null value encountered - all values must be non-null"));

        // The check runs before the Add, so the list never holds more than Constants.maxterms
        // values.
        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("TruncatedMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", 
                                                   Constants.maxterms)));

        // Only the first row is range-checked, for at least 0 and below 50. Later rows only have
        // to equal the stored value.
        if (discardpc == Constants.dNegativeOne)
        {
            if (disc < 0.0 || disc >= 50.0 || disc.IsNull)
                throw (new ArgumentException (string.Format ("TruncatedMean: the requested discard percentage per side of {0:#}% is outside the supported range. It should be >= 0% and < 50%.", 
                                                              disc)));

            this.discardpc  = disc.Value;
        }
        else if (discardpc != disc)
            throw (new ArgumentException (string.Format ("Truncated Mean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.", 
                                                         discardpc, disc)));

        theNumbers.Add (value.Value);
    }
    
    /// <summary>
    /// The combined size check uses &gt; rather than &gt;=, so a merged list may hold exactly
    /// Constants.maxterms values, the same bound Accumulate keeps.
    /// </summary>
    public void Merge (TruncatedMean Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("TruncatedMean: too many rows - the maximum permitted rowcount is {0:#,###}.", 
                                                    Constants.maxterms)));

        // A group that saw no rows still carries the sentinel. An unset receiver simply adopts the
        // group's value, whether set or not, and the mismatch test runs only when both sides are
        // set.
        if (this.discardpc == Constants.dNegativeOne)
            this.discardpc  = Group.discardpc;

        else if (Group.discardpc != Constants.dNegativeOne && Group.discardpc != this.discardpc)
            throw (new ArgumentException (string.Format ("TruncatedMean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.", 
                                                         discardpc, Group.discardpc)));

        // Append order does not matter, because Terminate sorts before trimming.
        this.theNumbers.AddRange (Group.theNumbers);
    }

    /// <summary>
    /// Returns null when there are no rows. Otherwise it sorts, skips truncnum values at each end
    /// and averages the rest.
    /// </summary>
    public SqlDouble Terminate ()
    {
        Int32   count       = theNumbers.Count;
        Double  mean        = 0.0;

        if (count == 0) return SqlDouble.Null;

        // Sorting in place is what makes the first and last truncnum entries the smallest and
        // largest values.
        theNumbers.Sort();

        // For example, count 20 and discardpc 10 give floor(200 / 100) = 2, so two values are
        // dropped from each end and 16 are averaged. Because discardpc is below 50, truncnum stays
        // below count / 2, so at least one value is always averaged.
        Int32 truncnum      = (Int32) Math.Floor ((count * discardpc) / 100.0);

        Int32 numused       = 0;

        for (Int32 i = truncnum; i < count - truncnum; i ++)
        {
            mean    += theNumbers[i];
            numused ++;
        }

        // numused is count minus twice truncnum, and by the note above it is at least one, so this
        // division is defined whenever count is positive.
        mean    /= numused;


        return new SqlDouble (mean);
    }

    /// <summary>
    /// Layout is discardpc, then the count as an Int32, then each value as a Double, which comes to
    /// 12 + 8 × count bytes and must stay within the 8000-byte MaxByteSize. Read must consume the
    /// fields in this same order.
    /// </summary>
    public void Write (BinaryWriter w)
    {
        w.Write (this.discardpc);
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    /// <summary>
    /// A fresh list is built, so nothing held before deserialization is mixed into the restored
    /// values.
    /// </summary>
    public void Read (BinaryReader r)
    {
        this.theNumbers = new List<double>();

        discardpc       = r.ReadDouble();
        Int32 count     = r.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (r.ReadDouble());
    }
}


/// <summary>
/// This aggregate calculates a specified quartile using Excel's QUARTILE.INC formula. In this case
/// Excel uses a set of linear interpolation formulae to calculate lower, upper, and median quartiles, and the 0, 100 and 50 percentile values.
/// </summary>

    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct QuartileInc : IBinarySerialize
{
    /// <summary>
    /// Every accepted value, sorted only in Terminate.
    /// </summary>
    private List<Double>   theNumbers;
    /// <summary>
    /// Quartile code between 0 and 4, taken from the first row. The value 255 lies outside that
    /// range and marks that no row has set it yet.
    /// </summary>
    private Byte           quartile;
    
    public void Init           ()
    {
        theNumbers          = new List<Double>();
        quartile            = 255;
	}
	
    public void Accumulate     (tuple_2  DDValue)
    {
        SqlDouble    dbl    = Tuples.GetDouble (DDValue.v1);
        // The second tuple member is read as an integer quartile code, not a double.
        SqlInt32     q      = Tuples.GetInt (DDValue.v2);

        if (q.IsNull || dbl.IsNull)
            throw (new ArgumentException ("QuartileInc: null value encountered - all values must be non-null"));

        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("QuartileInc: too many rows - maximum permitted row count as configured is {0:#,###}.", 
                                                Constants.maxterms)));

        // The value is appended before the code is validated. An invalid code throws, which ends
        // the aggregation anyway.
        theNumbers.Add (dbl.Value);
        
        // The first row adopts the code and returns, skipping the range and consistency checks
        // that follow.
        if (this.quartile == 255 && q.Value >= 0 && q.Value <= 4)
        {
            this.quartile   = (Byte) q.Value;
            return;
        }
        else if (q.Value < 0 || q.Value > 4)
            throw (new ArgumentOutOfRangeException ("QuartileInc: specified quartile must be between 0 and 4"));

        else if (q.Value != this.quartile)
            throw (new ArgumentException (string.Format ("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).", 
                                                          quartile, q.Value)));
    }
    
    /// <summary>
    /// A group code of 255 means the group saw no rows, so it imposes nothing. Otherwise an unset
    /// receiver adopts the group's code, and two set codes must be equal.
    /// </summary>
    public void Merge          (QuartileInc Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("QuartileInc: too many rows - maximum permitted row count is {0:#,###}.", 
                                                Constants.maxterms)));

        if (Group.quartile != 255 && this.quartile == 255)
            this.quartile   = Group.quartile;

        else if (Group.quartile != 255 && this.quartile != 255 && Group.quartile != this.quartile)
            throw (new ArgumentException (string.Format ("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).", 
                                                          quartile, Group.quartile)));

        this.theNumbers.AddRange (Group.theNumbers);
    }

    public SqlDouble Terminate ()
    {
        Int32   count   = theNumbers.Count;
        Double  result  = 0.0;
        Int32   lb;
        Double  ub;

        if (count == 0)
            return SqlDouble.Null;

        // A single value is every quartile. Returning here also stops the interpolations below
        // from reading theNumbers[1] when only index 0 exists.
        if (count == 1)
            return theNumbers[0];

        theNumbers.Sort();

        // Any code without a case, including the 255 sentinel, reaches default and returns 0.0.
        switch (quartile)
        {
            case Constants.bFirstQuartile:
                // lb is the whole part of the 1-based rank (count + 3) / 4 and ub is its fraction.
                // For count 10 the rank is 3.25, so lb = 3, ub = 0.25, and the result is 0.75 ×
                // theNumbers[2] + 0.25 × theNumbers[3]. When count is at least 2, lb is at most
                // count - 1, so theNumbers[lb] exists.
                lb = (count + 3) / 4;
                ub = ((double) count + 3.0) / 4.0 - lb;
                result  = theNumbers[lb - 1] * (1.0 - ub) + theNumbers[lb] * ub;
                break;

            case Constants.bSecondQuartile:
                // An even count averages the two middle entries; for example, count 4 gives
                // (theNumbers[2] + theNumbers[1]) / 2. An odd count takes the single middle entry.
                if ((count & 1) == 0)
                    result  = (theNumbers[count / 2] + theNumbers[(count / 2) - 1]) / 2;
                else
                    result  = theNumbers[count / 2];
                break;

            case Constants.bThirdQuartile:
            // The rank is (3 × count + 1) / 4. For count 10 that is 7.75, so lb = 7, ub = 0.75,
            // and the result is 0.25 × theNumbers[6] + 0.75 × theNumbers[7]. When count is at
            // least 2, lb never exceeds count - 1.
            lb  = (3 * count + 1) / 4;
            ub  = (3.0 * count + 1.0) / 4.0 - lb;
            result  = theNumbers[lb - 1] * (1.0 - ub) + theNumbers[lb] * ub;
            break;

            // The minimum and maximum are simply the two ends of the sorted list.
            case Constants.bMinimum:
                result  = theNumbers[0];
                break;

            case Constants.bMaximum:
                result  = theNumbers[count - 1];
                break;

            default:
                break;
        }

        return result;
    }
    
    /// <summary>
    /// Layout is the quartile byte, an Int32 count, then each value as a Double, which comes to 5 +
    /// 8 × count bytes. Read mirrors this order.
    /// </summary>
    public void Write (BinaryWriter    w)
    {
        w.Write (this.quartile);
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    public void Read (BinaryReader    r)
    {
        this.theNumbers     = new List<double>();
        // The byte is read before the count to match the order Write used.
        this.quartile       = r.ReadByte();

        Int32 count         = r.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (r.ReadDouble());
    }
}


/// <summary>
/// This aggregate calculates a specified quartile using Excel's QUARTILE.EXC formula. In this case
/// Excel uses a set of linear interpolation formulae to calculate lower, upper, and median quartile values.
/// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct QuartileExc : IBinarySerialize
{
    /// <summary>
    /// Every accepted value, sorted only in Terminate.
    /// </summary>
    private List<Double>   theNumbers;
    /// <summary>
    /// Quartile code with the same 255 not-yet-set sentinel as QuartileInc.
    /// </summary>
    private Byte           quartile;

    
    public void Init           ()
    {
        theNumbers          = new List<Double>();
        quartile            = 255;
	}
	
    public void Accumulate     (tuple_2  DDValue)
    {
        SqlDouble    dbl    = Tuples.GetDouble (DDValue.v1);
        SqlInt32     q      = Tuples.GetInt(DDValue.v2);

        if (q.IsNull || dbl.IsNull)
            throw (new ArgumentException ("QuartileExc: null value encountered - all values must be non-null"));

        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("QuartileExc: too many rows - maximum permitted row count as configured is {0:#,###}.", 
                                                Constants.maxterms)));

        // The value is appended before the code is validated. A rejected code throws and ends the
        // aggregation.
        theNumbers.Add (dbl.Value);
        
        // The first row stores its code and returns. Later rows must lie between bFirstQuartile
        // and bThirdQuartile and equal the stored code.
        if (this.quartile == 255 && q.Value >= 0 && q.Value <= 4)
        {
            this.quartile   = (Byte) q.Value;
            return;
        }
        else if (q.Value < Constants.bFirstQuartile || q.Value > Constants.bThirdQuartile)
            throw (new ArgumentOutOfRangeException ("QuartileExc: specified quartile must be between 1 and 3"));

        else if (q.Value != this.quartile)
            throw (new ArgumentException (string.Format ("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).", 
                                                          quartile, q.Value)));
    }

    /// <summary>
    /// Follows the same rules as QuartileInc.Merge: a group holding 255 is ignored for the code, an
    /// unset receiver adopts the group's code, and two set codes must match.
    /// </summary>
    public void Merge          (QuartileExc    Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("QuartileExc: too many rows - maximum permitted row count is {0:#,###}.", 
                                                Constants.maxterms)));

        if (Group.quartile != 255 && this.quartile == 255)
            this.quartile   = Group.quartile;

        else if (Group.quartile != 255 && this.quartile != 255 && Group.quartile != this.quartile)
            throw (new ArgumentException (string.Format ("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).", 
                                                          quartile, Group.quartile)));

        this.theNumbers.AddRange (Group.theNumbers);
    }

    public SqlDouble Terminate ()
    {
        Int32   count       = theNumbers.Count;
        Double  result      = 0.0;
        Int32   k;
        Double  d;

        // With at least three values, the exclusive ranks 0.25 × (count + 1) and 0.75 × (count +
        // 1) lie between 1 and count, so the indices below stay in range.
        if (theNumbers.Count < 3)
            return SqlDouble.Null;

        theNumbers.Sort();

        // A code without a case leaves the result at 0.0.
        switch (quartile)
        {
            case Constants.bSecondQuartile:
                if ((count & 1) == 0)
                    result  = (theNumbers[count / 2] + theNumbers[(count / 2) - 1]) / 2;
                else
                    result  = theNumbers[count / 2];
                break;

            case Constants.bFirstQuartile:
            // The rank is split into its whole part k and fraction d; the cast truncates, which
            // equals floor for a positive rank. For count 6 the rank is 1.75, so k = 1, d = 0.75,
            // and the result is 0.25 × theNumbers[0] + 0.75 × theNumbers[1].
            d   = (0.25 * (count + 1));
            k   = (Int32) d;
            d  -= k;

            result  = theNumbers[k - 1] * (1.0 - d) + theNumbers[k] * d;
            break;

            case Constants.bThirdQuartile:
            // For count 6 the rank is 5.25, so k = 5, d = 0.25, and the result is 0.75 ×
            // theNumbers[4] + 0.25 × theNumbers[5].
            d   = (0.75 * (count + 1));
            k   = (Int32) d;
            d  -= k;

            // A whole rank can point at the last element. For example, count 3 gives rank 3.0 and
            // k = 3, so only theNumbers[k - 1] is read and index 3 is never touched.
            if (d == 0.0)
                result  = theNumbers[k - 1];
            else
                result  = theNumbers[k - 1] * (1.0 - d) + theNumbers[k] * d;
            break;

            default:
                break;
        }

        return result;
    }
 
    /// <summary>
    /// Layout is the quartile byte, an Int32 count, then each value as a Double, which comes to 5 +
    /// 8 × count bytes. Read mirrors this order.
    /// </summary>
    public void Write (BinaryWriter    w)
    {
        w.Write (this.quartile);
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    public void Read (BinaryReader    r)
    {
        this.theNumbers     = new List<double>();
        this.quartile       = r.ReadByte();

        Int32 count         = r.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (r.ReadDouble());
    }
}


    /// <summary>
    /// Returns the exact median of the rows. Every value is buffered, up to Constants.maxterms, and
    /// sorted once in Terminate. Null inputs throw rather than being skipped.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct Median : IBinarySerialize
{
    private List<Double>            theNumbers;
    
    public void Init           ()
    {
        theNumbers          = new List<Double>();
	}
	
    public void Accumulate     (SqlDouble    value)
    {
        if (value.IsNull)
            throw (new ArgumentException ("Median: null value encountered - all values must be non-null"));

        // The check runs before the Add, so the list never exceeds Constants.maxterms values.
        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("Median: too many rows - maximum permitted row count as configured is {0:#,###}.", 
                                                Constants.maxterms)));

        theNumbers.Add (value.Value);
	}
	
    /// <summary>
    /// The combined total may reach Constants.maxterms exactly but not go past it.
    /// </summary>
    public void Merge          (Median    Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("Median: too many rows - maximum permitted row count is {0:#,###}.", 
                                                Constants.maxterms)));

        this.theNumbers.AddRange (Group.theNumbers);
    }

    public SqlDouble Terminate ()
    {
        Int32   count       = theNumbers.Count;
        Double  result      = 0.0;

        if (theNumbers.Count == 0)  return SqlDouble.Null;
        // A single value is returned directly through the implicit conversion from double to
        // SqlDouble.
        if (theNumbers.Count == 1)  return (Double) theNumbers[0];

        theNumbers.Sort();

        // For count 4 this averages theNumbers[1] and theNumbers[2]. For count 5 it returns
        // theNumbers[2].
        if ((count & 1) == 0)
            result  = (theNumbers[count / 2] + theNumbers[(count / 2) - 1]) / 2;
        else
            result  = theNumbers[count / 2];
        
        return result;
    }

    /// <summary>
    /// Layout is an Int32 count followed by count Doubles, which comes to 4 + 8 × count bytes. Read
    /// consumes the same order.
    /// </summary>
    public void Write (BinaryWriter w)
    {
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    public void Read (BinaryReader r)
    {
        this.theNumbers = new List<double>();

        Int32 count     = r.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (r.ReadDouble());
    }
}


    /// <summary>
    /// Returns the average of the largest and smallest non-null values. Format.Native lets SQL
    /// Server serialize the three fixed-size fields itself, so there is no Write or Read. Null
    /// inputs are skipped, not rejected.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
public struct MidRange
{
    private Double           upper;
    private Double           lower;
    private Boolean          m_null;

    public void Init    ()
    {
        // Starting from opposite infinities makes the first value replace both bounds.
        upper   = Double.NegativeInfinity;
        lower   = Double.PositiveInfinity;

        // m_null stays true until a non-null value arrives. While it is true, Terminate returns
        // null.
        m_null  = true;
    }
	
    public void Accumulate  (SqlDouble    value)
    {
        if (!value.IsNull)
        {
            if (value.Value > upper)    upper   = value.Value;
            if (value.Value < lower)    lower   = value.Value;

            m_null  = false;
        }
    }
	
    /// <summary>
    /// A group that saw no values still holds its infinities, which lose both comparisons, so
    /// merging it changes nothing.
    /// </summary>
    public void Merge       (MidRange    Group)
    {
        if (!Group.m_null)  m_null  = false;

        if (Group.upper > upper)    upper   = Group.upper;
        if (Group.lower < lower)    lower   = Group.lower;
    }

    public SqlDouble Terminate ()
    {
        if (m_null) return SqlDouble.Null;

        // For example, values 2, 7 and 10 give (10 + 2) / 2 = 6.
        return new SqlDouble ((upper + lower) / 2);
    }
}

    /// <summary>
    /// Returns the most frequent value, or the most frequent bin when a bar width is given. Counts
    /// are kept per distinct key, so the state grows with the number of distinct keys rather than
    /// with the row count.
    /// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct Mode : IBinarySerialize
{
    /// <summary>
    /// Maps each exact value or bin start to the number of rows that fell on it.
    /// </summary>
    private Dictionary<Double, Int64>      theModals;
    /// <summary>
    /// Bin width; 0 means values are counted exactly.
    /// </summary>
    private Double                         bar;
    /// <summary>
    /// Bins start at offset plus whole multiples of bar.
    /// </summary>
    private Double                         offset;
    /// <summary>
    /// True until the first row is seen. Once it is false, bar and offset are fixed.
    /// </summary>
    private Boolean                        m_null;

    
    public void Init           ()
    {
        theModals           = new Dictionary<Double, Int64>();
        m_null          = true;
	}
	
    public void Accumulate     (tuple_3  DDValue)
    {
        SqlDouble    value      = Tuples.GetDouble(DDValue.v1);
        SqlDouble    barwidth   = Tuples.GetDouble(DDValue.v2);
        SqlDouble    off        = Tuples.GetDouble(DDValue.v3);

        if (value.IsNull || barwidth.IsNull || off.IsNull)
            throw (new Exception ("Mode: null value encountered - all values must be non-null"));

        // The first row fixes the bar width and offset. Every later row must repeat them exactly.
        if ( m_null )
        {
            bar     = barwidth.Value;
            offset  = off.Value;

            m_null = false;
        }
        else
        {
            if (bar != barwidth)
                throw (new ArgumentException (string.Format ("Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.", 
                                                              bar, barwidth.Value)));
            else if (offset != off)
                throw (new ArgumentException (string.Format ("Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.", 
                                                              offset, off.Value)));
        }

        Double d;

        // With bar 5 and offset 2, value 13 maps to floor((13 - 2) / 5) × 5 + 2 = 12, the start of
        // the bin from 12 up to 17.
        if (bar == 0.0) d = value.Value;
        else d  = Math.Floor ((value.Value - offset) / bar) * bar + offset;
        
        if (theModals.ContainsKey (d))    theModals[d] ++;
        else    theModals.Add (d, 1);

        // The check runs after the insertion, so it throws as soon as the dictionary reaches
        // Constants.maxterms / 2 keys. Each entry serializes as a Double plus an Int64, 16 bytes,
        // twice the size of one list element in the other aggregates.
        if (theModals.Count >= Constants.maxterms / 2)
            throw (new Exception (string.Format ("Mode: too many distinct values encountered: the maximum number of distinct values as configured is {0:#,###}.", 
                                                    Constants.maxterms / 2)));
    }

    /// <summary>
    /// An empty group returns before any comparison, so its unset bar and offset are never checked.
    /// An empty receiver adopts the group's settings.
    /// </summary>
    public void Merge          (Mode Group)
    {
        if (Group.m_null)    return;

        if (m_null)
        {
            m_null  = false;

            bar     = Group.bar;
            offset  = Group.offset;
        }
        else
        {
            if (bar != Group.bar)
                throw (new ArgumentException (string.Format ("Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.", 
                                                              bar, Group.bar)));

            else if (offset != Group.offset)
                throw (new ArgumentException (string.Format ("Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.", 
                                                              offset, Group.offset)));
        }

        foreach (KeyValuePair<Double, Int64> pair in Group.theModals)
        {
            if (theModals.ContainsKey (pair.Key))
                theModals[pair.Key] += pair.Value;
            else
            {
                // Only a new key can raise the distinct count, so the limit is checked just on
                // this branch, before the Add.
                if (theModals.Count >= Constants.maxterms / 2)
                    throw (new Exception (string.Format ("Mode: too many distinct values encountered: the maximum number of distinct values is {0:#,###}.", 
                                                            Constants.maxterms / 2)));

                theModals.Add (pair.Key, pair.Value);
            }
        }

    }

    public SqlDouble Terminate ()
    {
        Int64   max     = 0;
        Double  value   = 0.0;

        if (m_null) return SqlDouble.Null;

        foreach (KeyValuePair<Double, Int64> pair in theModals)
        {
            // The highest count wins, and among equal counts the smallest key wins, so the result
            // does not depend on dictionary enumeration order. Because max starts at 0, the first
            // entry, whose count is at least 1, always replaces the initial 0.0.
            if (pair.Value > max || (pair.Value == max && pair.Key < (value)))
            {
                max    = pair.Value;
                value  = pair.Key;
            }
        }

        return new SqlDouble (value);
    }

    /// <summary>
    /// Layout is bar, offset, the m_null flag, an Int32 entry count, then each key followed by its
    /// Int64 count, which comes to 21 + 16 × count bytes.
    /// </summary>
    public void Write (BinaryWriter w)
    {
        w.Write (this.bar);
        w.Write (this.offset);

        w.Write (this.m_null);
        w.Write (this.theModals.Count);

        foreach (Double d in this.theModals.Keys)
        {
            Double temp = (Double) d;
            w.Write (temp);
            w.Write (this.theModals[temp]);
        }

    }

    /// <summary>
    /// Fields are read in Write's order. m_null is restored from the stream, so an aggregate that
    /// saw no rows still terminates as null.
    /// </summary>
    public void Read (BinaryReader r)
    {
        this.theModals      = new Dictionary<Double, Int64>();

        this.bar            = r.ReadDouble();
        this.offset         = r.ReadDouble();

        this.m_null         = r.ReadBoolean();

        Int32 count         = r.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
        {
            Double  d       = r.ReadDouble();
            Int64   l       = r.ReadInt64 ();

            theModals.Add (d, l);
        }
    }
}


/// <summary>
/// This aggregate returns the value at the specified percentile of a set of available rows, using Excel's PERCENTILE.INC formula. In this case
/// Excel uses a set of linear interpolation formulae to calculate percentiles.
/// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct PercentileInc : IBinarySerialize
{
    /// <summary>
    /// Every accepted value, sorted only in Terminate.
    /// </summary>
    private List<Double>    theNumbers;
    /// <summary>
    /// Percentile between 0 and 100 inclusive. Constants.dNegativeOne marks that no row has set it
    /// yet.
    /// </summary>
    private Double          percentile;
    
    public void Init ()
    {
        theNumbers          = new List<Double>();
        percentile          = Constants.dNegativeOne;
	}
	
    public void Accumulate     (tuple_2 DDValue)
    {
        SqlDouble    dbl    = Tuples.GetDouble (DDValue.v1);
        SqlDouble    p      = Tuples.GetDouble (DDValue.v2);

        if (p.IsNull || dbl.IsNull)
            throw (new ArgumentException ("PercentileInc: null value encountered - all values must be non-null"));

        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("PercentileInc: too many rows - maximum permitted row count as configured is {0:#,###}.", 
                                                Constants.maxterms)));

        theNumbers.Add (dbl.Value);

        // The first row adopts an in-range percentile and returns. Later rows are range-checked
        // and must equal the stored value.
        if (percentile == Constants.dNegativeOne && p.Value >= Constants.dZero && p.Value <= Constants.dOneHundred)
        {
            this.percentile = p.Value;
            return;
        }
        else if (p.Value < Constants.dZero || p.Value > Constants.dOneHundred)
            throw (new ArgumentOutOfRangeException ("PercentileInc: specified percentile must be between 0 and 100, inclusive"));
 
        else if (p.Value != this.percentile)
            throw (new ArgumentException (string.Format ("PercentileInc: specified percentile must be constant between rows (got {0:G} and {1:G}).", 
                                                          percentile, p.Value)));
    }
    
    /// <summary>
    /// A group still holding the sentinel imposes nothing. Otherwise an unset receiver adopts the
    /// group's percentile, and two set values must be equal.
    /// </summary>
    public void Merge          (PercentileInc Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("PercentileInc: too many rows - maximum permitted row count is {0:#,###}.",
                                                 Constants.maxterms)));

        if (Group.percentile != Constants.dNegativeOne && this.percentile == Constants.dNegativeOne)
            this.percentile = Group.percentile;

        else if (Group.percentile != Constants.dNegativeOne && this.percentile != Constants.dNegativeOne && Group.percentile != this.percentile)
            throw (new ArgumentException (string.Format ("PercentileInc: specified percentile must be constant between rows (got {0:G} and {1:G}).",
                                                          percentile, Group.percentile)));

        this.theNumbers.AddRange (Group.theNumbers);
    }

    public SqlDouble Terminate()
    {
        if (theNumbers.Count == 0)
            return SqlDouble.Null;

        // A single value is every percentile.
        if (theNumbers.Count == 1)
            return theNumbers[0];

        theNumbers.Sort();

        Int32   count   = theNumbers.Count;
        // pt is the 1-based rank 1 + percentile × (count - 1) / 100, running from 1 at percentile
        // 0 to count at percentile 100. For count 5 and percentile 30 it is 2.2, so k = 2, the
        // fraction is 0.2, and the result is 0.8 × theNumbers[1] + 0.2 × theNumbers[2].
        Double  pt      = ((percentile * (count - 1)) / Constants.dOneHundred) + 1.0;
        Double  result;

        Int32   k       = (Int32) pt;

        pt             -= k;

        // A whole rank reads only theNumbers[k - 1]. At percentile 100, k equals count, so
        // theNumbers[k] would lie past the end.
        if (pt == 0.0)
            result  = theNumbers[k - 1];
        else
            result  = theNumbers[k - 1] * (1.0 - pt) + theNumbers[k] * pt;
        
        return result;
    }

    /// <summary>
    /// Layout is the percentile Double, an Int32 count, then each value, which comes to 12 + 8 ×
    /// count bytes. Read mirrors this order.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        w.Write (this.percentile);
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    public void Read (BinaryReader BinRdr)
    {
        this.theNumbers     = new List<double>();
        this.percentile     = BinRdr.ReadDouble();

        Int32 count         = BinRdr.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (BinRdr.ReadDouble());
    }
}


/// <summary>
/// This aggregate returns the percentile rank of a specified comparison value within a set of available rows. In this case
/// Excel uses linear interpolation between neighbouring values to calculate the rank.
/// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
public struct PercentileRankInc
{
    /// <summary>
    /// Counts of rows above, below and equal to rankee. Their sum is the number of rows seen, and a
    /// zero sum means rankee is not yet set.
    /// </summary>
    private Int64          above;
    private Int64          below;
    private Int64          same;
    /// <summary>
    /// The comparison value whose rank is returned, fixed by the first row.
    /// </summary>
    private Double         rankee;

    /// <summary>
    /// Largest value seen below rankee. Together with superior, it gives the interpolation
    /// neighbours when rankee itself is absent.
    /// </summary>
    private Double         inferior;
    /// <summary>
    /// Smallest value seen above rankee.
    /// </summary>
    private Double         superior;

    public void Init ()
    {
        this.above      = 0L;
        this.below      = 0L;
        this.same       = 0L;

        // Starting at the extreme finite doubles makes the first value below or above rankee
        // replace them.
        inferior        = Double.MinValue;
        superior        = Double.MaxValue;
    }
	
    public void Accumulate     (tuple_2  DDValue)
    {
        SqlDouble     dbl           = Tuples.GetDouble (DDValue.v1);
        SqlDouble     compval       = Tuples.GetDouble (DDValue.v2);

        if (dbl.IsNull || compval.IsNull)
            throw (new Exception ("PercentileRankInc: Null value encountered - all values must be non-null"));

        // A zero total marks the first row, so no separate sentinel is needed for rankee.
        if (above + below + same == 0L)   rankee  = compval.Value;
        else if (rankee != compval)
            throw (new ArgumentException (string.Format ("PercentileRankInc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", 
                                                            rankee, compval.Value)));

        // Each row increments exactly one of the three counters. Only the closest values on each
        // side are kept as neighbours.
        if (dbl < rankee)
        {
            below ++;

            if (dbl > inferior) inferior    = dbl.Value;
        }
        else if (dbl > rankee)
        {
            above ++;

            if (dbl < superior) superior    = dbl.Value;
        }
        else
            same ++;
	}
    
    public void Merge          (PercentileRankInc Group)
	{

        // An empty receiver adopts the group's rankee. An empty group skips the comparison,
        // because its rankee was never set.
        if ((above == 0L) && (below == 0L) && (same == 0L))
            rankee  = Group.rankee;

        else if ((Group.above + Group.below + Group.same) > 0L && this.rankee != Group.rankee)
            throw (new ArgumentException (string.Format ("PercentileRankInc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", 
                                                            rankee, Group.rankee)));

        above          += Group.above;
        below          += Group.below;
        same           += Group.same;

        // The combined neighbours are the nearer of the two on each side.
        if (Group.superior < superior) superior    = Group.superior;
        if (Group.inferior > inferior) inferior    = Group.inferior;
	}

    public SqlDouble Terminate ()
    {
        // Returns null when rankee lies outside the data, meaning either no row is at or above it,
        // or none is at or below it.
        if (above + same == 0L || below + same == 0L)
            return SqlDouble.Null;

        // For example, values 1, 2, 4 and 5 with rankee 3 give below 2, above 2 and same 0, with
        // inferior 2 and superior 4. Then num = 1 + (3 - 2) / (4 - 2) = 1.5 and denom = 3, so the
        // rank is 0.5.
        Double  num     = below - 1L;
        Double  denom   = above + below + same - 1L;

        // When rankee itself occurs, no interpolation is needed and its rank is below / (n - 1).
        // Otherwise the check above guarantees values exist on both sides, so inferior and
        // superior are real data.
        if (same == 0L)
            num    += ((this.rankee - this.inferior) / (this.superior - this.inferior));
        else
            num    += 1.0;

        return new SqlDouble (num / denom);
	}
}


/// <summary>
/// This aggregate returns the value at the specified percentile of a set of available rows, using Excel's PERCENTILE.EXC formula. In this case
/// Excel uses a set of linear interpolation formulae to calculate percentiles.
/// </summary>
    [SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct PercentileExc : IBinarySerialize
{
    /// <summary>
    /// Every accepted value, sorted only in Terminate.
    /// </summary>
    private List<Double>         theNumbers;
    /// <summary>
    /// Requested percentile. Constants.dNegativeOne marks that no row has set it yet.
    /// </summary>
    private Double               percentile;

    public void Init           ()
    {
        theNumbers          = new List<Double>();
        percentile          = Constants.dNegativeOne;
    }

    public void Accumulate     (tuple_2 DDValue)
    {
        SqlDouble    dbl        = Tuples.GetDouble (DDValue.v1);
        SqlDouble    p          = Tuples.GetDouble (DDValue.v2);

        if (p.IsNull || dbl.IsNull)
            throw (new ArgumentException ("PercentileExc: null value encountered - all values must be non-null"));

        if (theNumbers.Count >= Constants.maxterms)
            throw (new Exception (string.Format ("PercentileExc: too many rows - maximum permitted row count as configured is {0:#,###}.", 
                                                Constants.maxterms)));

        theNumbers.Add (dbl.Value);

        // The first row adopts a percentile from 0 to 100 and returns. Later rows must lie
        // strictly between 0 and 100 and equal the stored value.
        if (percentile == Constants.dNegativeOne && p.Value >= Constants.dZero && p.Value <= Constants.dOneHundred)
        {
            this.percentile = p.Value;
            return;
        }
        else if (p.Value <= Constants.dZero || p.Value >= Constants.dOneHundred)
            throw (new ArgumentOutOfRangeException ("PercentileExc: specified percentile must be between 0 and 100"));
 
        else if (p.Value != this.percentile)
            throw (new ArgumentException (string.Format ("PercentileExc: specified percentile must be constant between rows (got {0:G} and {1:G}).", 
                                                          percentile, p.Value)));
    }

    /// <summary>
    /// Uses the same merge rules as PercentileInc: the sentinel imposes nothing, an unset receiver
    /// adopts, and two set values must match.
    /// </summary>
    public void Merge          (PercentileExc   Group)
    {
        if ((this.theNumbers.Count + Group.theNumbers.Count) > Constants.maxterms)
            throw (new Exception (string.Format ("PercentileExc: too many rows - maximum permitted row count is {0:#,###}.", 
                                                Constants.maxterms)));

        if (Group.percentile != Constants.dNegativeOne && this.percentile == Constants.dNegativeOne)
            this.percentile = Group.percentile;

        else if (Group.percentile != Constants.dNegativeOne && this.percentile != Constants.dNegativeOne && Group.percentile != this.percentile)
            throw (new ArgumentException (string.Format ("PercentileExc: specified percentile must be constant between rows (got {0:G} and {1:G}).",
                                                          percentile, Group.percentile)));

        this.theNumbers.AddRange (Group.theNumbers);
    }

    public SqlDouble Terminate ()
    {
        // Fewer than three values returns null.
        if (theNumbers.Count < 3)
            return SqlDouble.Null;

        theNumbers.Sort();

        Int32   count   = theNumbers.Count;
        // pt is the 1-based rank percentile × (count + 1) / 100. For count 9 and percentile 25 it
        // is 2.5, so k = 2, the fraction is 0.5, and the result is 0.5 × theNumbers[1] + 0.5 ×
        // theNumbers[2].
        Double  pt      = (percentile * (count + 1)) / Constants.dOneHundred;
        Int32   k;
        Double  result;

        // A rank below 1 or above count lacks a neighbour on one side, so the result is null. For
        // example, count 3 and percentile 10 give rank 0.4.
        if (pt < Constants.dOne || pt > count)
            return SqlDouble.Null;

        k   = (Int32) pt;
        pt -= k;

        // A whole rank reads only theNumbers[k - 1]. When pt equals count, theNumbers[k] would lie
        // past the end.
        if (pt == 0.0)
            result  = theNumbers[k - 1];
        else
            result  = theNumbers[k - 1] * (1.0 - pt) + theNumbers[k] * pt;

        return result;
    }

    /// <summary>
    /// Layout is the percentile Double, an Int32 count, then each value, which comes to 12 + 8 ×
    /// count bytes. Read mirrors this order.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        w.Write (this.percentile);
        w.Write (this.theNumbers.Count);

        foreach (Double d in this.theNumbers )
        {
            Double temp = (Double) d;
            w.Write (temp);
        }

    }

    /// <summary>
    /// A fresh list is built and the fields are read in Write's order.
    /// </summary>
    public void Read (BinaryReader BinRdr)
    {
        this.theNumbers     = new List<double>();
        this.percentile     = BinRdr.ReadDouble();

        Int32 count         = BinRdr.ReadInt32();

        for (Int32 i = 0; i < count; i ++)
            theNumbers.Add (BinRdr.ReadDouble());
    }
}
}
