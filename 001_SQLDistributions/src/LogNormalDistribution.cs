/*
 * Exposes a log-normal distribution to SQL Server as a CLR user-defined type, along with static
 * scalar helpers and a table-valued function. An instance holds a location and a scale and keeps a
 * CSBoost lognormal_distribution built from them in the inherited dist field; every override here
 * forwards to the base Distribution class, which does the actual computing. The numeric instance
 * methods call SQLDistributions.ValidateKey before forwarding, while the boolean property methods
 * skip it. The static underscore methods build a throwaway instance from their two parameters on
 * each call, so they work without a stored UDT value. Instances come from the two-argument
 * constructor, Parse, Null, or Read, and each path except Null rebuilds dist from location and
 * scale.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

/// <summary>
/// Serializable together with Format.UserDefined means SQL Server persists values through the Read
/// and Write methods below rather than a native layout; MaxByteSize 8000 caps the serialized bytes,
/// including whatever base.Write adds.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class LogNormalDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Location parameter; together with m_scale it is the only state this class serializes itself,
    /// and dist is rebuilt from these two whenever a value is created or read.
    /// </summary>
    double m_location;
    /// <summary>
    /// Scale parameter, handed unchanged to the CSBoost constructor; this class does no range check
    /// on it.
    /// </summary>
    double m_scale;

    #region Cons/Decon

    /// <summary>
    /// Stores both parameters and builds the CSBoost object in dist, which the inherited
    /// calculation methods read; every static helper and LogNormalDistRands goes through this
    /// constructor.
    /// </summary>
    public LogNormalDistribution(double location, double scale)
    {
        this.m_location = location;
        this.m_scale = scale;

        dist = new CSBoost.Distributions.lognormal_distribution(m_location, m_scale);
    }

    /// <summary>
    /// Leaves dist unassigned and both parameters at 0.0; whoever uses it (Null, Parse, or SQL
    /// Server before calling Read) must set the fields and dist before any calculation method runs.
    /// </summary>
    public LogNormalDistribution()
    {
        return;
    }

    #endregion
    #region mutators

    /// <summary>
    /// Marked IsMutator so SQL Server lets it change a stored value, for example in an UPDATE that
    /// calls it on a column; all the work is done by the base class.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    #endregion
    #region Distibution Line Functions

    /// <summary>
    /// Each numeric method in this region follows one pattern: SQLDistributions.ValidateKey runs
    /// first, so if it throws the base computation never starts; each also declares
    /// SystemDataAccess Read alongside that check.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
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
    /// The extra SqlBoolean RHS is forwarded unchanged together with p; its meaning is settled in
    /// the base Distribution.pdf_inv.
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

    #endregion
    #region Distribution Bool Functions

    /// <summary>
    /// Unlike the numeric methods, these boolean property methods carry no SqlMethod attribute and
    /// do not call SQLDistributions.ValidateKey; they go straight to the base.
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
    #region Statics

    /// <summary>
    /// Each static helper constructs a new instance from location.Value and scale.Value on every
    /// call, so nothing is kept between rows; reading .Value on a NULL SqlDouble throws
    /// SqlNullValueException, so a NULL parameter fails here instead of returning NULL. The
    /// instance method called afterwards performs the key check.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).pdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).quantile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x,
                                  SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).chf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).mean();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).mode();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).median();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).var();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).stdev();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).skew();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).kurt();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).kurt_xs();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).rand();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).range_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).range_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).support_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).support_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).pdf_max();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).pdf_min();
    }
    /// <summary>
    /// Keeps p and RHS first and appends location and scale last, the same placement of
    /// distribution parameters as in the other statics.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).pdf_inv(p, RHS);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).percentile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).percentilerank(x);
    }
    /// <summary>
    /// These boolean statics have no SqlMethod attribute and reach no key check, because the
    /// instance methods they call skip it.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).discrete();
    }
    public static SqlBoolean _inverted(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble location, SqlDouble scale)
    {
        return new LogNormalDistribution(location.Value, scale.Value).discontinuous_on_right();
    }

    #endregion
    #region Moders

    #endregion
    #region Parsing and Format

    /// <summary>
    /// Formats both numbers with G, so location 0 and scale 1 give "LogNormal Distribution:
    /// location= 0, scale = 1"; this text is not the comma-separated form that Parse accepts.
    /// </summary>
    public override string ToString()
    {
        return String.Format("LogNormal Distribution: location= {0:G}, scale = {1:G}",
                      m_location, m_scale);
    }

    /// <summary>
    /// Returns a fresh instance on each access, flagged through the inherited m_Null; its dist is
    /// not built here, so the value only stands for SQL NULL.
    /// </summary>
    public static LogNormalDistribution Null
    {
        get
        {
            LogNormalDistribution h = new LogNormalDistribution();
            h.m_Null = true;
            return (h);
        }
    }

    /// <summary>
    /// A SQL NULL or an empty string yields the defaults location 0 and scale 1; otherwise the text
    /// must be exactly two comma-separated numbers, so "0.5,2" gives location 0.5 and scale 2,
    /// while "1,2,3" or "5" throw ArgumentException.
    /// </summary>
    public static LogNormalDistribution Parse(SqlString s)
    {
        LogNormalDistribution dist = new LogNormalDistribution();

        // IsNull is tested first because reading s.Value on a NULL SqlString would throw.
        if (s.IsNull || s.Value == "")
        {
            dist.m_location = 0.0;
            dist.m_scale = 1.0;
        }
        else
        {
            string value = s.Value;

            //Parse input
            string[] parts = value.Split((char)',');

            if (parts.Length != 2)
                throw new ArgumentException("LogNormal distribution requires either no arguments or two arguments (location, scale)");
            // The || short-circuits, so when the first part fails the scale is never parsed;
            // either failure throws, so no half-filled value is returned.
            if (!Double.TryParse(parts[0], out dist.m_location) ||
                 !Double.TryParse(parts[1], out dist.m_scale))
                throw new ArgumentException("Could not parse arguments as (float, float)");
        }

        // Both branches reach this point, so dist is built once from whichever parameters were
        // chosen, defaults or parsed.
        dist.dist = new CSBoost.Distributions.lognormal_distribution(dist.m_location, dist.m_scale);

        // Parsed values are explicitly marked non-null, the opposite of what the Null property
        // sets.
        dist.m_Null = false;
        return dist;
    }

    /// <summary>
    /// Must read in the same order Write writes: location, then scale, then the base class data;
    /// dist itself is not stored, so it is rebuilt from the two doubles before base.Read consumes
    /// its part.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_location = r.ReadDouble();
        m_scale = r.ReadDouble();

        dist = new CSBoost.Distributions.lognormal_distribution(m_location, m_scale);

        base.Read(r);
    }

    /// <summary>
    /// Writes the two parameters ahead of the base class data; changing this order or adding fields
    /// needs the same change in Read, and the total must stay within MaxByteSize 8000.
    /// </summary>
    public override void Write(System.IO.BinaryWriter w)
    {
        w.Write(m_location);
        w.Write(m_scale);

        base.Write(w);
    }

    #endregion
    #region Random Values

    /// <summary>
    /// Creates a row of LogNormally Distributed doubles
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        //Cast and copy
        value = (double)item;
    }

    /// <summary>
    /// Table-valued function whose result has one FLOAT column named value; SQL Server enumerates
    /// the returned object and calls ParseDataRow for each item to fill that column, so each item
    /// must be a boxed double or the unboxing cast there throws InvalidCastException.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow",
        TableDefinition = "value FLOAT",
        SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable LogNormalDistRands(double mu, double sigma, Int32 n)
    {
        // mu and sigma go in as location and scale; unlike the scalar statics these are plain
        // doubles, and no SQLDistributions.ValidateKey call is made on this path directly.
        LogNormalDistribution dist = new LogNormalDistribution(mu, sigma);
        // pseudolist receives the underlying CSBoost object and n, and is returned as the
        // enumerable that SQL Server walks.
        pseudolist p = new pseudolist(dist.dist, n);

        return (p);
    }
    #endregion
}
