/*
 * Exposes a Rayleigh distribution with a single sigma parameter to SQL Server as a user-defined
 * type, with instance methods, static one-shot functions and a table-valued function of random
 * draws. Each instance keeps sigma in m_sigma and builds the inherited dist object from it
 * whenever sigma is set, whether by the sigma constructor, Parse or Read. Every SqlDouble instance
 * method calls SQLDistributions.ValidateKey before delegating to the Distribution base, while the
 * boolean shape flags delegate directly. The static one-shot methods build a fresh instance from a
 * SQL sigma and call the matching instance method, so they go through the same path. The binary
 * form is sigma first, then whatever the base writes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
using CSBoost.Distributions;

/// <summary>
/// SQLUDT of the Boost Statistical Library generic distribution object, instantiated as a Rayleigh distribution
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class RayleighDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Scale parameter, kept beside dist so ToString and Write can report it and Read can rebuild
    /// the distribution from it.
    /// </summary>
    private double m_sigma;

    /// <summary>
    /// Builds a usable distribution at once; sigma is passed on unchecked here, so any limits on
    /// its value are left to rayleigh_distribution.
    /// </summary>
    public RayleighDistribution(double sigma)
    {
        m_sigma = sigma;
        dist = new rayleigh_distribution(m_sigma);
    }

    /// <summary>
    /// Leaves m_sigma at 0 and does not assign dist; Null, Parse and the Read path start from this
    /// constructor and fill the fields themselves.
    /// </summary>
    public RayleighDistribution()
    {
    }

    /// <summary>
    /// IsMutator lets SQL Server call this on a stored value to change its state, for example in an
    /// UPDATE SET clause; unlike the readers below, it makes no ValidateKey call.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    /// <summary>
    /// The same pattern repeats for every SqlDouble method down to percentilerank: ValidateKey runs
    /// first, then the base result is returned unchanged, and the attribute declares system data
    /// read access to the engine.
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
    /// Takes two inputs where its neighbours take one; p and RHS both reach the base unchanged.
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
    /// The shape flags from here on carry no SqlMethod attribute and skip ValidateKey, going
    /// straight to the base.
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

    #region "One-shot" methods that create and destroy the distribution within the method (accessible by direct reference to type class rather than as a method of an instantiated distribution)
    /// <summary>
    /// Each one-shot method reads sigma.Value, which throws SqlNullValueException for a SQL NULL
    /// sigma. It then builds a throwaway instance and calls the instance method, so ValidateKey
    /// still runs for the numeric ones. Example: _mean(2.0) constructs RayleighDistribution(2.0)
    /// and returns its mean().
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).pdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).quantile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).chf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).mean();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).mode();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).median();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).var();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).stdev();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).skew();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).kurt();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).kurt_xs();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).rand();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).range_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).range_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).support_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).support_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).pdf_max();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).pdf_min();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).pdf_inv(p, RHS);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).percentile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).percentilerank(x);
    }
    /// <summary>
    /// The boolean one-shots, like their instance counterparts, have no SqlMethod attribute; each
    /// still allocates a full distribution to read one flag.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).discrete();
    }
    public static SqlBoolean _inverted(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble sigma)
    {
        return new RayleighDistribution(sigma.Value).discontinuous_on_right();
    }
    #endregion

    // Convert to string
    public override string ToString()
    {
        // The G format prints the general numeric form, so sigma 2.5 gives "Rayleigh Distribution:
        // sigma = 2.5".
        return String.Format("Rayleigh Distribution: sigma = {0:G}", m_sigma);
    }


    #region "Static constructors"
    /// <summary>
    /// Every read returns a new instance flagged null through the inherited m_Null, with sigma 0
    /// and no dist built.
    /// </summary>
    public static RayleighDistribution Null
    {
        get
        {
            RayleighDistribution dd = new RayleighDistribution();
            dd.m_Null = true;
            return dd;
        }
    }

    // Convert from (SQL) string object
    public static RayleighDistribution Parse(SqlString s)
    {
        RayleighDistribution dd = new RayleighDistribution();
        // A SQL NULL or an empty string does not produce a null value; both give the standard
        // case, sigma = 1.
        if (s.IsNull || s.Value == "")
        {
            dd.m_sigma = 1;
        }
        else
        {
            // Splitting on commas counts the arguments: "2.5" gives one entry and sigma 2.5, while
            // "1,2" gives two entries and is rejected below.
            string[] arguments = s.Value.Split(',');

            if (arguments.Length != 1)
            {
                throw new ArgumentException("Rayleigh distribution requires either no arguments (for sigma = 1) or one argument (sigma)");
            }
            // double.TryParse uses the current culture, so the decimal separator follows the
            // server thread's culture. Surrounding whitespace is accepted. Only the numeric form
            // is checked here, not the sign or size of sigma.
            if (!double.TryParse(arguments[0], out dd.m_sigma))
            {
                throw new ArgumentException("Could not parse arguments as (float)");
            }
        }
        // dist is built only after sigma is final, and m_Null is cleared so the result counts as a
        // value rather than NULL.
        dd.dist = new rayleigh_distribution(dd.m_sigma);
        dd.m_Null = false;
        return dd;
    }
    #endregion

    #region "(De)serialization methods and udt-required Read/Write"
    /// <summary>
    /// Must mirror Write: sigma first, then the base's part. dist is rebuilt before base.Read, so
    /// the base reads its part while a distribution matching the restored sigma is already in
    /// place.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_sigma = r.ReadDouble();
        dist = new rayleigh_distribution(m_sigma);
        base.Read(r);
    }
    public override void Write(BinaryWriter w)
    {
        // Sigma is written first as 8 bytes. Changing this layout would stop stored values from
        // reading back, since Read expects the same order, and the total size must fit within
        // MaxByteSize.
        w.Write(m_sigma);
        base.Write(w);
    }
    #endregion

    #region "Table-valued functions with random output"
    /// <summary>
    /// Fill-row callback named by the attribute below. SQL Server passes it each object the
    /// enumerator yields, and the unboxing cast requires that object to be a boxed double,
    /// otherwise it throws InvalidCastException.
    /// </summary>
    public static void ParseDataRow(object item, out Double value)
    {
        value = (Double)item;
    }
    /// <summary>
    /// Declares a single FLOAT column named value. The rows come from enumerating the returned
    /// pseudolist, and each item is passed to ParseDataRow.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable RayleighDistRands(Double sigma, int n)
    {
        // Uses the sigma constructor, so dist exists before pseudolist receives it together with
        // n; this method itself makes no ValidateKey call.
        RayleighDistribution dist = new RayleighDistribution(sigma);
        pseudolist identity = new pseudolist(dist.dist, n);
        return identity;
    }
    #endregion
}
