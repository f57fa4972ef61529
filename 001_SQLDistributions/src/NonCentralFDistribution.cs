/*
 * Exposes a non-central F distribution with parameters d1, d2 and lambda to SQL Server, both as a
 * CLR user-defined type and as static scalar and table-valued functions. An instance keeps the
 * three parameters in its own fields and a non_central_f_distribution in the inherited dist field.
 * Its numeric instance methods run SQLDistributions.ValidateKey and then hand the work to the
 * Distribution base class, while the boolean flag methods skip that call. The underscore-prefixed
 * static functions build a throwaway instance from their SqlDouble arguments and call the matching
 * instance method. In this class, the parameter constructor, Parse and Read are the paths that set
 * dist, and Write and Read place the three parameters ahead of the base class's own bytes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

using Microsoft.SqlServer.Server;

using CSBoost.Distributions;


/// <summary>
/// Format.UserDefined makes SQL Server persist the value through the Read and Write methods below,
/// and MaxByteSize caps the serialized form, including whatever base.Write adds, at 8000 bytes.
/// </summary>
[Serializable()]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class NonCentralFDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// m_n, m_p and m_lambda hold d1, d2 and lambda. They are always assigned together with a
    /// matching dist, so ToString and Write report the parameters dist was built from, and Read can
    /// rebuild dist from them.
    /// </summary>
    double m_n;
    double m_p;
    double m_lambda;

    /// <summary>
    /// Does no range checking of its own: the three values are stored and passed straight to
    /// non_central_f_distribution.
    /// </summary>
    public NonCentralFDistribution(double d1, double d2, double lambda)
    {
        m_n = d1;
        m_p = d2;
        m_lambda = lambda;
        dist = new non_central_f_distribution(d1, d2, lambda);
    }

    /// <summary>
    /// SQL Server needs a public parameterless constructor for a user-defined type. It leaves the
    /// parameters at zero, and no dist is built here; Null, Parse and the deserialisation path
    /// through Read start from it.
    /// </summary>
    public NonCentralFDistribution() : base()
    {
    }


    #region Getters/Setters

    /// <summary>
    /// IsMutator lets SQL Server call this on a stored value to change it, for example in an UPDATE
    /// ... SET col.randomize(). The work itself is done entirely by the base class.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Every SqlMethod instance method in this region follows this shape: ValidateKey runs
        // first, so if it throws, no distribution value is computed or returned.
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


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        // RHS is passed through unchanged; its meaning is decided by base.pdf_inv.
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
    /// Unlike the numeric methods, these flag methods carry no SqlMethod attribute and do not call
    /// ValidateKey before delegating to the base class.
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
    public static SqlDouble _pdf(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // Reading .Value on a SQL NULL parameter throws SqlNullValueException, so a NULL d1, d2 or
        // lambda fails before any calculation. x is passed as a SqlDouble, and its NULL handling
        // is left to pdf. For example, _pdf(1.0, 5, 10, 2.5) builds a fresh (5, 10, 2.5) instance,
        // which then goes through ValidateKey and base.pdf.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // Each static function builds a new instance per call and caches nothing, so repeated
        // calls with the same parameters rebuild non_central_f_distribution every time.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // The parameter-only functions take just d1, d2 and lambda, because mean, mode, median and
        // the other moments depend on nothing else.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // A new instance is created on every call, so whatever random state the base class keeps
        // is per call rather than shared between rows.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).pdf_min();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // The argument order is p and RHS first, then the three distribution parameters, matching
        // the other static functions, which put the evaluation point ahead of d1, d2 and lambda.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).percentilerank(x);
    }

    public static SqlBoolean _symmetric(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        // The static flag functions still need all three parameters to be non-NULL, because .Value
        // is read to build the instance even though the flags are then read without ValidateKey.
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).discrete();
    }

    public static SqlBoolean _inverted(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble d1, SqlDouble d2, SqlDouble lambda)
    {
        return new NonCentralFDistribution(d1.Value, d2.Value, lambda.Value).discontinuous_on_right();
    }

    #endregion

    #region INullable Members

    public override string ToString()
    {
        // Uses general format, so d1 = 5, d2 = 10, lambda = 2.5 renders as "Non-Central F
        // Distribution: d1 = 5, d2 = 10, lambda = 2.5". m_Null is not consulted, so a Null
        // instance prints zeros.
        return string.Format("Non-Central F Distribution: d1 = {0:G}, d2 = {1:G}, lambda = {2:G}", m_n, m_p, m_lambda);
    }

    public static NonCentralFDistribution Null
    {
        get
        {
            // Returns a new instance on each access, with m_Null set, the parameters left at zero
            // and no dist built by this class.
            NonCentralFDistribution h = new NonCentralFDistribution();
            h.m_Null = true;
            return h;
        }
    }

    public static NonCentralFDistribution Parse(SqlString s)
    {
        NonCentralFDistribution h = new NonCentralFDistribution();
        // The input must be exactly three comma-separated numbers in d1, d2, lambda order.
        // "5,10,2.5" gives three parts, while "5,10" or "5,10,2.5,1" raises the ArgumentException
        // below.
        string[] v = s.Value.Split(',');
        if (v.Length != 3)
            throw new ArgumentException("F distribution requires three arguments for degrees of freedom (d1, d2, lambda)");

        // Each field is parsed straight into the new instance. The || chain stops at the first
        // failure, but a failure then throws, so the partly filled instance is never returned.
        if (!double.TryParse(v[0], out h.m_n) || !double.TryParse(v[1], out h.m_p) || !double.TryParse(v[2], out h.m_lambda))
        {
            throw new ArgumentException("Could not parse arguments as (float, float, float)");
        }
        // dist is built only after all three values have parsed, so a returned instance always has
        // dist matching m_n, m_p and m_lambda.
        h.dist = new non_central_f_distribution(h.m_n, h.m_p, h.m_lambda);
        // Set explicitly so a parsed value is non-null whatever the parameterless constructor and
        // base class left in m_Null.
        h.m_Null = false;
        return h;
    }
    #endregion

    #region IBinarySerialize Members

    public override void Read(System.IO.BinaryReader r)
    {
        // The read order must mirror Write exactly: d1, d2, lambda, then the base class's data.
        // Reordering either method would make stored values deserialize with swapped parameters.
        m_n = r.ReadDouble();
        m_p = r.ReadDouble();
        m_lambda = r.ReadDouble();
        // This method reads only the three parameters and then base.Read, so dist is reconstructed
        // from them here, before base.Read runs.
        dist = new non_central_f_distribution(m_n, m_p, m_lambda);
        base.Read(r);
    }

    public override void Write(System.IO.BinaryWriter w)
    {
        w.Write(m_n);
        w.Write(m_p);
        w.Write(m_lambda);
        // The three doubles always take the first 24 bytes of the serialized form, and base.Write
        // appends after them.
        base.Write(w);
    }

    #endregion

    #region Table functions

    public static void ParseDataRow(object item, out double value)
    {
        // Called by SQL Server once per element yielded by the enumerable, and the element must be
        // a boxed double. The unboxing cast throws InvalidCastException for any other type,
        // including a boxed float or int.
        value = (Double)item;
    }

    /// <summary>
    /// FillRowMethodName must match ParseDataRow's name exactly, and its out parameter fills the
    /// single FLOAT column named in TableDefinition.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow",
        TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable NonCentralFDistRands(double d1, double d2, double lambda, Int64 count)
    {
        // Building the instance through the parameter constructor is what sets item.dist. Unlike
        // the static scalar functions, this method never calls ValidateKey directly.
        NonCentralFDistribution item = new NonCentralFDistribution((double)d1, (double)d2, (double)lambda);
        // The pseudolist gets the distribution object itself and the requested count, and it
        // produces the rows as SQL Server enumerates the result.
        pseudolist f = new pseudolist(item.dist, count);
        return f;
    }

    #endregion   
}
