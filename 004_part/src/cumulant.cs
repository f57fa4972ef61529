/*
 * Declares the statistic kinds and the mutable state record that the rolling types update in
 * place: running value, total weight, S, squared-weight sum, row counter, window size and, for
 * bounded windows, the stored values and weights.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;

public enum RTType
{
    WeightedRollingAvg = 0,
    RollingAvg = 1,
    RollingVar = 2,
    RollingStDev = 3,
    RollingStDevP = 4,
    WeightedRollingVarP = 5,
    WeightedRollingVar = 6,
    WeightedRollingStDevP = 7,
    WeightedRollingStDev = 8
}

public class cumulant<numbertype>
    where numbertype : struct
{
    public numbertype CValue { get; set;}
    public RTType CType { get; set; }
    public long row { get; set; }
    public double S { get; set; }
    public double CWeight { get; set; }
    public int window { get; set; } //to the caller, window -1 means unbounded window. Window 0 means no window (currentvalue only)
    public double lastresult { get; set; }
    public List<double> values { get; set; }
    public List<double> weights { get; set; }

    public cumulant() { } //for serialization

    public cumulant (RTType CType, int window) {
        this.CType = CType;
        this.window = window;
        values = new List<double>();
        weights = new List<double>();
    }

    /// <summary>
    /// Zeroes S and the counter only; the other totals and lists stay until a Row 1 call rewrites
    /// them.
    /// </summary>
    public void reset()
    {
        S = 0;
        row = 0;
    }
}
