/*
 * Produces a rolling harmonic mean as a SQL Server CLR user-defined type. It sums reciprocals in
 * CValue and divides the number of terms by that sum. For a positive window, the reciprocals in
 * values let the oldest term leave the sum, so the count stays at window. The cumulant persists
 * between calls in a static dictionary keyed by the Guid, which is the only thing serialized.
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
public class RollingHarmonicMean : INullable, IBinarySerialize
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

    public static RollingHarmonicMean Null
    {
        get
        {
            RollingHarmonicMean h = new RollingHarmonicMean();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static RollingHarmonicMean Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("RollingHarmonicMean: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new RollingHarmonicMean();
        ret.c = new cumulant<double>(RTType.RollingHarmonicMean, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, long Row)
    {
        // Number of reciprocals currently in CValue; it is the numerator of the result.
        double N = 0.0;
        c.row++;
        // Zero is rejected because its reciprocal is taken; negative values are allowed.
        if (Value == 0)
            throw new Exception(string.Format("RollingHarmonicMean: all values must be != 0 (got {0:G})", Value)); 
        double v = 1/Value;
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        if (Row == 1)
        {
            c.CValue = v;
            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(v);
            }
            c.row = 1;
            N = 1;
        }
        else
        {
            // At full window the oldest reciprocal leaves the sum and the term count stays fixed
            // at window.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue -= c.values[0];
                c.values.RemoveAt(0);
                N = c.window;
            }
            else
                N = c.row;
            c.CValue += v;
            if (c.window > 0)
                c.values.Add(v);
        }

        // Example with 1, 2 and 4: the sum is 1 + 0.5 + 0.25 = 1.75, giving 3 / 1.75 ≈ 1.714.
        return N/c.CValue;
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("RollingHarmonicMean: Internal error - stored values cannot be located");
    }

    public void Write(BinaryWriter w)
    {
        if (c != null)
            stack[id] = c;
        w.Write(id.ToByteArray());
    }
    #endregion
    #region Accumulator

    /// <summary>
    /// After this the id no longer resolves, so a later Read throws.
    /// </summary>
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
