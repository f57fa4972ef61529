/*
 * Exposes an inverse chi-squared distribution, set by a degrees-of-freedom value k and a scale, as
 * a SQL Server CLR user-defined type. Each instance keeps k and scale in two fields and builds a
 * CSBoost inverse_chisquared_distribution from them, which it stores in the inherited dist field.
 * The inherited Distribution methods do the arithmetic on that object. Most query methods first
 * call SQLDistributions.ValidateKey and then defer to the base class. Static underscore-prefixed
 * methods build a throwaway instance from raw SQL arguments, and InverseChiSquaredDistRands
 * returns a table of random draws.
 */
using System;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using CSBoost;
using CSBoost.Distributions;

/// <summary>
/// Format.UserDefined means SQL Server persists values only through the Read and Write methods
/// below, and MaxByteSize caps that serialized form at 8000 bytes. The two parameters written here
/// take 16 bytes, and the base class's own data follows them.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class InverseChiSquaredDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Degrees-of-freedom parameter k, the first value in the Parse string and the first double in
    /// the binary form.
    /// </summary>
    private double m_df;
    /// <summary>
    /// Scale parameter, the second value in the Parse string and the second double in the binary
    /// form.
    /// </summary>
    private double m_scale;

    public InverseChiSquaredDistribution(double k, double scale)
    {
        // Both fields are set before dist is built, so ToString and Write report the same
        // parameters the distribution object was created with.
        m_df = k;
        m_scale = scale;
        dist = new inverse_chisquared_distribution(m_df, m_scale);
    }

    /// <summary>
    /// SQL Server needs a public parameterless constructor to materialize the type before calling
    /// Read. Here it leaves m_df and m_scale at 0 and does not assign dist, so callers such as
    /// Parse and Null fill the instance in afterwards.
    /// </summary>
    public InverseChiSquaredDistribution()
    {
    }

    /// <summary>
    /// IsMutator marks the method as changing the instance, which lets SQL Server call it in an
    /// UPDATE ... SET on a column of this type.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Each instance query below runs this check before deferring to the matching Distribution
        // method, so a failing check stops the call before any computation.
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
    /// RHS picks which side of the density to search when the inverse of the pdf has more than one
    /// solution; both arguments pass through to the base unchanged.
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
    /// Unlike the numeric queries above, these shape flags carry no SqlMethod attribute and do not
    /// call ValidateKey; they return whatever the base class reports.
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
    /// Each static helper builds a fresh instance from k and scale on every call, so nothing is
    /// kept between rows. Reading .Value on a SQL NULL k or scale throws SqlNullValueException
    /// before the distribution is built, while x goes through to the instance method still as a
    /// SqlDouble.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        // ValidateKey still runs, because the instance pdf it calls does the check.
        return new InverseChiSquaredDistribution(k.Value, scale.Value).pdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble k, SqlDouble scale)
    {
        // A new instance is made on each call, so any random state held by the base class begins
        // fresh for each row.
        return new InverseChiSquaredDistribution(k.Value, scale.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).pdf_min();
    }

    /// <summary>
    /// Argument order is p, RHS, k, scale, with the distribution parameters last, as in the other
    /// static helpers.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).percentilerank(x);
    }

    /// <summary>
    /// These static shape flags, like their instance versions, carry no SqlMethod attribute and
    /// reach no ValidateKey call.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).symmetric();
    }

    public static SqlBoolean _unimodal(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).unimodal();
    }

    public static SqlBoolean _discrete(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).discrete();
    }

    public static SqlBoolean _inverted(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).inverted();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).strictly_increasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).strictly_decreasing();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble k, SqlDouble scale)
    {
        return new InverseChiSquaredDistribution(k.Value, scale.Value).discontinuous_on_right();
    }

    public override string ToString()
    {
        // The G format gives the shortest round form, so k = 3 and scale = 2 print as "Inverse
        // Chi-Squared Distribution: k = 3, scale = 2".
        return string.Format("Inverse Chi-Squared Distribution: k = {0:G}, scale = {1:G}", m_df, m_scale);
    }

    /// <summary>
    /// Each get returns a new instance flagged through the inherited m_Null field. Its parameters
    /// stay 0, and this class gives it no distribution object.
    /// </summary>
    public static InverseChiSquaredDistribution Null
    {
        get
        {
            InverseChiSquaredDistribution h = new InverseChiSquaredDistribution();
            h.m_Null = true;
            return h;
        }
    }

    public static InverseChiSquaredDistribution Parse(SqlString s)
    {
        InverseChiSquaredDistribution dist = new InverseChiSquaredDistribution();
        // A SQL NULL or empty string does not give a NULL value; it falls back to k = 1 and scale
        // = 1.
        if (s.IsNull || s.Value == "")
        {
            dist.m_df = 1.0;
            dist.m_scale = 1.0;
        }
        else
        {
            String sVal = (String)s.Value;
            // The text is split on every comma, so "3,2" gives k = 3 and scale = 2, while "3" or
            // "3,2,1" gives the wrong count and throws.
            String[] split = sVal.Split(',');
            if (split.Length != 2)
            {
                throw new ArgumentException("Inverse Chi-Squared distribution requires two arguments (k, scale)");
            }

            // TryParse writes straight into the fields. It uses the current culture and by default
            // allows leading and trailing white space, so "3, 2" parses. If the first value fails,
            // the second is never tried, and the exception is raised either way.
            if (!Double.TryParse(split[0], out dist.m_df) || !Double.TryParse(split[1], out dist.m_scale))
            {
                throw new ArgumentException("Could not parse argument as (float, float)");
            }
        }

        // The distribution object is built only after both parameters are settled, whichever
        // branch set them. The instance is then marked non-null, because the parameterless
        // constructor left that flag unset.
        dist.dist = new inverse_chisquared_distribution(dist.m_df, dist.m_scale);
        dist.m_Null = false;
        return dist;
    }
    /// <summary>
    /// Fields must be read in the order Write puts them: k, then scale, then whatever the base
    /// class stored. Reordering either method would misread stored values.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_df = r.ReadDouble();
        m_scale = r.ReadDouble();
        // Write stores only the two parameters here and not the distribution object, so it is
        // rebuilt from them before the base class reads its part.
        dist = new inverse_chisquared_distribution(m_df, m_scale);

        base.Read(r);
    }

    public override void Write(BinaryWriter w)
    {
        // k and scale go first as two 8-byte doubles, and the base class writes after them. Read
        // depends on this layout.
        w.Write(m_df);
        w.Write(m_scale);
        base.Write(w);
    }

    /// <summary>
    /// Fill-row callback named in the SqlFunction attribute below. SQL Server calls it once per
    /// item the enumerable yields, and the single out parameter fills the one FLOAT column. The
    /// cast unboxes, so an item that is not a boxed double throws InvalidCastException.
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        value = (double)item;
    }

    /// <summary>
    /// Table-valued function returning one value column. Its parameters are plain CLR types, not
    /// Sql types, so the SQL argument types determine how NULLs are handled.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable InverseChiSquaredDistRands(double k, double scale, int n)
    {
        // The wrapper instance is built only to create the CSBoost distribution object. The
        // enumerable receives that object directly, along with the requested row count n, and the
        // wrapper's own ValidateKey path is not used for these draws.
        InverseChiSquaredDistribution dist = new InverseChiSquaredDistribution(k, scale);
        pseudolist list = new pseudolist(dist.dist, n);
        return list;
    }
};
