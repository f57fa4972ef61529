/*
 * Exposes an F distribution, with two degrees-of-freedom parameters, to SQL Server as a CLR
 * user-defined type and as static functions. The instance methods first call
 * SQLDistributions.ValidateKey, except the boolean shape queries and randomize, and then hand off
 * to the Distribution base class, which works on the dist object built from the two parameters.
 * Each static function builds a throwaway instance from its d1 and d2 arguments and calls the
 * matching instance method. Parse, Read and the two-argument constructor are the paths that set
 * both parameters and rebuild dist, so every usable value passes through one of them.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
using System.Collections;
using CSBoost.Distributions;

/// <summary>
/// UserDefined format means SQL Server persists values through the Read and Write overrides below,
/// and each serialized value, this class's 16 bytes plus whatever the base writes, must fit in 8000
/// bytes.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class FDistribution : Distribution, INullable, IBinarySerialize
{
    #region Serialization and Construction

    /// <summary>
    /// First degrees of freedom (d1), written first by Write and read first by Read; ToString
    /// labels it n.
    /// </summary>
    private double m_n;
    /// <summary>
    /// Second degrees of freedom (d2), serialized right after m_n; ToString labels it m.
    /// </summary>
    private double m_p;

    /// <summary>
    /// d1 and d2 go straight to fisher_f_distribution with no range check here, so any checking of
    /// their values is left to that class.
    /// </summary>
    public FDistribution(double d1, double d2)
    {
        m_n = d1;
        m_p = d2;
        // dist is the base-class field that the inherited pdf, cdf, mean and other methods
        // evaluate, so it must be rebuilt whenever m_n or m_p changes.
        dist = new CSBoost.Distributions.fisher_f_distribution(d1, d2);
    }

    /// <summary>
    /// SQL Server needs a public parameterless constructor to create an instance before calling
    /// Read; this one leaves m_n, m_p and dist unset, so callers must follow it with Read, Parse or
    /// the Null setup.
    /// </summary>
    public FDistribution()
    {
    }

    #endregion

    #region Utilities
    /// <summary>
    /// IsMutator lets SQL call this as a state-changing method on a stored value; it does no key
    /// check and only forwards to the base implementation.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    /// <summary>
    /// Each read-only method below has the same shape: the key check runs first and throws before
    /// any base computation happens, then the base evaluates dist at x. SystemDataAccess Read
    /// permits SQL Server system data to be read during the call.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Placed before base.pdf so that a failing check stops the call before any distribution
        // math runs.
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
    #endregion

    #region Properties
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

    /// <summary>
    /// Shares the pattern of the other instance methods, but whatever random state it uses belongs
    /// to the base class, which randomize also forwards to.
    /// </summary>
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
    /// RHS is passed through unchanged, so how it chooses between solutions for density value p is
    /// decided in the base class.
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
    /// The boolean shape queries from here to the end of the region carry no SqlMethod attribute
    /// and make no key check; they only return what the base reports for dist.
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

    #endregion

    #region Static Functions
    /// <summary>
    /// Static wrappers for calling from SQL without a stored instance: each reads d1.Value and
    /// d2.Value, which throws SqlNullValueException when either argument is SQL NULL, before the
    /// instance method, with its key check, runs.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        // A new instance, and a new fisher_f_distribution, is built on every call, so nothing
        // carries over between rows. For example, _pdf(2, 5, 10) evaluates the density of F(5, 10)
        // at 2.
        return new FDistribution(d1.Value, d2.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).chf(x);
    }
    /// <summary>
    /// Parameter-only statistics need no x; they take just d1 and d2 and follow the same
    /// build-then-delegate path.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).kurt_xs();
    }

    /// <summary>
    /// Because each call builds a fresh instance, any random state the base keeps starts over on
    /// every row.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).pdf_min();
    }

    /// <summary>
    /// Argument order here is p, RHS, d1, d2, unlike the instance method, which takes only p and
    /// RHS.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).percentilerank(x);
    }

    /// <summary>
    /// Like the instance shape queries, these wrappers have no SqlMethod attribute, but they still
    /// throw on NULL d1 or d2 through .Value.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).discrete();
    }

    public static SqlBoolean _inverted(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble d1, SqlDouble d2)
    {
        return new FDistribution(d1.Value, d2.Value).discontinuous_on_right();
    }
    #endregion

    #region Parsing
    /// <summary>
    /// The G format gives the shortest round-trip style text, so parameters 5 and 10 print as "F
    /// Distribution: n = 5, m = 10".
    /// </summary>
    public override string ToString()
    {
        return string.Format("F Distribution: n = {0:G}, m = {1:G}", m_n, m_p);
    }

    /// <summary>
    /// Builds a fresh instance on each get with only m_Null set; m_n and m_p stay 0 and dist is not
    /// built, so only the null flag is meaningful on it.
    /// </summary>
    public static FDistribution Null
    {
        get
        {
            FDistribution distribution = new FDistribution();
            distribution.m_Null = true;
            return distribution;
        }
    }

    /// <summary>
    /// Turns text of the form "d1,d2" into a value, for example "5,10" gives m_n = 5 and m_p = 10;
    /// a SQL NULL string throws at s.Value.
    /// </summary>
    public static FDistribution Parse(SqlString s)
    {
        FDistribution distribution = new FDistribution();
        string s2 = s.Value;
        // Splitting on every comma means the count check below rejects both "5" (one part) and
        // "5,10,2" (three parts).
        string[] arr = s2.Split(new char[] { ',' });
        // Anything other than exactly two parts fails with an ArgumentException before either
        // number is parsed.
        if (arr.Length != 2)
        {
            throw new ArgumentException("F distribution requires two arguments for degrees of freedom (d1, d2)");
        }
        else
        {
            // double.TryParse uses the current culture and allows surrounding whitespace, so "5,
            // 10" parses; with ||, a bad first value such as "a,10" fails without the second one
            // being tried.
            if (!double.TryParse(arr[0], out distribution.m_n)
                || !double.TryParse(arr[1], out distribution.m_p))
            {
                throw new System.ArgumentException("Could not parse arguments as (float, float)");
            }
        }
        // Built only after both numbers parse, so a failing input never leaves a partly set dist.
        distribution.dist = new CSBoost.Distributions.fisher_f_distribution(distribution.m_n, distribution.m_p);
        // Stated explicitly so that a parsed value always reports itself as not null, whatever the
        // base default is.
        distribution.m_Null = false;
        return distribution;
    }

    #endregion

    #region IBinarySerialize Members

    /// <summary>
    /// Reads in the same order Write writes: m_n, m_p, then the base part. Changing this order on
    /// either side would misread values that are already stored.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_n = r.ReadDouble();
        m_p = r.ReadDouble();
        // dist is not serialized; it is rebuilt from the two doubles just read, before the base
        // reads its own data.
        dist = new CSBoost.Distributions.fisher_f_distribution(m_n, m_p);
        // The base reads its bytes after this class's 16, which matches base.Write being called
        // last in Write.
        base.Read(r);
    }

    /// <summary>
    /// Writes two 8-byte doubles ahead of the base data; Read depends on this exact layout.
    /// </summary>
    public override void Write(System.IO.BinaryWriter w)
    {
        w.Write(m_n);
        w.Write(m_p);
        base.Write(w);
    }

    #endregion
    #region Parameter Estimation
    /// <summary>
    /// Fill-row method for FDistRands: SQL Server calls it once per enumerated item, and the
    /// unboxing cast throws InvalidCastException unless each item is a boxed double.
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        value = (double)item;
    }

    /// <summary>
    /// Table-valued function returning one FLOAT column named value; SQL Server enumerates the
    /// returned object and maps each item to a row through ParseDataRow.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable FDistRands(double d1, double d2, long count)
    {
        // Uses the constructor directly, so this path makes no key check before the enumeration is
        // handed back.
        FDistribution dist = new FDistribution((double)d1, (double)d2);
        // The inner fisher_f_distribution and the requested row count are passed to pseudolist,
        // which supplies the items that become the returned rows.
        pseudolist list = new pseudolist(dist.dist, count);
        return list;
    }

    #endregion
}
