/*
 * Eight SQL Server CLR user-defined types compute running statistics, one row per call: variance
 * and standard deviation with and without weights, and a weighted average. Each works over every
 * row since a restart or over a fixed window of the latest rows. Parse builds an instance from a
 * window size and a fresh Guid, and each Result call folds one value into the instance's
 * cumulant<double> and returns the statistic so far. Only the 16-byte Guid is serialized: Write
 * parks the cumulant in a static per-class dictionary under it and Read fetches it back, so a
 * Write must come before each Read and the state lives in process memory, not in the bytes.
 * Passing Row = 1 restarts the accumulation, and any other positive Row must match the internal
 * counter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using SQLCore;

/// <summary>
/// Windowed sample variance by Welford's method: c.CValue holds the mean of the rows in play and
/// c.CWeight the sum of squared deviations from it. Result divides that sum by the count minus one,
/// where the count is the row counter while the window fills and the window size once it is full.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class RollingVar : INullable, IBinarySerialize
{
    /// <summary>
    /// Set true only by the Null property and false by Parse and Reset; Write does not record it,
    /// so only the Guid crosses serialization.
    /// </summary>
    private bool m_Null;
    /// <summary>
    /// The live accumulator, null for a Null instance and after Clear.
    /// </summary>
    private cumulant<double> c;
    /// <summary>
    /// One dictionary for all RollingVar instances in the process, keyed by each instance's Guid;
    /// Write adds or replaces an entry and only Clear removes one.
    /// </summary>
    static private readonly ThreadSafeDictionary<Guid,cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        // Shows the running mean held in CValue, not the variance.
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static RollingVar Null
    {
        get
        {
            // The instance gets no cumulant, so Write skips the dictionary for it and Reset
            // returns without changing it.
            RollingVar h = new RollingVar();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingVar Parse(SqlString s)
    {

        // ValidateKey runs before the NULL check, so a NULL argument still goes through it.
        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        // The string carries the window size; zero or any negative number leaves the window
        // unbounded, because every windowing test in Result requires window > 0.
        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("RollingVar: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        RollingVar u = new RollingVar();

        u.c = new cumulant<double>(RTType.RollingVar, window);
        // A fresh Guid gives this instance its own dictionary slot; the cumulant is stored there
        // only at the first Write.
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public SqlDouble Result(double Value, Int64 Row)
    {
        // Folds one value into the running state and returns the sample variance so far. The
        // counter is advanced first so it names this call's row: after three rows it becomes 4, so
        // Row 4 passes the check below and Row 5 throws.
        c.row++;

        // Row 0 or a negative Row turns the sequence check off and never restarts, while Row 1 is
        // accepted at any point because it begins a new run.
        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        // A restart makes this value the mean, zeroes the squared-deviation sum and leaves only
        // this value in the window list; one value has no sample variance, so NULL is returned.
        if (Row == 1) //row detected
        {
            c.CValue = Value; 
            c.CWeight = 0;

            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(Value);
            }

            c.row = 1;

            return SqlDouble.Null;
        }

        double delta, divisor;

        // Once the counter passes the window size the list already holds window values, so the
        // oldest must leave before the new one enters; while the window is still filling the else
        // branch runs instead.
        if (c.row > c.window && c.window > 0)
        {
            // With a window of 1 the divisor would be zero, so NULL is returned before the mean or
            // the list change.
            if (c.window == 1) //window of 1 will just equal 0 variance.
            {
                return SqlDouble.Null;
            }
            //sqlcool
            delta = c.values[0] - c.CValue;
            //windowjump
            c.CValue -= c.values[0] / c.window;
            // Removing the oldest value x0 from n = window values: (mean - x0/n) * n/(n-1) is the
            // mean of the other n-1, and the 1d keeps n/(n-1) fractional, as integer division
            // would give 1 for any window above 2. The sum then loses delta*(x0 - new mean).
            // Example, window 3 holding 2, 4, 6 (mean 4, sum 8): removing 2 gives mean 5 and sum 8
            // - (-2)(-3) = 2.
            c.CValue *= c.window / (c.window - 1d);
            //windowupdate
            c.CWeight -= delta * (c.values[0] - c.CValue);
            //house cleaning
            c.values.RemoveAt(0);

            //now, the same update as before for value < window
            delta = Value - c.CValue;
            // The new value enters as one of exactly window values, so the count here is window;
            // continuing the example, adding 8 gives delta 3, mean 6, sum 2 + 3*2 = 8 and variance
            // 8/2 = 4.
            c.CValue += delta / c.window;
            c.CWeight += delta * (Value - c.CValue);

            divisor = c.window - 1;
        } else
        {
            //update
            delta = Value - c.CValue;
            // Welford step while filling: the mean moves by delta over the new count, and the sum
            // grows by delta times the distance to the moved mean. After 2 (mean 2, sum 0), adding
            // 4 gives mean 3, sum 2 and variance 2/1 = 2.
            c.CValue += delta / c.row;
            c.CWeight += delta * (Value - c.CValue);

            divisor = c.row - 1;
        }

        // Appending after the update keeps the list in arrival order with at most window entries,
        // so index 0 is always the oldest.
        if (c.window > 0)
        {
            c.values.Add(Value);
        }

        // divisor is zero only at a count of one reached without a Row 1 restart, for example a
        // first call with Row 0 on a fresh or reset counter; NULL is returned instead of dividing.
        if (divisor == 0)
        {
            return SqlDouble.Null;
        }
        else
        {
            return c.CWeight / divisor;
        }
    }

    /// <summary>
    /// Reads exactly the 16 bytes Write emitted and attaches the cumulant stored under that Guid;
    /// an exception is thrown if no Write stored one for this id or Clear has since removed it.
    /// </summary>
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("RollingVar: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        // c is null for a Null instance or after Clear; then only the Guid is written and the
        // dictionary is left as it is.
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        // ToByteArray gives 16 bytes, exactly the MaxByteSize declared on the type.
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        // Drops the dictionary entry and the local cumulant but keeps the Guid, so a later Read of
        // this value's bytes finds nothing and throws.
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        // A Null or cleared instance has no cumulant and is left unchanged.
        if (c == null)
        {
            return;
        }

        // cumulant.reset zeroes only the counter and S, so the mean, sum and window list remain
        // until a Row 1 call rewrites them.
        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Population standard deviation over the same Welford state as RollingVar. The squared-deviation
/// sum is divided by the count itself rather than count minus one, and the square root comes back
/// as a plain double, so this type never returns NULL.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class RollingStDevP : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static RollingStDevP Null
    {
        get
        {
            RollingStDevP h = new RollingStDevP();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingStDevP Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("RollingStDevP: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        RollingStDevP u = new RollingStDevP();

        u.c = new cumulant<double>(RTType.RollingStDevP, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public double Result(double Value, Int64 Row)
    {
        // Same sequence rule as RollingVar: Row 1 restarts, Row 0 or below skips the check, and
        // any other Row must equal the advanced counter.
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        double delta, divisor;

        // A restart does not return early here: divisor 1 with a zero sum makes the last line
        // return sqrt(0) = 0.
        if (Row == 1) //row detected
        {
            c.CValue = Value;
            c.CWeight = 0;

            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(Value);
            }

            c.row = 1;

            divisor = 1;
        }
        else
        {
            if (c.row > c.window && c.window > 0)
            {
                // A window of 1 has no spread, so 0 is returned before the mean or the list
                // change.
                if (c.window == 1) //window of 1 will just equal 0 variance.
                {
                    return 0;
                }
                //sqlcool
                delta = c.values[0] - c.CValue;
                //windowjump
                c.CValue -= c.values[0] / c.window;
                // Same removal of the oldest value as in RollingVar, with 1d keeping
                // window/(window-1) fractional.
                c.CValue *= c.window / (c.window - 1d);
                //windowupdate
                c.CWeight -= delta * (c.values[0] - c.CValue);
                //house cleaning
                c.values.RemoveAt(0);

                //now, the same update as before for value < window
                delta = Value - c.CValue;
                c.CValue += delta / c.window;
                c.CWeight += delta * (Value - c.CValue);

                // The population divisor is the full window; for 2, 4, 6 in a window of 3 the sum
                // is 8, giving sqrt(8/3), about 1.633.
                divisor = c.window;
            }
            else
            {
                //update
                delta = Value - c.CValue;
                c.CValue += delta / c.row;
                c.CWeight += delta * (Value - c.CValue);

                // While filling, the divisor is the count, which is 1 only for a first call
                // without a restart, giving 0.
                divisor = c.row;
            }

            // Only this branch appends, since the restart branch already put the value in the
            // list.
            if (c.window > 0)
            {
                c.values.Add(Value);
            }
        }

        // Every path to this line sets divisor to at least 1, so no division by zero happens here.
        return Math.Sqrt(c.CWeight / divisor);
    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("RollingStDevP: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Sample standard deviation: the RollingVar computation with a square root on the last step,
/// giving NULL wherever RollingVar would.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class RollingStDev : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static RollingStDev Null
    {
        get
        {
            RollingStDev h = new RollingStDev();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingStDev Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("RollingStDev: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        RollingStDev u = new RollingStDev();

        u.c = new cumulant<double>(RTType.RollingStDev, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public SqlDouble Result(double Value, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        // A restart returns NULL because one value has no sample standard deviation.
        if (Row == 1) //row detected
        {
            c.CValue = Value;
            c.CWeight = 0;

            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(Value);
            }

            c.row = 1;

            return SqlDouble.Null;
        }

        double delta, divisor;

        if (c.row > c.window && c.window > 0)
        {
            // With a window of 1 the divisor would be window - 1 = 0, so NULL comes back before
            // any state changes.
            if (c.window == 1) //window of 1 will just equal 0 variance.
            {
                return SqlDouble.Null;
            }
            //sqlcool
            delta = c.values[0] - c.CValue;
            //windowjump
            c.CValue -= c.values[0] / c.window;
            c.CValue *= c.window / (c.window - 1d);
            //windowupdate
            c.CWeight -= delta * (c.values[0] - c.CValue);
            //house cleaning
            c.values.RemoveAt(0);

            //now, the same update as before for value < window
            delta = Value - c.CValue;
            c.CValue += delta / c.window;
            c.CWeight += delta * (Value - c.CValue);

            // Sample divisor for a full window; for 2, 4, 6 with sum 8 the result is sqrt(8/2) =
            // 2.
            divisor = c.window - 1;
        } else
        {
            //update
            delta = Value - c.CValue;
            c.CValue += delta / c.row;
            c.CWeight += delta * (Value - c.CValue);

            divisor = c.row - 1;
        }

        if (c.window > 0)
        {
            c.values.Add(Value);
        }

        // Zero only at a count of one reached without a Row 1 restart.
        if (divisor == 0)
        {
            return SqlDouble.Null;
        }
        else
        {
            return Math.Sqrt(c.CWeight / divisor);
        }
    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("RollingStDev: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Weighted moving average: CValue is the sum of Value*Weight over the rows in play and CWeight the
/// sum of their weights, and Result returns their ratio. Unlike the variance types, the values list
/// holds the products, not the raw values.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class WeightedRollingAvg : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid,cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        // Shows the weighted sum, not the average.
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static WeightedRollingAvg Null
    {
        get
        {
            WeightedRollingAvg h = new WeightedRollingAvg();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingAvg Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("WeightedRollingAvg: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        WeightedRollingAvg u = new WeightedRollingAvg();

        u.c = new cumulant<double>(RTType.WeightedRollingAvg, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public double Result(double Value, double Weight, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        // A restart seeds both totals and both lists with this single pair, so the result is Value
        // itself for a nonzero Weight.
        if (Row == 1) //row detected
        {
            // First weighted value is: x(0) * w(0)
            c.CValue = Value * Weight;
            // We must also keep track of the weights
            c.CWeight = Weight;
            // The lists exist only to subtract expired pairs later, so an unbounded window skips
            // them.
            if (c.window > 0)
            {  
                c.values.Clear();
                c.values.Add(Value * Weight);

                c.weights.Clear();
                c.weights.Add(Weight);
            }

            c.row = 1;
        } else
        {
            // A full window subtracts the oldest product and weight from the totals and drops them
            // from the lists before the new pair is added. Example, window 2 with (10, 1), (20,
            // 3), (30, 1): results 10/1 = 10, then 70/4 = 17.5, then removing (10, 1) and adding
            // (30, 1) gives 90/4 = 22.5.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue -= c.values[0];
                c.CWeight -= c.weights[0];
                c.values.RemoveAt(0);
                c.weights.RemoveAt(0);
            }
            // A window of 1 needs no special case: the one stored pair is replaced, so the result
            // is the current Value.
            if (c.window > 0)
            {
                c.values.Add(Value * Weight);
                c.weights.Add(Weight);
            }
            // The totals are updated for every window setting, so an unbounded window averages all
            // rows since the restart.
            c.CValue += Value * Weight;
            c.CWeight += Weight;
        }

        // Weights summing to zero make this double division give infinity or NaN instead of an
        // exception.
        return c.CValue / c.CWeight;
    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("WeightedRollingAvg: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Weighted population variance, updated incrementally: CValue is the weighted mean, CWeight the
/// total weight and S the weighted sum of squared deviations, and Result returns S over the total
/// weight.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class WeightedRollingVarP : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        // Shows the weighted mean.
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static WeightedRollingVarP Null
    {
        get
        {
            WeightedRollingVarP h = new WeightedRollingVarP();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingVarP Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("WeightedRollingVarP: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        WeightedRollingVarP u = new WeightedRollingVarP();

        u.c = new cumulant<double>(RTType.WeightedRollingVarP, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public double Result(double Value, double Weight, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        // Row 1 restarts, as does a counter still negative after the increment. The result is then
        // 0/Weight, which is 0, or NaN for a zero Weight.
        if (Row == 1 || c.row < 0) //row detected
        { 
            c.CValue = Value;
            c.CWeight = Weight;
            c.S = 0;

            c.row = 1;

            if (c.window > 0)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }
        else
        {
            double tempWeight, delta, rCW;
            // Once the window is full, the oldest (value, weight) pair is taken out by running the
            // add step backwards before the new pair is added.
            if (c.row > c.window && c.window > 0)
            {
                // A window of 1 returns 0 before any state changes.
                if (c.window == 1) //window of 1 will just equal 0 variance.
                {
                    return 0;
                }
                //sqlcool
                tempWeight = c.CWeight - c.weights[0];
                // delta is measured from the mean that still includes the oldest pair.
                delta = c.values[0] - c.CValue;
                // With W' = W - w0 the weight left, the mean of the remaining pairs is the current
                // mean minus delta*w0/W', and S falls by W*delta*that shift, the exact inverse of
                // adding x0 to those pairs. S must use W before CWeight is overwritten, so these
                // lines keep their order.
                rCW = (delta * c.weights[0]) / tempWeight;
                //windowjump
                c.S -= c.CWeight * delta * rCW;
                c.CValue -= rCW;
                //windowupdate
                c.CWeight = tempWeight;
                //house cleaning
                c.values.RemoveAt(0);
                // Front removal keeps the lists in arrival order, so index 0 is always the oldest
                // pair.
                c.weights.RemoveAt(0);
            }
            //update
            tempWeight = Weight + c.CWeight;
            // Forward step for pair (x, w) and total W: the mean moves by delta*w/(W+w) and S
            // grows by W*delta*that shift. Example from (2, 1), adding (5, 2): total 3, delta 3,
            // shift 2, S = 1*3*2 = 6, mean 4, result 6/3 = 2.
            delta = Value - c.CValue;
            rCW = (delta * Weight) / tempWeight;
            c.S += c.CWeight * delta * rCW;
            c.CValue += rCW;
            c.CWeight = tempWeight;
            if (c.window > 0)
            {
                // Raw values are stored here, unlike WeightedRollingAvg, because the backward step
                // needs x0 itself.
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }

        // A zero total weight makes this 0/0 or S/0, yielding NaN or infinity instead of an
        // exception.
        return c.S / c.CWeight;

    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("WeightedRollingVarP: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Weighted variance with a correction for the weights: the WeightedRollingVarP state plus
/// lastresult, the sum of squared weights, and a result of S * W / (W^2 - sum of w^2). With all
/// weights 1 and n rows this is S/(n-1), the sample variance.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class WeightedRollingVar : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static WeightedRollingVar Null
    {
        get
        {
            WeightedRollingVar h = new WeightedRollingVar();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingVar Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("WeightedRollingVar: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        WeightedRollingVar u = new WeightedRollingVar();

        u.c = new cumulant<double>(RTType.WeightedRollingVar, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public SqlDouble Result(double Value, double Weight, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        double tempWeight, delta, rCW;
        if (Row == 1 || c.row < 0) //row detected
        { 
            c.CValue = Value;
            c.CWeight = Weight;
            // Seeded with the one squared weight so W^2 - lastresult is zero after a single row,
            // which makes the result NULL below.
            c.lastresult = Weight * Weight;
            c.S = 0;

            c.row = 1;

            if (c.window > 0)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }
        else
        {
            if (c.row > c.window && c.window > 0)
            {
                // A window of 1 returns 0, not NULL, before any state changes.
                if (c.window == 1) //window of 1 will just equal 0 variance.
                {
                    return 0;
                }
                //sqlcool
                tempWeight = c.CWeight - c.weights[0];
                delta = c.values[0] - c.CValue;
                rCW = (delta * c.weights[0]) / tempWeight;
                //windowjump
                c.S -= c.CWeight * delta * rCW;
                c.CValue -= rCW;
                //windowupdate
                c.CWeight = tempWeight;
                // The removed pair's squared weight leaves lastresult, which stays in step with
                // CWeight over the same pairs.
                c.lastresult -= (c.weights[0] * c.weights[0]);
                //house cleaning
                c.values.RemoveAt(0);
                c.weights.RemoveAt(0);
            }
            //update
            tempWeight = Weight + c.CWeight;
            delta = Value - c.CValue;
            rCW = (delta * Weight) / tempWeight;
            c.S += c.CWeight * delta * rCW;
            c.CValue += rCW;
            c.CWeight = tempWeight;
            // The new squared weight joins the sum.
            c.lastresult += Weight * Weight;
            if (c.window > 0)
            {
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }

        // Example with (2, 1) then (5, 2): S 6, W 3, squares 1 + 4 = 5, so denom 9 - 5 = 4,
        // divisor 0.75 and result 4.5. With weights all 1 and values 2, 4 it gives S 2, denom 2
        // and result 2.
        double denom = (c.CWeight * c.CWeight) - c.lastresult;
        // Zero after a single row; NULL is returned then instead of dividing.
        if (denom == 0)
        {
            return SqlDouble.Null;
        }
        double divisor = c.CWeight / denom;

        return (Double)((Double)divisor * c.S);

    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("WeightedRollingVar: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Weighted population standard deviation: the WeightedRollingVarP updates of mean, total weight
/// and S, with sqrt(S/W) returned as a plain double.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class WeightedRollingStDevP : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static WeightedRollingStDevP Null
    {
        get
        {
            WeightedRollingStDevP h = new WeightedRollingStDevP();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingStDevP Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("WeightedRollingStDevP: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        WeightedRollingStDevP u = new WeightedRollingStDevP();

        u.c = new cumulant<double>(RTType.WeightedRollingStDevP, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public double Result(double Value, double Weight, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        // A restart returns sqrt(0/Weight), which is 0 for a nonzero weight.
        if (Row == 1 || c.row < 0) //row detector
        { 
            c.CValue = Value;
            c.CWeight = Weight;
            c.S = 0;

            c.row = 1;

            if (c.window > 0)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }
        else
        {
            double tempWeight, delta, rCW;
            // Full window: the oldest pair is removed by the same backward step as in
            // WeightedRollingVarP, with S using the pre-removal total.
            if (c.row > c.window && c.window > 0)
            {
                if (c.window == 1) //window of 1 will just equal 0 variance.
                {
                    return 0;
                }
                //sqlcool
                tempWeight = c.CWeight - c.weights[0];
                delta = c.values[0] - c.CValue;
                rCW = (delta * c.weights[0]) / tempWeight;
                //windowjump
                c.S -= c.CWeight * delta * rCW;
                c.CValue -= rCW;
                //windowupdate
                c.CWeight = tempWeight;
                //house cleaning
                c.values.RemoveAt(0);
                c.weights.RemoveAt(0);
            }
            //update
            tempWeight = Weight + c.CWeight;
            delta = Value - c.CValue;
            rCW = (delta * Weight) / tempWeight;
            c.S += c.CWeight * delta * rCW;
            c.CValue += rCW;
            c.CWeight = tempWeight;
            if (c.window > 0)
            {
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }

        // For (2, 1) then (5, 2) this is sqrt(6/3), about 1.414.
        return Math.Sqrt(c.S / c.CWeight);

    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("WeightedRollingStDevP: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}

/// <summary>
/// Square root of the WeightedRollingVar result, with the same squared-weight sum in lastresult and
/// NULL when the denominator is zero.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
[Serializable]
public class WeightedRollingStDev : INullable, IBinarySerialize
{
    private bool m_Null;
    private cumulant<double> c;
    static private readonly ThreadSafeDictionary<Guid, cumulant<double>> stack = new ThreadSafeDictionary<Guid, cumulant<double>>();
    private Guid id; //need this because we don't want to arbitrarily expand the serialized size of the variable

    public override string ToString()
    {
        return c.CValue.ToString();
    }
    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static WeightedRollingStDev Null
    {
        get
        {
            WeightedRollingStDev h = new WeightedRollingStDev();
            h.m_Null = true;
            return h;
        }
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingStDev Parse(SqlString s)
    {

        SqlRollingStats.ValidateKey();

        if (s.IsNull)
        {
            return Null;
        }

        int window = 0;
        if (!(int.TryParse(s.Value, out window)))
        {
            throw new Exception(String.Format("WeightedRollingStDev: could not parse window argument '{0:G}' as an integer", s.Value));
        }

        WeightedRollingStDev u = new WeightedRollingStDev();

        u.c = new cumulant<double>(RTType.WeightedRollingStDev, window);
        u.id = Guid.NewGuid();
        u.m_Null = false;

        return u;
    }

    /* we accept double as argument rather then numeric to provide a more friendly sql syntax. */
    public SqlDouble Result(double Value, double Weight, Int64 Row)
    {
        c.row++;

        if ((Row > 0) && (c.row != Row) && (Row != 1))
        {
            throw new Exception(String.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        }

        double tempWeight, delta, rCW;
        // Row 1 or a negative counter restarts; lastresult is seeded below so that one row gives a
        // zero denominator.
        if (Row == 1 || c.row < 0) //row detected
        {
            c.CValue = Value;
            c.CWeight = Weight;
            c.lastresult = Weight * Weight;
            c.S = 0;

            c.row = 1;

            if (c.window > 0)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        } else
        {
            if (c.row > c.window && c.window > 0)
            {
                // A window of 1 returns 0 before any state changes.
                if (c.window == 1) //window of 1 will just equal 0 variance.
                {
                    return 0;
                }
                //sqlcool
                tempWeight = c.CWeight - c.weights[0];
                delta = c.values[0] - c.CValue;
                rCW = (delta * c.weights[0]) / tempWeight;
                //windowjump
                c.S -= c.CWeight * delta * rCW;
                c.CValue -= rCW;
                //windowupdate
                c.CWeight = tempWeight;
                // Keeps the squared-weight sum matched to the pairs still in the window.
                c.lastresult -= (c.weights[0] * c.weights[0]);
                //house cleaning
                c.values.RemoveAt(0);
                c.weights.RemoveAt(0);
            }
            //update
            tempWeight = Weight + c.CWeight;
            delta = Value - c.CValue;
            rCW = (delta * Weight) / tempWeight;
            c.S += c.CWeight * delta * rCW;
            c.CValue += rCW;
            c.CWeight = tempWeight;
            c.lastresult += Weight * Weight;
            if (c.window > 0)
            {
                c.values.Add(Value);
                c.weights.Add(Weight);
            }
        }

        /* the following check only has the potential to throw a divide by 0 error if there is only one row left
         in the window. In that scenario, a window of 1, or only 1 weight=1 value, the SD is 0 */

        double denom = (c.CWeight * c.CWeight) - c.lastresult;
        if (denom == 0)
        {
            return SqlDouble.Null;
        }
        // For (2, 1) then (5, 2): divisor 3/4, S 6, result sqrt(4.5), about 2.121.
        double divisor = c.CWeight / denom;
        
        return (Double)Math.Sqrt((Double)divisor * c.S);

    }

    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        /* because Guid is a struct, it is *not* by reference, nor can it be :( */
        if (stack.ContainsKey(id))
        {
            c = stack[id];
            return;
        }
        else
        {
            throw new Exception("WeightedRollingStDev: Internal error - stored values cannot be located");
        }
    }

    public void Write(System.IO.BinaryWriter w)
    {
        if (c != null)
        {
            stack[id] = c; //this may be needlessly expensive, but it allows us to recover custom/super-method state after passback
        }
        w.Write(id.ToByteArray());
    }

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
        {
            stack.Remove(id);
        }

        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
        {
            return;
        }

        c.reset();

        m_Null = false;
    }
}
