/*
 * Exposes a non-central chi-squared distribution with parameters k and lambda to SQL Server as a
 * CLR user-defined type. Each instance keeps the two parameters and builds a CSBoost
 * non_central_chisquared_distribution into the inherited dist field. The numeric instance methods
 * call SQLDistributions.ValidateKey and then defer to the Distribution base class. The static
 * underscore-prefixed methods build a throwaway instance from their k and lambda arguments and
 * call the matching instance method, so they go through the same check. The parameterised
 * constructor, Parse and Read are the places that assign dist, and Write/Read persist the two
 * parameters ahead of the base class's own data.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using CSBoost;
using CSBoost.Math;
using CSBoost.Distributions;
using Double = System.Double;
using Int32 = System.Int32;
using String = System.String;

/// <summary>
/// Format.UserDefined makes SQL Server use the IBinarySerialize Read and Write below rather than a
/// native layout; MaxByteSize caps the serialized form, which holds the two 8-byte doubles written
/// here plus whatever the base writes.
/// </summary>
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
[Serializable]
public class NonCentralChiSquaredDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// The parameters are kept in their own fields because they are what Write stores, what Read
    /// rebuilds dist from, and what ToString shows.
    /// </summary>
    private Double m_df;
    private Double m_lambda;

    /// <summary>
    /// Builds the distribution at once; the (double) casts are identity conversions, since Double
    /// is aliased to System.Double in this file.
    /// </summary>
    public NonCentralChiSquaredDistribution(Double k, Double lambda)
    {
        m_df = k;
        m_lambda = lambda;
        dist = new non_central_chisquared_distribution((double)m_df,(double)m_lambda);
    }

    /// <summary>
    /// Leaves m_df and m_lambda at 0 and does not assign dist here; SQL Server needs a public
    /// parameterless constructor before calling Read, and Null and Parse fill in the state after
    /// creating an instance this way.
    /// </summary>
    public NonCentralChiSquaredDistribution()
    {
    }

    /// <summary>
    /// IsMutator lets SQL Server call this as a state-changing method on a variable or column, for
    /// example in a SET clause; the override adds nothing to the base behaviour.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    // Non-static versions of DistributionBase functions
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Each numeric method below runs SQLDistributions.ValidateKey before delegating, so if the
        // check throws, the base computes nothing. The SystemDataAccess Read attribute on each of
        // them declares that the call may read system data.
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
    /// The RHS flag is forwarded unchanged; its meaning is decided in the base.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p,RHS);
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
    /// These shape flags skip ValidateKey and carry no SqlMethod attribute, unlike the numeric
    /// methods above; they answer straight from the base.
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

    // static versions of distribution_base functions
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        // Static forms: k.Value and lambda.Value throw SqlNullValueException when either argument
        // is SQL NULL, so a NULL parameter raises an error rather than returning NULL. x itself is
        // passed on as a SqlDouble, and its NULL handling is left to the instance method. Example:
        // _cdf(4, 3, 2) builds an instance with k = 3 and lambda = 2 and returns that instance's
        // cdf(4).
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).pdf_min();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble k, SqlDouble lambda)
    {
        // Here the distribution parameters trail after both p and RHS, so callers must pass p,
        // RHS, k, lambda in that order.
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).pdf_inv(p,RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).percentilerank(x);
    }

    public static SqlBoolean _symmetric(SqlDouble k, SqlDouble lambda)
    {
        // The static flag versions also construct a new instance per call, and like their instance
        // counterparts they skip ValidateKey and carry no SqlMethod attribute.
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).discrete();
    }

    public static SqlBoolean _inverted(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble k, SqlDouble lambda)
    {
        return new NonCentralChiSquaredDistribution(k.Value, lambda.Value).discontinuous_on_right();
    }

    public override String ToString()
    {
        // With the G format, k = 3 and lambda = 2.5 yield "Non-Central ChiSquared Distribution: k
        // = 3, lambda = 2.5".
        return String.Format("Non-Central ChiSquared Distribution: k = {0:G}, lambda = {1:G}", m_df, m_lambda);
    }

    // Standard functions
    public static NonCentralChiSquaredDistribution Null
    {
        get
        {
            // Returns a fresh instance with m_Null set; this class assigns neither the parameters
            // nor dist on this path, so the parameters stay at 0.
            NonCentralChiSquaredDistribution h = new NonCentralChiSquaredDistribution();
            h.m_Null = true;
            return h;
        }
    }

    public static NonCentralChiSquaredDistribution Parse(SqlString s)
    {
        NonCentralChiSquaredDistribution h = new NonCentralChiSquaredDistribution();
        // An SQL NULL or empty string does not give a null instance; it falls back to k = 1,
        // lambda = 1 and returns a usable distribution.
        if (s.IsNull || s.Value == "")
        {
            h.m_df = 1.0;
            h.m_lambda = 1.0;
        }
        else
        {
            // The split happens before any number is parsed, so neither value may itself contain a
            // comma. "3,2" gives two parts, while "3,2,1" gives three and is rejected.
            String[] xy = s.Value.Split(',');
            if (xy.Length != 2)
                throw new System.ArgumentException("Non-Central ChiSquared distribution requires two arguments (k, lambda)");

            // Double.TryParse with its default styles uses the current culture and accepts
            // surrounding whitespace, so "3, 2" parses to k = 3, lambda = 2. The short-circuit
            // means a bad first value throws before the second is tried.
            if (!Double.TryParse(xy[0], out h.m_df) || !Double.TryParse(xy[1], out h.m_lambda))
                throw new System.ArgumentException("Could not parse argument as (float, float)");

        }
        // dist is built only once both parameters are settled, on either branch; clearing m_Null
        // marks the result as a non-null value.
        h.dist = new non_central_chisquared_distribution((double)h.m_df,(double)h.m_lambda);
        h.m_Null = false;
        return h;
    }

    /********/
    /* BINARY READ/WRITE */
    /********/

    // Read

    public override void Read(BinaryReader r)
    {
        // Must read in the same order Write writes: the two parameters first, then the base's
        // portion. dist is rebuilt from the two values just read, ahead of base.Read.
        m_df = r.ReadDouble();
        m_lambda = r.ReadDouble();
        dist = new non_central_chisquared_distribution((double)m_df,(double)m_lambda);
        base.Read(r);
    }

    // Write

    public override void Write(BinaryWriter w)
    {
        // The order is part of the stored format. Read consumes these two doubles before handing
        // the rest to base.Read, so changing the order on either side breaks values already
        // stored.
        w.Write(m_df);
        w.Write(m_lambda);
        base.Write(w);
    }

    /********/
    /* VIRTUAL TABLES */
    /********/

    public static void ParseDataRow(object item, out Double value)
    {
        // Fill-row callback named by FillRowMethodName below. Each element the enumerable yields
        // is unboxed directly to Double, so an element that is not a boxed double raises
        // InvalidCastException.
        value = (Double)item;
    }

    /// <summary>
    /// Table-valued function returning one FLOAT column named value; SQL Server enumerates the
    /// returned object and calls ParseDataRow once per element to fill each row.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow",TableDefinition = "value FLOAT", SystemDataAccess=SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable NonCentralChiSquaredDistRands(Double k, Double lambda, Int32 n)
    {
        // The instance is used only for its dist. dist and n are handed to pseudolist, and
        // enumerating that object supplies the rows. k, lambda and n arrive as plain CLR types
        // here, unlike the SqlDouble arguments of the static scalar methods.
        NonCentralChiSquaredDistribution d = new NonCentralChiSquaredDistribution(k,lambda);
        pseudolist l = new pseudolist(d.dist, n);
        return l;
    }
}
