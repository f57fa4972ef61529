/*
 * Computes a weighted rolling power mean as a SQL Server CLR user-defined type. CValue sums Weight
 * times Value to the power Power, and CWeight sums the weights. The result is their ratio raised
 * to 1/Power. With Power 0 it switches to weighted logs and exponentiates instead. For a positive
 * window, values and weights are kept side by side so the oldest term and its weight leave
 * together. The cumulant persists in a static dictionary keyed by the serialized Guid.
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
public class WeightedRollingPowerMean : INullable, IBinarySerialize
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

    public static WeightedRollingPowerMean Null
    {
        get
        {
            WeightedRollingPowerMean h = new WeightedRollingPowerMean();
            h.m_Null = true;
            return h;
        }
    }
    #endregion

    #region Methods

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static WeightedRollingPowerMean Parse(SqlString s)
    {
        // ensure user is entitled to use this code
        SqlRollingStats.ValidateKey();
        if (s.IsNull)
            return Null;
        int v = 0;
        if (!int.TryParse(s.Value, out v))
            throw new Exception(string.Format("WeightedRollingPowerMean: could not parse window argument '{0:G}' as an integer", s.Value));
        var ret = new WeightedRollingPowerMean();
        ret.c = new cumulant<double>(RTType.WeightedGeneralizedRollingMean, v);
        ret.id = Guid.NewGuid();
        ret.m_Null = false;
        return ret;
    }

    public double Result(double Value, double Weight, double Power, long Row)
    {
        c.row++;
        // Power 0 uses logarithms, which turns the result into a weighted geometric mean.
        double v;
        if (Power != 0)
            v = Math.Pow(Value,Power)*Weight;
        else
            v = Math.Log(Value)*Weight;
        if (Row > 0 && c.row != Row && Row != 1)
            throw new Exception(string.Format("WeightedRollingPowerMean: Row encountered out of sequence: was expecting {0:G} but got {1:G}.", c.row, Row));
        // Only Row 1 restarts; both lists are cleared so they stay aligned.
        if (Row == 1)
        {
            c.CValue = v;
            c.CWeight = Weight;
            if (c.window > 0)
            {
                c.values.Clear();
                c.weights.Clear();
                c.values.Add(v);
                c.weights.Add(Weight);
            }
            c.row = 1;
        }
        else
        {
            // The oldest term and its weight are removed together so the two sums cover the same
            // rows.
            if (c.row > c.window && c.window > 0)
            {
                c.CValue -= c.values[0];
                c.CWeight -= c.weights[0];
                c.values.RemoveAt(0);
                c.weights.RemoveAt(0);
            }
            c.CValue += v;
            c.CWeight += Weight;
            if (c.window > 0)
            {
                c.values.Add(v);
                c.weights.Add(Weight);
            }
        }
        // Example with Power 1, values 2 and 6 and weights 1 and 3: (2 + 18) / 4 = 5. With Power
        // 2, values 3 and 4 and equal weights, the result is sqrt(12.5) ≈ 3.536.
        if (Power != 0)
            return (double)Math.Pow(c.CValue / c.CWeight,1/Power);
        else
            return (double)Math.Exp(c.CValue / c.CWeight);
    }

    #endregion
    #region Binary Serialize implementation
    public void Read(BinaryReader r)
    {
        id = new Guid(r.ReadBytes(16));
        if (stack.ContainsKey(id))
            c = stack[id];
        else
            throw new Exception("WeightedGeneralizedRollingMean: Internal error - stored values cannot be located");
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
        // Removes the stored entry so that the shared dictionary stops holding this instance's
        // state.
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
