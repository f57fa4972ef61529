/*
 * Gives a rolling root mean square as a SQL Server CLR user-defined type. It averages squared
 * inputs in CValue and returns the square root. A positive window limits the average to the latest
 * window squares, which are kept in values; otherwise every row since the last restart counts.
 * State crosses serialization through a static dictionary keyed by the instance's Guid.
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
public class RollingQuadraticMean : INullable, IBinarySerialize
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

    public static RollingQuadraticMean Null
    {
        get
        {
            RollingQuadraticMean h = new RollingQuadraticMean();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingQuadraticMean Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("RollingQuadraticMean: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new RollingQuadraticMean();
        ret.c = new cumulant<double>(RTType.RollingQuadraticMean, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, long Row)
    {
        c.row++;
        // Squares first, so negative inputs count by magnitude.
        double v = Value * Value;
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        // Only Row 1 restarts; an untracked first call relies on the incremental step dividing by
        // 1.
        if (Row == 1)
        {
            c.CValue = v;
            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(v);
            }
            c.row = 1;
        }
        else
        {
            // The oldest square is swapped for the new one, each scaled by 1/window, so the mean
            // stays over exactly window entries.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue -= c.values[0] / c.window;
                c.values.RemoveAt(0);
                c.CValue += v / c.window;
            }
            else
                c.CValue += (v - c.CValue) / c.row;
            if (c.window > 0)
                c.values.Add(v);
        }
        // Example with 3 then 4: the mean of 9 and 16 is 12.5, so Result returns about 3.536.
        return (double)Math.Sqrt(c.CValue);
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("RollingQuadraticMean: Internal error - stored values cannot be located");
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
        // A Null instance has no cumulant, so there is nothing to reset.
        if (c == null)
            return;
        c.reset();
        m_Null = false;
    }
    #endregion
}
