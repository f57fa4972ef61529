/*
 * Keeps an exponentially smoothed average as a SQL Server CLR user-defined type, fed one row per
 * call to Result. Parse builds an instance holding a window size, a fresh Guid and its own
 * cumulant. Serialization writes only that 16-byte Guid. Write parks the cumulant in the static
 * per-type dictionary, and Read fetches it back by id, so the running state lives in that
 * dictionary between calls. Clear drops the entry, and Reset reinitialises the cumulant in place.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Server;
using Microsoft.Win32.SafeHandles;
using System.Data.SqlTypes;
using System.IO;
using System.Security.Cryptography;

[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 16)]
public class ExponentialRollingAvg : INullable, IBinarySerialize
{

    #region precision
    private bool m_Null;
    #endregion

    private cumulant<double> c;
    private Guid id;
    /// <summary>
    /// Shared by every instance of this type and keyed by each instance's id; an entry stays until
    /// Clear removes it.
    /// </summary>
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

    public static ExponentialRollingAvg Null
    {
        get
        {
            ExponentialRollingAvg h = new ExponentialRollingAvg();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static ExponentialRollingAvg Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("ExponentialRollingAvg: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new ExponentialRollingAvg();
        // With a window of zero or less no history is kept, so smoothing runs over every row since
        // the last restart.
        ret.c = new cumulant<double>(RTType.ExponentialRollingAvg, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, double Alpha, long Row)
    {
        c.row++;
        if (Alpha < 0 || Alpha > 1)
            throw new ArgumentException("ExponentialRollingAvg: the supplied smoothing factor of "+Alpha.ToString()+" is outside the acceptable range: the smoothing factor must be between 0 and 1");
        // A Row of zero or below skips this sequence check, and Row 1 passes it because it
        // restarts the series.
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        if (Row == 1 || c.row == 1)
        {
            c.CValue = Value;
            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(Value);
            }
            c.row = 1;
        }
        else
        {

            // Plain smoothing step: with CValue 10, Value 20 and Alpha 0.5 the average becomes 15.
            c.CValue += (Value - c.CValue) * Alpha;
            // Past the window, values holds exactly window entries. The oldest entry's effect is
            // adjusted using the difference from its successor (or from the current value when
            // window is 1), scaled by (1 - Alpha) to the power window, and then the entry is
            // dropped.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue += ((c.window > 1 ? c.values[1] : Value) - c.values[0]) * (1 - Alpha) * Math.Pow(1 - Alpha,c.window - 1);
                c.values.RemoveAt(0);
            }
            if (c.window > 0)
                c.values.Add(Value);
        }
        return c.CValue;
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("ExponentialRollingAvg: Internal error - stored values cannot be located");
    }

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
