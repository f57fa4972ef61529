/*
 * Computes a rolling geometric mean as a SQL Server CLR user-defined type by averaging natural
 * logarithms and exponentiating the result. Without a positive window the average covers every row
 * since the last restart. Otherwise it covers the latest window rows, with the log values kept in
 * values. Each instance's cumulant is stored in a static dictionary under its Guid across
 * serialization. Clear removes that entry.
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
public class RollingGeometricMean : INullable, IBinarySerialize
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

    public static RollingGeometricMean Null
    {
        get
        {
            RollingGeometricMean h = new RollingGeometricMean();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingGeometricMean Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("RollingGeometricMean: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new RollingGeometricMean();
        ret.c = new cumulant<double>(RTType.RollingGeometricMean, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, long Row)
    {
        c.row++;
        // Positive input is required because Math.Log is taken next.
        if (Value <= 0)
            throw new Exception(string.Format("RollingGeometricMean: all values must be > 0 (got {0:G})", Value));
        double lnv = Math.Log(Value);
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        // Only Row 1 restarts. When the counter reaches 1 on its own, the incremental mean below
        // divides by 1 and so also sets CValue to lnv.
        if (Row == 1)
        {
            c.CValue = lnv;
            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(lnv);
            }
            c.row = 1;
        }
        else
        {
            // With a full window the mean shifts by one entry: the oldest log leaves and the new
            // one enters, each weighted by 1/window.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue -= c.values[0]/c.window;
                c.values.RemoveAt(0);
                c.CValue += lnv/c.window;
            }
            else
                c.CValue += (lnv - c.CValue) / c.row;
            if (c.window > 0)
                c.values.Add(lnv);
        }

        return (double)Math.Exp(c.CValue);
    }


    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        // Throws if the cumulant was never written under this id or Clear has removed it.
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("RollingGeometricMean: Internal error - stored values cannot be located");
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
