using System;
using System.Collections;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.Server;

using CSBoost.Distributions;
using CSBoost.Random;

/// <summary>
/// The licence hook that every numeric method of the distribution types calls.
/// </summary>
public static class SQLDistributions
{
    internal static void ValidateKey()
    {
    }
}

/// <summary>
/// The base of the distribution types. It holds the CSBoost distribution that the subclasses build
/// and the instance's random state, and answers every method from that distribution. SqlDouble
/// cannot hold an infinite or NaN value, so such a result (an unbounded support end, an undefined
/// moment) comes back as SQL NULL; so does every method of a Null instance.
/// </summary>
[Serializable]
public class Distribution : INullable, IBinarySerialize
{
    public distribution dist;
    protected bool m_Null;

    /// <summary>
    /// The random state: saved by Write and restored by Read, so rand() on a stored value draws the
    /// same value until randomize() re-seeds it.
    /// </summary>
    generator m_random = new generator();

    public Distribution()
    {
    }

    public bool IsNull
    {
        get { return m_Null; }
    }

    /// <summary>Subclasses write their parameters first, then call base.Write.</summary>
    public virtual void Write(BinaryWriter w)
    {
        w.Write(m_random.state);
    }

    public virtual void Read(BinaryReader r)
    {
        m_random.state = r.ReadUInt64();
    }

    public virtual void randomize()
    {
        m_random = new generator();
    }

    static SqlDouble Result(double value)
    {
        return double.IsNaN(value) || double.IsInfinity(value) ? SqlDouble.Null : new SqlDouble(value);
    }

    SqlDouble Of(Func<distribution, double> f)
    {
        return m_Null || dist == null ? SqlDouble.Null : Result(f(dist));
    }

    SqlDouble Of(SqlDouble x, Func<distribution, double, double> f)
    {
        return x.IsNull ? SqlDouble.Null : Of(d => f(d, x.Value));
    }

    SqlBoolean Is(Func<bool> f)
    {
        return m_Null || dist == null ? SqlBoolean.Null : new SqlBoolean(f());
    }

    public virtual SqlDouble pdf(SqlDouble x) { return Of(x, (d, v) => d.pdf(v)); }
    public virtual SqlDouble cdf(SqlDouble x) { return Of(x, (d, v) => d.cdf(v)); }
    public virtual SqlDouble cdfc(SqlDouble x) { return Of(x, (d, v) => d.cdfc(v)); }
    public virtual SqlDouble quantile(SqlDouble p) { return Of(p, (d, v) => d.quantile(v)); }
    public virtual SqlDouble quantilec(SqlDouble q) { return Of(q, (d, v) => d.quantilec(v)); }
    public virtual SqlDouble hazard(SqlDouble x) { return Of(x, (d, v) => d.hazard(v)); }
    public virtual SqlDouble chf(SqlDouble x) { return Of(x, (d, v) => d.chf(v)); }
    public virtual SqlDouble mean() { return Of(d => d.mean()); }
    public virtual SqlDouble mode() { return Of(d => d.mode()); }
    public virtual SqlDouble median() { return Of(d => d.median()); }
    public virtual SqlDouble var() { return Of(d => d.variance()); }
    public virtual SqlDouble stdev() { return Of(d => d.standard_deviation()); }
    public virtual SqlDouble skew() { return Of(d => d.skewness()); }
    public virtual SqlDouble kurt() { return Of(d => d.kurtosis()); }
    public virtual SqlDouble kurt_xs() { return Of(d => d.kurtosis_excess()); }
    public virtual SqlDouble range_from() { return Of(d => d.range_from()); }
    public virtual SqlDouble range_to() { return Of(d => d.range_to()); }
    public virtual SqlDouble support_from() { return Of(d => d.support_from()); }
    public virtual SqlDouble support_to() { return Of(d => d.support_to()); }

    /// <summary>One draw from the distribution with the instance's random state (inverse transform).</summary>
    public virtual SqlDouble rand() { return Of(d => d.quantile(m_random.uniform())); }

    /// <summary>The density at the mode.</summary>
    public virtual SqlDouble pdf_max() { return Of(d => d.pdf(d.mode())); }

    /// <summary>
    /// The lowest density over the support: at its ends (0 at an unbounded end), or inside it where
    /// the density dips lowest between two points of the grid.
    /// </summary>
    public virtual SqlDouble pdf_min()
    {
        return Of(d =>
        {
            double[] density = Grid(d, out double[] at);
            int low = Array.IndexOf(density, density.Min());
            double inside = low > 0 && low < density.Length - 1 && !d.discrete
                ? d.pdf(CSBoost.Math.tools.maximise(x => -d.pdf(x), at[low - 1], at[low + 1])) : double.PositiveInfinity;
            return Math.Min(inside, Math.Min(EndDensity(d, d.support_from()), EndDensity(d, d.support_to())));
        });
    }

    static double EndDensity(distribution d, double end)
    {
        return double.IsInfinity(end) ? 0 : d.pdf(end);
    }

    /// <summary>The x where the density equals p: right of the mode when RHS is true, else left of it.</summary>
    public virtual SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        if (p.IsNull || RHS.IsNull) return SqlDouble.Null;
        return Of(d =>
        {
            double mode = d.mode();
            if (p.Value > d.pdf(mode) || p.Value < 0) return double.NaN;
            if (RHS.Value)
                return CSBoost.Math.tools.solve(x => -d.pdf(x), -p.Value, mode, d.support_to(), mode);
            return CSBoost.Math.tools.solve(d.pdf, p.Value, d.support_from(), mode, mode);
        });
    }

    /// <summary>The value below which p percent of the distribution lies (p from 0 to 100).</summary>
    public virtual SqlDouble percentile(SqlDouble p) { return Of(p, (d, v) => d.quantile(v / 100)); }

    /// <summary>The percentage of the distribution at or below x (0 to 100).</summary>
    public virtual SqlDouble percentilerank(SqlDouble x) { return Of(x, (d, v) => 100 * d.cdf(v)); }

    /// <summary>
    /// The shape tests look at the density on a grid of quantiles across the support.
    /// </summary>
    double[] Grid(distribution d, out double[] at)
    {
        const int n = 200;
        at = new double[n + 1];
        double[] density = new double[n + 1];
        for (int i = 0; i <= n; i++)
        {
            at[i] = d.quantile(0.001 + 0.998 * i / n);
            density[i] = d.pdf(at[i]);
        }
        return density;
    }

    /// <summary>Symmetry about the median, or for a discrete type about the midpoint of its quartiles.</summary>
    public virtual SqlBoolean symmetric()
    {
        return Is(() =>
        {
            double q1 = dist.quantile(0.25), q3 = dist.quantile(0.75), spread = q3 - q1;
            double m = dist.discrete ? (q1 + q3) / 2 : dist.median();
            for (int i = 1; i <= 20; i++)
            {
                double left = dist.pdf(m - spread * i / 8), right = dist.pdf(m + spread * i / 8);
                if (Math.Abs(left - right) > 1e-9 * Math.Max(1, Math.Abs(left))) return false;
            }
            return true;
        });
    }

    public virtual SqlBoolean unimodal()
    {
        return Is(() =>
        {
            double[] density = Grid(dist, out _);
            bool falling = false;
            for (int i = 1; i < density.Length; i++)
            {
                if (density[i] < density[i - 1]) falling = true;
                else if (density[i] > density[i - 1] && falling) return false;
            }
            return true;
        });
    }

    public virtual SqlBoolean discrete() { return Is(() => dist.discrete); }
    public virtual SqlBoolean inverted() { return Is(() => dist.inverted); }

    public virtual SqlBoolean strictly_increasing()
    {
        return Is(() => Monotone(+1));
    }

    public virtual SqlBoolean strictly_decreasing()
    {
        return Is(() => Monotone(-1));
    }

    bool Monotone(int sign)
    {
        double[] density = Grid(dist, out double[] at);
        for (int i = 1; i < density.Length; i++)
            if (at[i] > at[i - 1] && sign * (density[i] - density[i - 1]) <= 0) return false;
        return true;
    }

    /// <summary>A density that does not fall to 0 at a finite end of the support jumps there.</summary>
    public virtual SqlBoolean discontinuous_on_left()
    {
        return Is(() => !double.IsInfinity(dist.support_from()) && dist.pdf(dist.support_from()) != 0);
    }

    public virtual SqlBoolean discontinuous_on_right()
    {
        return Is(() => !double.IsInfinity(dist.support_to()) && dist.pdf(dist.support_to()) != 0);
    }
}

/// <summary>
/// The rows of the *DistRands table functions: n draws from a distribution, each a boxed double.
/// </summary>
public class pseudolist : IEnumerable
{
    readonly distribution dist;
    readonly long n;

    public pseudolist(distribution dist, long n)
    {
        this.dist = dist;
        this.n = n;
    }

    public IEnumerator GetEnumerator()
    {
        generator random = new generator();
        for (long i = 0; i < n; i++)
            yield return dist.quantile(random.uniform());
    }
}
