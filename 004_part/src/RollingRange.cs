/*
 * Reports a rolling range, meaning the maximum minus the minimum, as a SQL Server CLR user-defined
 * type. CValue holds the current maximum and CWeight the current minimum. With a positive window,
 * values holds the recent inputs so that an extreme which leaves the window can be replaced by
 * rescanning. The cumulant is kept across serialization in a static dictionary under the
 * instance's Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Server;
using Microsoft.Win32.SafeHandles;
using System.Data.SqlTypes;
using System.IO;

[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class RollingRange : INullable, IBinarySerialize
{

    #region precision
    private bool m_Null;
    #endregion

    private cumulant<double> c;
    private Guid id;
    static SQLCore.ThreadSafeDictionary<Guid, cumulant<double>> stack = new SQLCore.ThreadSafeDictionary<Guid, cumulant<double>>();

    #region Interface implementation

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

    public static RollingRange Null
    {
        get
        {
            RollingRange h = new RollingRange();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingRange Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("RollingRange: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new RollingRange();
        ret.c = new cumulant<double>(RTType.RollingRange, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, long Row)
    {
        c.row++;
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        // Either a caller-signalled restart or a fresh counter seeds both the maximum and the
        // minimum with the first value.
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
            // The new value updates the maximum and minimum before the oldest value is considered
            // for removal.
            if (Value > c.CValue)
                c.CValue = Value;
            if (Value < c.CWeight)
                c.CWeight = Value;
            // The value is added before eviction, so during the check below values holds window +
            // 1 entries and values[0] is the one leaving.
            if (c.window > 0)
                c.values.Add(Value);
            if (c.row > c.window && c.window > 0)
            {
                // A rescan is needed only when the outgoing value was the maximum; <= also catches
                // ties. Scanning from index 1 includes the new value.
                if (c.CValue <= c.values[0])
                {
                    if (c.window > 1)
                    {
                        c.CValue = c.values[1];
                        for (int i = 1; i < c.values.Count; i++)
                            if (c.values[i] > c.CValue)
                                c.CValue = c.values[i];
                    }
                    else
                        c.CValue = Value;
                }
                // The same rescan is applied for the minimum when the outgoing value was the
                // smallest.
                if (c.CWeight >= c.values[0])
                {
                    if (c.window > 1)
                    {
                        c.CWeight = c.values[1];
                        for (int i = 1; i < c.values.Count; i++)
                            if (c.values[i] < c.CWeight)
                                c.CWeight = c.values[i];
                    }
                    else
                        c.CWeight = Value;
                }
                c.values.RemoveAt(0);
            }
        }
        // Example with window 3, values [9, 2, 4] and new 3: the outgoing 9 was the maximum, so a
        // rescan of [2, 4, 3] gives 4, the minimum stays 2, and the range is 2.
        return c.CValue - c.CWeight;
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("RollingRange: Internal error - stored values cannot be located");
    }

    /// <summary>
    /// Only the id reaches the stream; the cumulant stays in stack under that id.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        if (c != null)
            stack[id] = c;
        w.Write(id.ToByteArray());
    }
    #endregion
    #region Accumulator

    [SqlMethod(IsMutator = true)]
    public void Clear()
    {
        if (stack.ContainsKey(id))
            stack.Remove(id);
        c = null;
    }

    [SqlMethod(IsMutator = true)]
    public void Reset()
    {
        if (c == null)
            return;
        c.reset();
        m_Null = false;
    }
    #endregion
}
