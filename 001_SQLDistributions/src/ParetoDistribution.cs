/*
 * Exposes a Pareto distribution, defined by a shape and a scale, to SQL Server as a user-defined
 * type and as static scalar and table-valued functions. The two parameters build a CSBoost
 * pareto_distribution held in the inherited dist field, and every statistical query is forwarded
 * to the Distribution base class, which works against that object. Instances come from the
 * two-argument constructor, from Parse for SQL literals, or from Read when SQL Server deserializes
 * a stored value. Read and Write must keep the same field order, and the static underscore methods
 * rebuild a fresh instance on every call, so they hold no state between calls.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.IO;
using CSBoost;

/// <summary>
/// UserDefined format means SQL Server stores the value through the IBinarySerialize Read and Write
/// pair below, capped at 8000 bytes.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class ParetoDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// The shape and scale are kept beside the CSBoost object so that ToString and Write can report
    /// and persist them, and so that Read can rebuild dist.
    /// </summary>
    private double m_shape;
    private double m_scale;

    /// <summary>
    /// Sets both parameters and immediately builds the CSBoost distribution, so every query method
    /// works on the returned instance without further setup.
    /// </summary>
    public ParetoDistribution(double shape, double scale)
    {
        m_shape = shape;
        m_scale = scale;
        dist =
            new CSBoost.Distributions.pareto_distribution(m_shape, m_scale);
    }

    /// <summary>
    /// Leaves dist unset and both parameters at zero; Null, Parse and SQL Server deserialization
    /// start from this and fill the fields in themselves.
    /// </summary>
    public ParetoDistribution()
    {
    }

    /// <summary>
    /// Marked as a mutator so SQL Server allows it in an UPDATE on a stored value; it adds no
    /// Pareto-specific behaviour and relies on the base implementation.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    /// <summary>
    /// This method and the other numeric queries down to percentilerank call
    /// SQLDistributions.ValidateKey before forwarding to the base class, and declare read access to
    /// system data for that call; randomize and the boolean shape queries below skip it.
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
    /// RHS is passed through unchanged to the base implementation, which decides from it how the
    /// inverse density is resolved.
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
    /// The boolean shape queries forward straight to the base class without calling ValidateKey and
    /// carry no SqlMethod attribute.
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
    /// Each underscore method is a stateless scalar form of the matching instance method: it builds
    /// a new distribution from the two SQL parameters and calls that method on it. Reading .Value
    /// on a SQL NULL shape or scale throws SqlNullValueException instead of returning NULL. The
    /// instance call then runs ValidateKey as usual.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _quantile(SqlDouble p, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _quantilec(SqlDouble q, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _hazard(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).chf(x);
    }

    /// <summary>
    /// Methods that describe the whole distribution, such as this one, take only the two
    /// parameters; the ones above also take the point or probability to evaluate.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _mean(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).mean();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _mode(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _median(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _var(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _stdev(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _skew(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _kurt(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _kurt_xs(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _rand(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _range_from(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _range_to(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _support_from(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _support_to(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _pdf_max(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _pdf_min(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).pdf_min();
    }

    /// <summary>
    /// Argument order differs from the instance method only by the trailing shape and scale, so a
    /// call like _pdf_inv(p, RHS, 3, 1) equals new ParetoDistribution(3, 1).pdf_inv(p, RHS).
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _percentile(SqlDouble p, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static
    SqlDouble _percentilerank(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).percentilerank(x);
    }

    /// <summary>
    /// Unlike the numeric static wrappers, the boolean ones carry no SqlMethod attribute, matching
    /// their instance counterparts.
    /// </summary>
    public static
    SqlBoolean _symmetric(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).symmetric();
    }

    public static
    SqlBoolean _unimodal(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).unimodal();
    }

    public static
    SqlBoolean _discrete(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).discrete();
    }

    public static
    SqlBoolean _inverted(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).inverted();
    }

    public static
    SqlBoolean _strictly_increasing(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).strictly_increasing();
    }

    public static
    SqlBoolean _strictly_decreasing(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).strictly_decreasing();
    }

    public static
    SqlBoolean _discontinuous_on_left(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).discontinuous_on_left();
    }

    public static
    SqlBoolean _discontinuous_on_right(SqlDouble shape, SqlDouble scale)
    {
        return new ParetoDistribution(shape.Value, scale.Value).discontinuous_on_right();
    }

    /// <summary>
    /// With G formatting, shape 3 and scale 1 render as "Pareto Distribution: shape= 3, scale = 1".
    /// </summary>
    public override String ToString()
    {
        return
            String.Format("Pareto Distribution: shape= {0:G}, scale = {1:G}",
                           m_shape, m_scale);
    }

    /// <summary>
    /// Returns a new instance with the inherited m_Null flag set and dist never built, as INullable
    /// requires for a SQL NULL of this type.
    /// </summary>
    public static ParetoDistribution Null
    {
        get
        {
            ParetoDistribution dist = new ParetoDistribution();
            dist.m_Null = true;
            return dist;
        }
    }

    /// <summary>
    /// Converts a SQL literal of the form "shape,scale" into an instance; for example "3,1" gives
    /// shape 3 and scale 1.
    /// </summary>
    public static ParetoDistribution Parse(SqlString s)
    {
        ParetoDistribution dist = new ParetoDistribution();
        // A NULL or empty string is not a SQL NULL here: it yields a non-null distribution with
        // shape 0.0 and scale 1.0.
        if (s.IsNull || (s.Value == "")) {
            dist.m_shape = 0.0;
            dist.m_scale = 1.0;
        } else {
            string str = s.Value;
            // Exactly one comma is required; "3" or "3,1,2" split into one or three parts and are
            // rejected with an ArgumentException.
            String[] strParts = str.Split(',');
            if (strParts.Length != 2)
                throw
                    new ArgumentException(
                    "Pareto distribution requires two arguments (shape, scale)");
            // Double.TryParse uses the current culture and, with its default styles, accepts
            // surrounding whitespace, so "3, 1" also parses; a failure on either part throws.
            if (!Double.TryParse(strParts[0], out dist.m_shape) ||
                !Double.TryParse(strParts[1], out dist.m_scale))
                throw
                    new ArgumentException(
                    "Could not parse arguments as (float, float)");
        }
        // The CSBoost object is built for both branches, so the default literal gets a real
        // distribution with the fallback parameters.
        dist.dist =
            new CSBoost.Distributions.pareto_distribution(dist.m_shape, dist.m_scale);
        // Set explicitly because Parse starts from the parameterless constructor and the result
        // must read as non-null.
        dist.m_Null = false;
        return dist;
    }

    /// <summary>
    /// Reads shape then scale, the same order Write uses; swapping either side would silently
    /// exchange the parameters of stored values.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_shape = r.ReadDouble();
        m_scale = r.ReadDouble();
        // The CSBoost object is rebuilt from the restored parameters before the remaining bytes
        // are handed to the base class, so dist matches the values just read.
        dist =
 new CSBoost.Distributions.pareto_distribution(m_shape, m_scale);
        base.Read(r);
    }


    /// <summary>
    /// Writes the two parameters ahead of the base class data; Read depends on this layout, so any
    /// new field must be added in the same position in both methods.
    /// </summary>
    public override void Write(System.IO.BinaryWriter w)
    {
        w.Write(m_shape);
        w.Write(m_scale);
        base.Write(w);
    }

    //================================================
    // random number generator
    //================================================

    public static
    void ParseDataRow(object item, out double value)
    {
        // Fill-row callback named in the SqlFunction attribute below: SQL Server passes each
        // element the enumerator yields, and it is unboxed to a double for the single value
        // column, so elements must be boxed doubles or the cast throws.
        value = (double)item;
    }

    /// <summary>
    /// Table-valued function returning one FLOAT column named value.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT",
                 SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable
    ParetoDistRands(double mu, double sigma, int n)
    {
        // mu and sigma are passed to the constructor as shape and scale, in that order.
        var pareto_rng = new ParetoDistribution(mu, sigma);
        // The CSBoost object and the requested count n go to pseudolist, and SQL Server enumerates
        // the returned sequence, calling ParseDataRow for each row.
        var dataset =
            new pseudolist(pareto_rng.dist, n);

        return dataset;
    }
}
