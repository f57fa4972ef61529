/*
 * Maintains an exponentially smoothed variance as a SQL Server CLR user-defined type, one row per
 * Result call. The arithmetic matches the standard-deviation type, except that the variance in
 * CWeight is returned without a square root. State is held in a static dictionary keyed by the
 * instance's Guid. Write saves the cumulant there and writes only the Guid, Read restores it by
 * that Guid, and Clear deletes it.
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
public class ExponentialRollingVar : INullable, IBinarySerialize
{

    #region precision
    private bool m_Null;
    #endregion
    /// <summary>
    /// Holds the row counter, the smoothed mean in CValue, the variance in CWeight and, for a
    /// positive window, the most recent values.
    /// </summary>
    private cumulant<double> c;
    private Guid id;
    static SQLCore.ThreadSafeDictionary<Guid, cumulant<double>> stack = new SQLCore.ThreadSafeDictionary<Guid, cumulant<double>>();

    #region Interface implementation

    public override string ToString()
    {
        // Shows the smoothed mean, not the variance.
        return c.CValue.ToString();
    }

    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static ExponentialRollingVar Null
    {
        get
        {
            ExponentialRollingVar h = new ExponentialRollingVar();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static ExponentialRollingVar Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("ExponentialRollingVar: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new ExponentialRollingVar();
        ret.c = new cumulant<double>(RTType.ExponentialRollingVar, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, double Alpha, long Row)
    {
        c.row++;
        if (Alpha < 0 || Alpha > 1)
            throw new ArgumentException("ExponentialRollingVar: the supplied smoothing factor of "+Alpha.ToString()+" is outside the acceptable range: the smoothing factor must be between 0 and 1");
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        // A restart happens when the caller passes Row 1 or when the counter reaches 1 by itself
        // on a fresh or reset cumulant.
        if (Row == 1 || c.row == 1)
        {
            c.CValue = Value;
            c.CWeight = 0.0;
            if (c.window > 0)
            {
                c.values.Clear();
                c.values.Add(Value);
            }
            c.row = 1;
        }
        else
        {
            // Saves the first value so that both of the first two points feed the seed variance
            // after the mean is updated.
            if (c.row == 2)
                c.CWeight = c.CValue;
            c.CValue += (Value - c.CValue) * Alpha;
            if (c.row > c.window && c.window > 0)
            {
                c.CValue += ((c.window > 1 ? c.values[1] : Value) - c.values[0]) * Math.Pow(1 - Alpha,c.window);
                c.values.RemoveAt(0);
            }
            if (c.window > 0)
                c.values.Add(Value);
        }
        // Example with 4 then 8 and Alpha 0.25: the mean moves to 5 and the seed is ((4-5)^2 +
        // (8-5)^2) / 2 = 5. A third value of 5 leaves the mean at 5 and gives 0.75*5 + 0.25*0 =
        // 3.75.
        if (c.row == 2)
            c.CWeight = (Math.Pow(c.CWeight - c.CValue, 2.0) + Math.Pow(Value - c.CValue, 2.0)) / 2.0;
        else
            c.CWeight = (1 - Alpha) * c.CWeight + Alpha * Math.Pow(Value - c.CValue, 2.0);

        return c.CWeight;
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("ExponentialRollingVar: Internal error - stored values cannot be located");
    }

    /// <summary>
    /// Writing only the id keeps the stream within MaxByteSize 16; a null cumulant leaves any
    /// stored entry as it was.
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
