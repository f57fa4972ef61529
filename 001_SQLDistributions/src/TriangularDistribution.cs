/*
 * Exposes a triangular distribution, given by lower bound, mode and upper bound, as a SQL Server
 * user-defined type. The three values become a triangular_distribution stored in the inherited
 * dist field, and the methods forward to the inherited Distribution members that work on it. An
 * instance comes from the three-argument constructor, from Parse reading the text
 * "lower,mode,upper", or from Read when SQL Server loads stored bytes, and each path builds dist
 * from the three doubles. Every SqlDouble instance method calls SQLDistributions.ValidateKey
 * before delegating. The static underscore methods build a throwaway instance per call.
 * TriangularDistRands backs a table-valued function that returns one FLOAT column, filled row by
 * row through ParseDataRow.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
using CSBoost.Distributions;

/*
 * working towards a Triangular Distribution in SQL Server. A range of methods for the
 * triangular distribution are provided.
 *
 * Compile using the tools csc or vcsc with:
 *  csc /target:library Distributions.cs TriangularDistribution.cs
 *
 * Add the assembly as follows:
 *  create assembly SQLDistributions from 'SQLDistributions.dll' with PERMISSION_SET = SAFE;
 *
 * And create the interface functions:
 *  create type TriangularDistribution external name SQLDistributions.TriangularDistribution;
 * 
 * alter assembly SQLDistributions 
 * drop file 'Distributions.cs', 'TriangularDistribution.cs' 
 * add file from 'Distributions.cs', file from 'TriangularDistribution.cs';
 * 
 * then update :
 *  add file from 'TriangularDistribution.cs'
 */

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class TriangularDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// These three values are kept beside dist because Write stores only them (plus base data) and
    /// Read rebuilds dist from them; ToString also prints them.
    /// </summary>
    double m_mode;
    double m_lower;
    double m_upper;

    /// <summary>
    /// Argument order is lower, mode, upper, the same order Parse reads and Read/Write use, so
    /// swapping two arguments silently builds a different distribution. No check on ordering
    /// happens here; the values go straight to triangular_distribution.
    /// </summary>
    public TriangularDistribution(double lower, double mode, double upper) 
    {
        m_mode = mode;
        m_lower = lower;
        m_upper = upper;
        dist = new triangular_distribution(lower, mode, upper);
    }

    /// <summary>
    /// Leaves the three fields at zero and does not assign dist; Null and Parse start from it, and
    /// SQL Server requires a public parameterless constructor on a user-defined type.
    /// </summary>
    public TriangularDistribution() { }

    
    /// <summary>
    /// IsMutator marks this as a state-changing void method, so T-SQL may call it on a variable or
    /// column, for example in UPDATE ... SET col.randomize(). Unlike the statistical methods, it
    /// does not call SQLDistributions.ValidateKey.
    /// </summary>
    [SqlMethod(IsMutator=true)]
    public override void randomize()
    {
        base.randomize();
    }

    /// <summary>
    /// Every SqlDouble instance method from here to percentilerank follows this pattern:
    /// SQLDistributions.ValidateKey runs first, and the base implementation is reached only if that
    /// call returns without throwing. Each carries SystemDataAccess Read, which the SqlBoolean
    /// attribute methods below do not.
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

    //Attribute Methods
    public override SqlBoolean symmetric()
    {
        // The SqlBoolean attribute methods forward straight to the base, with no ValidateKey call
        // and no SqlMethod attribute.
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

    // Static methods
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        // Static wrappers share one pattern: unwrap lower, mode and upper with .Value, build a new
        // instance, and call the matching instance method, so ValidateKey still runs on every
        // call. Reading .Value on a SQL NULL throws SqlNullValueException, so a NULL parameter
        // raises an error instead of returning NULL; x itself is passed on as a SqlDouble.
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).pdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        // The probability comes first, then the three parameters; for example, _quantile(0.5, 0,
        // 1, 4) calls the instance quantile with p = 0.5 on lower 0, mode 1, upper 4.
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).quantile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).chf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).mean();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).mode();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).median();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).var();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).stdev();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).skew();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).kurt();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).kurt_xs();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        // Each call builds a new instance, so nothing stored on an instance carries over from one
        // _rand call to the next.
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).rand();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).range_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).range_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).support_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).support_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).pdf_max();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).pdf_min();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        // Here p and RHS come before the distribution parameters. The wrappers that take no point
        // value accept only lower, mode and upper.
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).pdf_inv(p, RHS);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).percentile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).percentilerank(x);
    }
    public static SqlBoolean _symmetric(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        // The SqlBoolean wrappers have no SqlMethod attribute, yet they still build a full
        // instance and call the instance attribute methods, which skip ValidateKey.
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).discrete();
    }
    public static SqlBoolean _inverted(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble lower, SqlDouble mode, SqlDouble upper)
    {
        return new TriangularDistribution(lower.Value, mode.Value, upper.Value).discontinuous_on_right();
    }

    public override string ToString()
    {
        // The G format prints each double in general form, with the current culture's decimal
        // separator. For example, lower 0, mode 1.5, upper 4 gives "Triangular Distribution: lower
        // = 0, mode = 1.5, upper = 4". A Null instance prints its zero defaults.
        return String.Format("Triangular Distribution: lower = {0:G}, mode = {1:G}, upper = {2:G}", m_lower, m_mode, m_upper);
    }

    public static TriangularDistribution Null
    {
        // Each get returns a new instance with m_Null set, and this getter never assigns dist, so
        // only the null flag is meaningful on the result.
        get
        {
            TriangularDistribution td = new TriangularDistribution();
            td.m_Null = true;
            return td;
        }
    }

    public static TriangularDistribution Parse(SqlString s)
    {
        // The text must be exactly three comma-separated numbers in lower, mode, upper order. For
        // example, "0, 1.5, 4" gives lower 0, mode 1.5, upper 4, since the default TryParse styles
        // allow surrounding spaces. "1,2" or "1,2,3,4" has the wrong field count and throws.
        TriangularDistribution td = new TriangularDistribution();

        // SqlString.Value throws SqlNullValueException when the input is NULL. An empty string
        // splits into a single field and fails the count check.
        string s_str = s.Value;
        string[] fields = s_str.Split(new char[] { ',' });

        if (fields.Length != 3)
        {
            throw new ArgumentException("Triangular distribution requires three arguments (lower, mode, upper)");
        }
        else
        {
            // TryParse(string, out) uses the current culture. The && chain stops at the first
            // field that fails and leaves later fields unparsed, but any failure leads to the
            // exception below, so a partly filled td is never returned. Parsed values go straight
            // into td's fields through out.
            if (Double.TryParse(fields[0], out td.m_lower) && Double.TryParse(fields[1], out td.m_mode) && Double.TryParse(fields[2], out td.m_upper))
            {
                td.dist = new triangular_distribution(td.m_lower, td.m_mode, td.m_upper);
            }
            else
            {
                throw new ArgumentException("Could not parse arguments as (float, float, float)");
            }
        }

        // The flag is set explicitly so the result reads as non-null whatever the parameterless
        // constructor left in m_Null.
        td.m_Null = false;
        return td;
    }

    public override void Read(BinaryReader r)
    {
        // Read order must match Write exactly: lower, mode, upper (24 bytes), then the base's own
        // data. dist is not stored, so it is rebuilt from the three values before base.Read
        // continues with the rest of the stream.
        m_lower = r.ReadDouble();
        m_mode = r.ReadDouble();
        m_upper = r.ReadDouble();
        dist = new CSBoost.Distributions.triangular_distribution(m_lower, m_mode, m_upper);
        base.Read(r);
    }

    public override void Write(BinaryWriter w)
    {
        // The base data follows these 24 bytes, and the whole must fit within the MaxByteSize of
        // 8000 declared on the type.
        w.Write(m_lower);
        w.Write(m_mode);
        w.Write(m_upper);
        base.Write(w);
    }

    // Called every time a new row is returned
    public static void ParseDataRow(object item, out double value)
    {
        // SQL Server calls this method once for each item enumerated from the sequence
        // TriangularDistRands returns, and value becomes the row's only column. The cast unboxes,
        // so each item must be a boxed double, or an InvalidCastException is thrown.
        value = (double)item;
    }

    /// <summary>
    /// TableDefinition declares the single FLOAT column named value that ParseDataRow's out
    /// parameter fills. If ParseDataRow is renamed, FillRowMethodName must change to match.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow",
                 TableDefinition = "value FLOAT",
                 SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable TriangularDistRands(double lower, double mode, double upper, long count)
    {
        // The instance exists only to build the triangular_distribution. Its dist and count go to
        // pseudolist, whose enumeration supplies the rows. Unlike the instance statistical
        // methods, this method never calls ValidateKey.
        TriangularDistribution ts = new TriangularDistribution(lower, mode, upper);
        pseudolist lst = new pseudolist(ts.dist, count);
        return lst;
    }
}
