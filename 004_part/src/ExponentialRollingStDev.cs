/*
 * Tracks an exponentially smoothed standard deviation as a SQL Server CLR user-defined type,
 * updated one row per call to Result. CValue carries the smoothed mean and CWeight the smoothed
 * variance, whose square root is returned. Only the Guid id is serialized. Write stores the
 * cumulant under that id in the static per-type dictionary, Read looks it up again and throws if
 * it is gone, and Clear removes it.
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
public class ExponentialRollingStDev : INullable, IBinarySerialize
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
        // Returns CValue, which here holds the smoothed mean rather than the deviation that Result
        // returns.
        return c.CValue.ToString();
    }

    public bool IsNull
    {
        get
        {
            return m_Null;
        }
    }

    public static ExponentialRollingStDev Null
    {
        get
        {
            ExponentialRollingStDev h = new ExponentialRollingStDev();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static ExponentialRollingStDev Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("ExponentialRollingStDev: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new ExponentialRollingStDev();
        ret.c = new cumulant<double>(RTType.ExponentialRollingStDev, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, double Alpha, long Row)
    {
        c.row++;
        if (Alpha < 0 || Alpha > 1)
            throw new ArgumentException("ExponentialRollingStDev: the supplied smoothing factor of "+Alpha.ToString()+" is outside the acceptable range: the smoothing factor must be between 0 and 1");
        // Row values of zero or below are not checked; Row 1 always restarts the series.
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        if (Row == 1 || c.row == 1)
        {
            c.CValue = Value;
            // Starting the variance at zero makes the first row return 0, because the blend below
            // then adds Alpha times a zero squared difference.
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
            // On the second row, CWeight briefly holds the first value, so the seed variance below
            // can use both points once the mean has moved.
            if (c.row == 2)
                c.CWeight = c.CValue;
            c.CValue += (Value - c.CValue) * Alpha;
            if (c.row > c.window && c.window > 0)
            {
                // Scales the difference between the oldest kept value and its successor by (1 -
                // Alpha) to the power window, then drops the oldest value so values keeps window
                // entries.
                c.CValue += ((c.window > 1 ? c.values[1] : Value) - c.values[0]) * Math.Pow(1 - Alpha,c.window);
                c.values.RemoveAt(0);
            }
            if (c.window > 0)
                c.values.Add(Value);
        }
        // Example with 10 then 20 and Alpha 0.5: the mean becomes 15 and the seed variance is
        // ((10-15)^2 + (20-15)^2) / 2 = 25, so Result returns 5. Later rows blend in the squared
        // deviation from the updated mean with weight Alpha.
        if (c.row == 2)
            c.CWeight = (Math.Pow(c.CWeight - c.CValue, 2.0) + Math.Pow(Value - c.CValue, 2.0)) / 2.0;
        else
            c.CWeight = (1 - Alpha) * c.CWeight + Alpha * Math.Pow(Value - c.CValue, 2.0);

        return (double)Math.Sqrt(c.CWeight);
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("ExponentialRollingStDev: Internal error - stored values cannot be located");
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
