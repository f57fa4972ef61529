/*
 * Computes rolling statistics over an ordered stream of rows as SQL Server CLR user-defined types:
 * midrange, percentile rank, median, percentile, quartile, interquartile range and trimean. Each
 * type serializes only a 16-byte Guid, while its working state, a cumulant<double>, lives in a
 * static dictionary of that type keyed by the Guid. Write publishes the state under the key and
 * Read looks it up again. Parse builds an instance with a window size and a fresh Guid, and Result
 * is then called once per row with that row's number, where row 1 starts the sequence over. Clear
 * removes the dictionary entry and Reset restarts the state in place.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using SQLCore;

    #region statistics

    /// <summary>
    /// Rolling midrange, the mean of the largest and smallest value in the last window rows, or in
    /// all rows since the last restart when the window is zero or negative. MaxByteSize 16 is
    /// exactly the Guid that Write emits, which the user-defined format needs because it serializes
    /// through IBinarySerialize.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingMidRange:
        INullable, IBinarySerialize
    {
        /// <summary>
        /// Holds the state of every instance of this type, keyed by its id, because the serialized
        /// bytes carry only the id. Entries stay until Clear removes them, as nothing else here
        /// deletes one.
        /// </summary>
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        /// <summary>
        /// Set true by the Null property and false by Parse and Reset.
        /// </summary>
        bool m_Null;
        /// <summary>
        /// In Result, CValue is the running maximum, CWeight the running minimum, values the rows
        /// still in the window in arrival order, and row the number of rows since the last restart.
        /// </summary>
        cumulant<double> c;
        /// <summary>
        /// Key into stack; Parse assigns a fresh one and Read restores it from the serialized
        /// bytes.
        /// </summary>
        Guid id;

        /// <summary>
        /// Reports CValue, which for this type is the current maximum rather than the midrange.
        /// </summary>
        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        /// <summary>
        /// An instance with no state, used for SQL NULL; since c is null, Write stores nothing for
        /// it.
        /// </summary>
        public static RollingMidRange Null
        {
            get
            {
                RollingMidRange h = new RollingMidRange();
                h.m_Null = true;
                return h;
            }
        }

        /// <summary>
        /// Reads the window size from the text, so '5' gives a five-row window; zero or a negative
        /// number is accepted as is. The key check runs first, so it applies even when the argument
        /// is NULL. Text that is not an integer throws.
        /// </summary>
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingMidRange Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingMidRange: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingMidRange rr = new RollingMidRange();
            rr.c = new cumulant<double>(RTType.RollingMidRange, @window: w);
            // Gives each parsed value its own entry in stack, so separate variables do not share
            // state.
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        /// <summary>
        /// Adds one row and returns the midrange of the current window. Row is the caller's row
        /// number: 1 restarts, a positive value must equal the internal counter after it is
        /// advanced, and zero or a negative value skips the check. After rows 1 to 5 the counter
        /// becomes 6, so Row 6 passes, Row 7 throws and Row 1 starts over.
        /// </summary>
        public double Result(double Value, long Row)
        {
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            // Restart on Row 1 or when the counter has just reached 1: the value is both maximum
            // and minimum, and the window list is reseeded with it alone.
            if (Row == 1 || c.row == 1)
            {
                c.CValue = Value;
                c.CWeight = Value;
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value);
                }
                c.row = 1;
            }
            else
            {
                // The new value joins the list before the oldest leaves, so for one step the list
                // holds window + 1 entries and values[0] is the one leaving.
                if (Value > c.CValue) c.CValue = Value;
                if (Value < c.CWeight) c.CWeight = Value;
                if (c.window > 0)
                    c.values.Add(Value);
                // Window full. No listed value exceeds the maximum, so a maximum at or below
                // values[0] means the leaving value was the maximum, and it is rescanned from
                // index 1, skipping the leaving value but including the new one. With a one-row
                // window only the new value stays, so it becomes the maximum directly.
                if (c.row > c.window && c.window > 0)
                {
                    if (c.CValue <= c.values[0])
                        if (c.window > 1)
                        {
                            c.CValue = c.values[1];
                            for (int j = 1; j < c.values.Count; j++)
                            {
                                if (c.values[j] > c.CValue)
                                    c.CValue = c.values[j];
                            }
                        }
                        else
                            c.CValue = Value;

                    // Same test for the minimum. With window 3 and rows 4, 9, 1, 5, 2, row 5 sees
                    // the list 9, 1, 5, 2; the maximum 9 matches values[0] and is rescanned over
                    // 1, 5, 2 to give 5, while the minimum 1 stays.
                    if (c.CWeight >= c.values[0])
                        if (c.window > 1)
                        {
                            c.CWeight = c.values[1];
                            for (int j = 1; j < c.values.Count; j++)
                            {
                                if (c.values[j] < c.CWeight)
                                    c.CWeight = c.values[j];
                            }
                        }
                        else
                            c.CWeight = Value;

                    // Removed only after both rescans, which rely on the leaving value still
                    // sitting at index 0.
                    c.values.RemoveAt(0);
                }
            }
            // Halving each side before adding keeps max + min from overflowing to infinity near
            // double.MaxValue; in the example above, maximum 5 and minimum 1 give 2.5 + 0.5 = 3.
            return c.CValue / 2 + c.CWeight / 2;
        }

        /// <summary>
        /// Restores the key from the 16 bytes Write produced and fetches the state from stack.
        /// After Clear the entry is gone and a later Write with null state does not put it back, so
        /// this throws.
        /// </summary>
        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingMidRange: Internal error - stored values cannot be located");
        }

        /// <summary>
        /// Stores the state before emitting the key, so a later Read of these bytes finds the
        /// latest state. When c is null only the key is written.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        /// <summary>
        /// IsMutator lets SQL call this on a variable to change it. It frees this instance's entry
        /// in stack and drops the state.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        /// <summary>
        /// Restarts the state through cumulant.reset and marks the instance non-null; with no state
        /// it returns at once, so a Null instance stays null.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling percentile rank of Comparand among the window's values, from 0 at the smallest
    /// sample upward to 100. Result returns SqlDouble so it can yield NULL when no rank exists.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingPercentileRank:
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        /// <summary>
        /// Here CValue counts window values above Comparand, CWeight those below and S those equal.
        /// weights[0] is the largest value below Comparand, or double.MinValue if none, and
        /// weights[1] the smallest above, or double.MaxValue if none.
        /// </summary>
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingPercentileRank Null
        {
            get
            {
                RollingPercentileRank h = new RollingPercentileRank();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingPercentileRank Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingPercentileRank: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingPercentileRank rr = new RollingPercentileRank();
            rr.c = new cumulant<double>(RTType.RollingPercentileRank, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        /// <summary>
        /// Row handling matches RollingMidRange.Result. Each value is counted against the Comparand
        /// of the call that adds or removes it, so the counters describe the window only while
        /// every call of a sequence passes the same Comparand.
        /// </summary>
        public SqlDouble Result(double Value, double Comparand, long Row)
        {
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            int i, j;
           
            // Restart: counters and neighbours come from the single value. weights is rebuilt with
            // exactly two entries, which the code below indexes as [0] and [1].
            if (Row == 1 || c.row == 1)
            {
                c.CValue = Value > Comparand ? 1 : 0;
                c.CWeight = Value < Comparand ? 1 : 0;
                c.S = Value == Comparand ? 1 : 0;
                if (c.window > 0)
                {
                    c.values.Clear();
                    c.values.Add(Value); 
                }
                c.weights.Clear();
                c.weights.Add((c.CWeight == 1) ? Value : double.MinValue);
                c.weights.Add((c.CValue == 1) ? Value : double.MaxValue);
                c.row = 1;
            }
            else
            {
                // The leaving value is taken out before the new one is added, so each rescan from
                // index 1 sees only the values that stay, and the new value is then counted by the
                // block below. The oldest value leaves whichever counter held it; if it was the
                // nearest neighbour on its side, that neighbour is found again.
                if (c.row > c.window && c.window > 0)
                {
                    if (c.values[0] > Comparand)
                    {
                        c.CValue--;
                        if (c.weights[1] == c.values[0])
                        {
                            c.weights[1] = double.MaxValue;
                            for (i = 1; i < c.values.Count; i++)
                            {
                                if (c.values[i] > Comparand &&
                                    c.values[i] < c.weights[1])
                                    c.weights[1] = c.values[i];
                            }
                        }
                    }
                    else if (c.values[0] < Comparand)
                    {
                        c.CWeight--;
                        if (c.weights[0] == c.values[0])
                        {
                            c.weights[0] = double.MinValue;
                            for (j = 1; j < c.values.Count; j++)
                            {
                                if(c.values[j] < Comparand && 
                                    c.values[j] > c.weights[0]) 
                                    c.weights[0] = c.values[j];
                            }
                        }
                    }
                    else
                        c.S--;
                    c.values.RemoveAt(0);
                }
                if (c.window > 0)
                    c.values.Add(Value);
                // Counts the new value on its side of Comparand and moves that side's nearest
                // neighbour to it if it is closer.
                if (Value > Comparand)
                {
                    c.CValue++;
                    if (Value < c.weights[1])
                        c.weights[1] = Value;
                }
                else if (Value < Comparand)
                {
                    c.CWeight++;
                    if (Value > c.weights[0])
                        c.weights[0] = Value;
                }
                else
                    c.S++;
            }
            // NULL when Comparand lies outside the window's range: nothing is at or above it, or
            // nothing is at or below it.
            if (c.S + c.CValue == 0 || c.S + c.CWeight == 0)
                return SqlDouble.Null;
            // When Comparand matches no sample, the rank interpolates linearly between its two
            // neighbours. For example, with samples 1, 2, 4, 5 and Comparand 3: below = 2, above =
            // 2, S = 0. The result is (2 - 1 + (3 - 2) / (4 - 2)) / 3 * 100 = 50.
            // A Comparand that matches a sample is ranked by the count of samples below it; one
            // between two samples is placed from the position of its lower neighbour.
            double retval = (c.S == 0) ? c.CWeight - 1 : c.CWeight;
            // The denominator is n - 1, so a single sample has no rank (NULL).
            double dx = (c.CWeight + c.CValue + c.S - 1);
            if (dx == 0)
                return SqlDouble.Null;
            // Only reached with S equal to zero after the check above, so at least one sample lies
            // on each side and both neighbours are real samples. When Comparand matches a sample,
            // for example 4 among 1, 2, 3, 4, 5, the rank is 3 below over 4 giving 75.
            if (c.S == 0)
                retval += ((Comparand - c.weights[0]) / (c.weights[1] - c.weights[0]));
            return 100 * retval / dx; 
        }

        /// <summary>
        /// Same lookup as RollingMidRange.Read, against this type's own stack.
        /// </summary>
        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingPercentileRank: Internal error - stored values cannot be located");
        }

        /// <summary>
        /// State goes into stack before the key is written, as the matching Read expects.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        /// <summary>
        /// Frees the entry; Read of this id then throws.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling median. Window and row bookkeeping is left to cumulant.Accumulate, and the median is
    /// read from the state it leaves.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingMedian :
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingMedian Null
        {
            get
            {
                RollingMedian h = new RollingMedian();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingMedian Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingMedian: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingMedian rr = new RollingMedian();
            rr.c = new cumulant<double>(RTType.RollingMedian, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        /// <summary>
        /// Row rules match RollingMidRange.Result. The median comes from GetMedian over c.weights
        /// with CValue truncated to int, both as Accumulate left them.
        /// </summary>
        public double Result(double Value, long Row)
        {
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            // The counter has already been advanced, so a restart sets it back to 1 here, before
            // Accumulate, which also receives Row.
            if (Row == 1)
                c.row = 1;
            cumulant<double>.Accumulate(ref c, Value, Row);
            double retval = cumulant<double>.GetMedian(c.weights, (int)c.CValue);
            return retval;
        }

        /// <summary>
        /// Key lookup as in the other types, against RollingMedian's own stack.
        /// </summary>
        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingMedian: Internal error - stored values cannot be located");
        }

        /// <summary>
        /// Stores the state, when present, before writing the key.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling percentile of the window's values, with the percentile from 0 to 100 passed on each
    /// call.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingPercentile :
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingPercentile Null
        {
            get
            {
                RollingPercentile h = new RollingPercentile();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingPercentile Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingPercentile: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingPercentile rr = new RollingPercentile();
            rr.c = new cumulant<double>(RTType.RollingPercentile, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        public double Result(double Value, double Percentile, long Row)
        {
            // Checked before the row counter advances, so a rejected percentile leaves the
            // expected row number unchanged; 0 and 100 themselves pass.
            if (Percentile < 0.0 || Percentile > 100.0)
                throw new Exception(
                    string.Format(
                        "RollingPercentile: percentile must be between 0 and 100 (got {0:G}).",
                        Percentile));
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            // Restart: the counter goes back to 1 before Accumulate sees the row.
            if (Row == 1)
                c.row = 1;
            cumulant<double>.Accumulate(ref c, Value, Row);
            // The percentile is read after the new row has been accumulated, so it includes that
            // row.
            double retval = cumulant<double>.GetPercentile(ref c, Percentile);
            return retval;
        }

        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingPercentile: Internal error - stored values cannot be located");
        }

        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling quartile, numbered 0 to 4 and read as a percentile.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingQuartile :
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingQuartile Null
        {
            get
            {
                RollingQuartile h = new RollingQuartile();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingQuartile Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingQuartile: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingQuartile rr = new RollingQuartile();
            rr.c = new cumulant<double>(RTType.RollingQuartile, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        public double Result(double Value, int Quartile, long Row)
        {
            c.row++;
            // Quartiles 0 and 4 are accepted as well as 1 to 3.
            if (Quartile < 0 || Quartile > 4)
                throw new Exception(
                    string.Format(
                        "RollingQuartile: quartile must be between 0 and 4 (got {0:G}).",
                        Quartile));
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            if (Row == 1)
                c.row = 1;
            cumulant<double>.Accumulate(ref c, Value, Row);
            // Quartile q becomes percentile 25q, so 0 gives 0, 1 gives 25, 2 gives 50, 3 gives 75
            // and 4 gives 100.
            double retval = cumulant<double>.GetPercentile(ref c, Quartile * 25);
            return retval;
        }

        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingQuartile: Internal error - stored values cannot be located");
        }

        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling interquartile range, the 75th minus the 25th percentile of the window.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingInterQuartileRange :
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingInterQuartileRange Null
        {
            get
            {
                RollingInterQuartileRange h = new RollingInterQuartileRange();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingInterQuartileRange Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingInterQuartileRange: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingInterQuartileRange rr = new RollingInterQuartileRange();
            rr.c = new cumulant<double>(RTType.RollingInterQuartileRange, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        public double Result(double Value, long Row)
        {
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            if (Row == 1)
                c.row = 1;
            // A single Accumulate per row; both percentiles below are read from the same state, so
            // the row is counted once.
            cumulant<double>.Accumulate(ref c, Value, Row);
            double lowerquartile = cumulant<double>.GetPercentile(ref c, 25.0);
            double upperquartile = cumulant<double>.GetPercentile(ref c, 75.0);
            // For quartiles 2 and 10 the range is 8.
            return upperquartile - lowerquartile;
        }

        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingInterQuartileRange: Internal error - stored values cannot be located");
        }

        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Rolling trimean of the window, built from its quartiles and median.
    /// </summary>
    [Serializable]
    [SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
    public class RollingTriMean :
        INullable, IBinarySerialize
    {
        static readonly ThreadSafeDictionary<Guid, cumulant<double>> stack =
            new ThreadSafeDictionary<Guid, cumulant<double>>();

        bool m_Null;
        cumulant<double> c;
        Guid id;

        public override string ToString() { return c.CValue.ToString(); }

        public bool IsNull { get { return m_Null; } }

        public static RollingTriMean Null
        {
            get
            {
                RollingTriMean h = new RollingTriMean();
                h.m_Null = true;
                return h;
            }
        }

        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static RollingTriMean Parse(SqlString s)
        {
            SqlRollingStats.ValidateKey();
            if (s.IsNull) return Null;
            int w = 0;
            if (!(int.TryParse(s.Value, out w)))
                throw new Exception(
                    string.Format(
                        "RollingTriMean: could not parse window argument '{0:G}' as an integer",
                        s.Value));
            RollingTriMean rr = new RollingTriMean();
            rr.c = new cumulant<double>(RTType.RollingTriMean, @window: w);
            rr.id = Guid.NewGuid();
            rr.m_Null = false;
            return rr;
        }

        public double Result(double Value, long Row)
        {
            c.row++;
            if (Row > 0 && c.row != Row && Row != 1)
                throw new Exception(
                    string.Format(
                        "Row encountered out of sequence: was expecting {0:G} but got {1:G}.",
                        c.row, Row));
            if (Row == 1)
                c.row = 1;
            // All three percentiles below read the state after this one Accumulate.
            cumulant<double>.Accumulate(ref c, Value, Row);
            double lowerquartile = cumulant<double>.GetPercentile(ref c, 25.0);
            double upperquartile = cumulant<double>.GetPercentile(ref c, 75.0);
            double median = cumulant<double>.GetPercentile(ref c, 50.0);
            // Tukey's trimean counts the median twice: quartiles 2 and 10 with median 4 give (2 +
            // 8 + 10) / 4 = 5.
            return (lowerquartile + 2 * median + upperquartile) / 4;
        }

        /// <summary>
        /// Restores the key and fetches state from RollingTriMean's own stack, throwing if the
        /// entry is missing.
        /// </summary>
        public void Read(BinaryReader r)
        {
            id = new Guid(r.ReadBytes(16));
            if (stack.ContainsKey(id)) c = stack[id];
            else throw new Exception(
                "RollingTriMean: Internal error - stored values cannot be located");
        }

        public void Write(BinaryWriter w)
        {
            if (c != null) stack[id] = c;
            w.Write(id.ToByteArray());
        }

        /// <summary>
        /// Frees this instance's entry in stack and drops its state.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public void Clear()
        {
            if (stack.ContainsKey(id)) stack.Remove(id);
            c = null;
        }

        [SqlMethod(IsMutator = true)]
        public void Reset()
        {
            if (c == null) return;
            c.reset();
            m_Null = false;
        }
    }

    /// <summary>
    /// Kinds of statistic handed to the cumulant constructor; each Parse here passes the member
    /// named like its own class.
    /// </summary>
    enum RTType { RollingSum, RollingProd, RollingMax, RollingMin, RollingFirst,
                  RollingPrevious, RollingAvg, WeightedRollingAvg, ExponentialRollingAvg,
                  AdaptiveRollingAvg, RollingHarmonicMean, RollingGeometricMean, 
                  RollingTruncatedMean, RollingQuadraticMean, WeightedGeneralizedRollingMean,
                  RollingStDev, WeightedRollingStDev, RollingStDevP, WeightedRollingStDevP, 
                  ExponentialRollingStDevP, ExponentialRollingStDev, RollingVar, 
                  RollingVarP, WeightedRollingVar, WeightedRollingVarP, ExponentialRollingVarP, 
                  ExponentialRollingVar, RollingInterquartileMean, RollingTriMean, 
                  RollingInterQuartileRange, RollingQuartile, RollingPercentile,
                  RollingPercentileRank, RollingRange, RollingMedian,
                  RollingMidRange, RollingMode, NumberSplice, TimeSplice
                }
        #endregion statistics
