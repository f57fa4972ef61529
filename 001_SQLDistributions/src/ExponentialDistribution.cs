/*
 * Exposes an exponential distribution, defined by one rate parameter lambda, as a SQL Server CLR
 * user-defined type. Its math comes from a CSBoost exponential_distribution object held in the
 * inherited dist field. The one-argument constructor, Parse (for string conversion) and Read (for
 * deserialization) each set m_lambda and then build dist from it. Instance statistics call
 * SQLDistributions.ValidateKey and then delegate to the base class. The static underscore methods
 * build a throwaway instance from lambda and call the matching instance method, and
 * ExponentialDistRands streams random values as a one-column table.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using CSBoost;

/// <summary>
/// With Format.UserDefined and IBinarySerialize, SQL Server stores exactly the bytes Write produces
/// and restores them through Read; the whole serialized value, lambda plus whatever the base
/// writes, must fit within MaxByteSize of 8000 bytes.
/// </summary>
[Serializable()]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class ExponentialDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Rate parameter and the only state this class adds; it is also the first value Write puts in
    /// the stream. No range check is made on it here before it reaches CSBoost.
    /// </summary>
    private double m_lambda;

    /// <summary>
    /// Builds a usable distribution directly from a plain double; the static wrappers and
    /// ExponentialDistRands create their instances through this constructor.
    /// </summary>
    public ExponentialDistribution(double lambda)
    {
        this.m_lambda = lambda;
        // dist is built from the lambda just stored so the two stay in step; Parse and Read repeat
        // the same pairing whenever m_lambda is assigned.
        dist = new CSBoost.Distributions.exponential_distribution(m_lambda);
    }

    /// <summary>
    /// Leaves m_lambda at 0 and dist unassigned. SQL Server needs a public parameterless
    /// constructor to create an instance before calling Read, and Null and Parse fill the fields in
    /// afterwards.
    /// </summary>
    public ExponentialDistribution()
    {
    }

    /// <summary>
    /// IsMutator = true lets SQL call this on a stored value to change it; unlike the statistics
    /// below, it does not call ValidateKey first.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    /// <summary>
    /// Every numeric method from here to percentilerank follows the same two steps: ValidateKey,
    /// then the base implementation. If ValidateKey throws, the base method is never reached and no
    /// value is returned.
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
    /// RHS is passed through unchanged; this class gives it no meaning of its own.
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
    /// straight to the base class.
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

    /// <summary>
    /// Static wrapper pattern shared by every underscore method: a new instance is built per call
    /// from lambda, so nothing persists between calls. Reading lambda.Value throws
    /// SqlNullValueException when lambda is SQL NULL, before any computation starts.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        // x stays a SqlDouble, so a NULL x is handled by pdf and its base call, unlike lambda,
        // which is unwrapped here.
        return dist.pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.kurt_xs();
    }

    /// <summary>
    /// A fresh instance is built on every call, so any state the instance holds is not carried from
    /// one call to the next.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.pdf_min();
    }

    /// <summary>
    /// lambda comes last, after p and RHS, matching the other wrappers, where the distribution
    /// parameter always trails the call's own arguments.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.percentilerank(x);
    }

    /// <summary>
    /// Even the flag wrappers construct an instance, so a NULL lambda still throws here.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.discrete();
    }

    public static SqlBoolean _inverted(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble lambda)
    {
        ExponentialDistribution dist = new ExponentialDistribution(lambda.Value);
        return dist.discontinuous_on_right();
    }

    public override string ToString()
    {
        // The G format drops trailing zeros, so lambda 2.5 prints as "Exponential Distribution:
        // lambda = 2.5". string.Format uses the current culture, which can change the decimal
        // separator.
        string str = string.Format("Exponential Distribution: lambda = {0:G}", m_lambda);
        return str;
    }

    public static ExponentialDistribution Null
    {
        get
        {
            // The parameterless constructor leaves m_lambda at 0 and dist unassigned, so this
            // instance carries no distribution.
            ExponentialDistribution dist = new ExponentialDistribution();
            // m_Null is the inherited null flag; it is set after construction because the
            // constructor does not touch it.
            dist.m_Null = true;
            return dist;
        }
    }

    /// <summary>
    /// SQL Server calls Parse when a string is converted to this type.
    /// </summary>
    public static ExponentialDistribution Parse(SqlString s)
    {
        ExponentialDistribution dist = new ExponentialDistribution();
        // Both a SQL NULL string and an empty string fall back to lambda = 1, so converting ''
        // yields a valid rate-1 distribution, not a NULL value.
        if (s.IsNull || s.Value == "")
        {
            dist.m_lambda = 1;
        }
        else
        {
            string[] rparams;
            // Splitting on commas lets the count check reject extra arguments: "2.5" gives one
            // piece and passes, while "1,2" gives two and throws.
            rparams = s.Value.Split(',');
            if (rparams.Length != 1) throw new ArgumentException("Exponential distribution requires either no arguments (for lambda = 1) or one argument (lambda)");
            // TryParse writes straight into the field and uses the current culture. Text such as
            // "abc" fails and throws, while "0.5" sets lambda to 0.5.
            if (!(Double.TryParse(rparams[0], out dist.m_lambda))) throw new ArgumentException("Could not parse arguments as (float)");
        }
        // dist is built only after lambda is settled, on either branch, and m_Null is cleared so
        // the parsed value is not treated as NULL.
        dist.dist = new CSBoost.Distributions.exponential_distribution(dist.m_lambda);
        dist.m_Null = false;
        return dist;
    }

    /// <summary>
    /// Reads in the same order Write writes: the 8-byte lambda first, then whatever the base class
    /// stored.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_lambda = r.ReadDouble();
        // dist is rebuilt from the restored lambda because only lambda, not the CSBoost object, is
        // stored in the stream. This happens before base.Read consumes the rest of the bytes.
        this.dist = new CSBoost.Distributions.exponential_distribution(m_lambda);
        base.Read(r);
    }

    public override void Write(System.IO.BinaryWriter w)
    {
        // Writing lambda ahead of the base data fixes the layout Read depends on. Swapping these
        // two lines without changing Read would read base bytes as lambda.
        w.Write(m_lambda);
        base.Write(w);
    }

    /// <summary>
    /// Fill-row method named by ExponentialDistRands: SQL Server hands it each enumerated item to
    /// produce one row's value column. The cast assumes each item is a boxed double; any other type
    /// throws InvalidCastException.
    /// </summary>
    public static void ParseDataRow(Object item, out Double value)
    {
        value = (Double)item;
    }

    /// <summary>
    /// TableDefinition declares a single FLOAT column named value, which ParseDataRow fills for
    /// every item the returned sequence yields.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable ExponentialDistRands(double lambda, Int32 n)
    {
        // lambda arrives as a plain double here, so this path builds its distribution without the
        // SqlDouble unwrapping used by the underscore wrappers.
        var dist = new ExponentialDistribution(lambda);
        // pseudolist receives the inner CSBoost object and n, and rows are produced only as SQL
        // Server enumerates the returned sequence.
        var ret = new pseudolist(dist.dist, n);
        return ret;
    }
}
