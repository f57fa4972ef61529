/*
 * Exposes a chi-squared distribution, with one degrees-of-freedom parameter, to SQL Server as a
 * CLR user-defined type, plus static functions that take that parameter directly. Numeric instance
 * methods call SQLDistributions.ValidateKey and then delegate to the Distribution base, which
 * works through the chisquared_distribution object held in dist. The boolean shape queries skip
 * that call. Each static underscore method builds a throwaway instance from k and forwards to the
 * matching instance method. Parse and Read both rebuild dist from m_df, and Write emits m_df ahead
 * of the base's data, so Read must consume the stream in the same order.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Collections;
using CSBoost.Distributions;

/// <summary>
/// The Chi-Squared distribution is a continuous univariate distribution which is frequently used to test the null hypothesis in independence tests and goodness of fit tests. It is also a special case of the gamma distribution.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class ChiSquaredDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Degrees of freedom. It is the only state this class adds to the base: Write serializes it
    /// first, Read restores it first, and ToString prints it as nu.
    /// </summary>
    private double m_df;

    /// <summary>
    /// k is passed to chisquared_distribution unchecked, so any range checking on the degrees of
    /// freedom happens there or not at all.
    /// </summary>
    public ChiSquaredDistribution(double k)
    {
        this.m_df = k;
        this.dist = new chisquared_distribution(m_df);
    }

    /// <summary>
    /// Leaves m_df at 0 and does not build dist. A Format.UserDefined type needs a public
    /// parameterless constructor. Null, Parse and Read each rely on it and then fill in the state
    /// they need themselves.
    /// </summary>
    public ChiSquaredDistribution()
    {

    }

    /// <summary>
    /// IsMutator lets SQL call this as a method that changes the stored value. Here it only
    /// forwards to the base implementation.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Every numeric query runs ValidateKey first, so the base computation is reached only when
        // that call returns normally.
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdfc(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantilec(SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble hazard(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble chf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mean()
    {
        SQLDistributions.ValidateKey();
        return base.mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mode()
    {
        SQLDistributions.ValidateKey();
        return base.mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble median()
    {
        SQLDistributions.ValidateKey();
        return base.median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble var()
    {
        SQLDistributions.ValidateKey();
        return base.var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble stdev()
    {
        SQLDistributions.ValidateKey();
        return base.stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble skew()
    {
        SQLDistributions.ValidateKey();
        return base.skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt()
    {
        SQLDistributions.ValidateKey();
        return base.kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt_xs()
    {
        SQLDistributions.ValidateKey();
        return base.kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble rand()
    {
        SQLDistributions.ValidateKey();
        return base.rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_from()
    {
        SQLDistributions.ValidateKey();
        return base.range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_to()
    {
        SQLDistributions.ValidateKey();
        return base.range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_from()
    {
        SQLDistributions.ValidateKey();
        return base.support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_to()
    {
        SQLDistributions.ValidateKey();
        return base.support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_max()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_min()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_min();
    }


    /// <summary>
    /// RHS is forwarded unchanged, so its meaning is whatever the base pdf_inv gives it.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentilerank(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.percentilerank(x);
    }

    /// <summary>
    /// The shape queries carry no SqlMethod attribute and do not call ValidateKey, unlike the
    /// numeric queries above.
    /// </summary>
    public override SqlBoolean symmetric()
    {
        return base.symmetric();
    }

    public override SqlBoolean unimodal()
    {
        return base.unimodal();
    }

    public override SqlBoolean discrete()
    {
        return base.discrete();
    }

    public override SqlBoolean inverted()
    {
        return base.inverted();
    }

    public override SqlBoolean strictly_increasing()
    {
        return base.strictly_increasing();
    }

    public override SqlBoolean strictly_decreasing()
    {
        return base.strictly_decreasing();
    }

    public override SqlBoolean discontinuous_on_left()
    {
        return base.discontinuous_on_left();
    }

    public override SqlBoolean discontinuous_on_right()
    {
        return base.discontinuous_on_right();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble k)
    {
        // k.Value throws SqlNullValueException when k is SQL NULL, while a NULL x is left to the
        // instance method to handle. For example, _cdf(3.84, 1) builds an instance with one degree
        // of freedom and returns its cdf at 3.84, which for that distribution is about 0.95.
        return new ChiSquaredDistribution(k.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble k)
    {
        // Like every static helper, this one makes a new instance on each call, so nothing carries
        // over from one call to the next.
        return new ChiSquaredDistribution(k.Value).mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble k)
    {
        // A fresh instance is built for each draw, so consecutive calls share no instance state,
        // and randomize on a stored value has no effect here.
        return new ChiSquaredDistribution(k.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).pdf_min();
    }


    /// <summary>
    /// The parameter order puts k last, after the two arguments forwarded to pdf_inv, matching the
    /// other helpers where k trails the point or probability.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).percentilerank(x);
    }

    /// <summary>
    /// The boolean helpers still construct a full instance, including dist, just to answer a shape
    /// question, and none of them goes through ValidateKey.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).discrete();
    }

    public static SqlBoolean _inverted(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble k)
    {
        return new ChiSquaredDistribution(k.Value).discontinuous_on_right();
    }

    public override string ToString()
    {
        // G format prints the shortest round-trip form. For example, m_df = 2.5 gives "ChiSquared
        // Distribution: nu = 2.5".
        return string.Format("ChiSquared Distribution: nu = {0:G}", m_df);
    }

    /// <summary>
    /// The static Null property is what INullable UDTs expose for SQL NULL. It returns a new
    /// instance each time with m_Null set, m_df left at 0 and no dist built.
    /// </summary>
    public static ChiSquaredDistribution Null
    {
        get
        {
            ChiSquaredDistribution h = new ChiSquaredDistribution();
            h.m_Null = true;
            return h;
        }
    }

    public static ChiSquaredDistribution Parse(SqlString s)
    {
        ChiSquaredDistribution g = new ChiSquaredDistribution();
        // A NULL or empty string yields a distribution with one degree of freedom rather than an
        // error or a NULL value.
        if (s.IsNull || s.Value == "")
            g.m_df = 1;
        else
        {
            // The text is split on commas before any number is parsed. "4" gives one element and
            // m_df = 4, while "4,2" or a decimal-comma form such as "1,5" gives two elements and
            // is rejected by the length check.
            string[] vals = s.Value.Split(',');
            if (vals.Length != 1)
                throw new ArgumentException("ChiSquared distribution requires one argument (k)");
            // double.TryParse uses the current culture. On failure it leaves m_df at 0, but the
            // exception is thrown before that value can be used.
            if (!double.TryParse(vals[0], out g.m_df))
                throw new ArgumentException("Could not parse argument as (float)");
        }
        // dist is built only once m_df is final, and m_Null is cleared explicitly so the parsed
        // value is never treated as SQL NULL.
        g.dist = new chisquared_distribution(g.m_df);
        g.m_Null = false;
        return g;
    }

    public override void Read(System.IO.BinaryReader r)
    {
        // Reading m_df first mirrors Write. dist is then rebuilt from that value before base.Read
        // consumes the rest of the stream.
        m_df = r.ReadDouble();
        dist = new chisquared_distribution(m_df);
        base.Read(r);
    } 

    public override void Write(System.IO.BinaryWriter w)
    {
        // This field must stay ahead of base.Write. Reordering these two lines would make Read
        // take base data as the degrees of freedom.
        w.Write(m_df);
        base.Write(w);
    }

    /// <summary>
    /// Fill-row method for ChiSquaredDistRands: each item the returned enumerable yields becomes
    /// the FLOAT column value. The cast unboxes, so an item that is not a boxed double throws
    /// InvalidCastException.
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        value = (double)item;
    }

    /// <summary>
    /// The table-valued function's TableDefinition names one FLOAT column, value, which
    /// ParseDataRow fills for each item enumerated from the returned collection.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable ChiSquaredDistRands(double k, int n)
    {
        // Only the constructor is used here, so no ValidateKey call happens on this path. The
        // instance exists to build dist from k.
        var dist = new ChiSquaredDistribution(k);
        // The underlying chisquared_distribution and n are handed to pseudolist, and SQL Server
        // enumerates that object to produce the rows.
        pseudolist l = new pseudolist(dist.dist, n);
        return l;
    }
}
