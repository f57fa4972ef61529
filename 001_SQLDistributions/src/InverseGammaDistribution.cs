/*
 * Exposes an inverse gamma distribution to SQL Server as a user-defined type. Each instance
 * carries a shape and a scale and wraps a CSBoost inverse_gamma_distribution object in the
 * inherited dist field. Instance methods call SQLDistributions.ValidateKey and then defer to the
 * Distribution base class. Each static underscore method builds a throwaway instance from its
 * shape and scale arguments and calls the matching instance method, so a query needs no stored
 * value. Parse and Read build dist from the two parameters; Write stores them ahead of the base
 * data, and Read must consume them in that order.
 */
using System;
using System.Xml.Serialization;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;

/// <summary>
/// Format.UserDefined makes SQL Server use the IBinarySerialize Read and Write below for storage.
/// MaxByteSize caps that serialized form at 8000 bytes, so the 16 bytes for shape and scale plus
/// whatever the base class writes must fit within it.
/// </summary>
[Serializable()]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class InverseGammaDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// Shape parameter, kept alongside dist so that Write can persist it and ToString can report
    /// it.
    /// </summary>
    double m_shape;
    /// <summary>
    /// Scale parameter; paired with the shape everywhere dist is built: in the constructor, in
    /// Parse and in Read.
    /// </summary>
    double m_scale;
    public InverseGammaDistribution(double shape, double scale)
    {
        // Both fields are assigned before dist is created because the CSBoost object is built from
        // the fields. No range check happens in this class, so whatever the CSBoost constructor
        // does with unusable values decides the outcome.
        m_shape = shape;
        m_scale = scale;
        dist = new CSBoost.Distributions.inverse_gamma_distribution(m_shape, m_scale);
    }
    /// <summary>
    /// Initialize the 'Null' value.
    /// </summary>
    public InverseGammaDistribution()
    {
    }

    //######################################################################################
    #region Distribution methods
    //######################################################################################
    [Microsoft.SqlServer.Server.SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        // IsMutator lets SQL Server accept a change to the stored value through this call. Unlike
        // the numeric methods, it goes straight to the base class without calling ValidateKey.
        base.randomize();
    }
    /// <summary>
    /// Every numeric instance method from here to percentilerank follows one pattern: ValidateKey
    /// runs first, then the base implementation computes the result from dist. An exception from
    /// ValidateKey therefore stops the call before any computation. Each of these methods declares
    /// read access to system data.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdfc(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantile(SqlDouble p)
    {
        // The probability is handed on unchanged, and the base class decides how a value outside 0
        // to 1 is treated; quantilec passes its q the same way.
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantilec(SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble hazard(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.hazard(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble chf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.chf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mean()
    {
        SQLDistributions.ValidateKey();
        return base.mean();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mode()
    {
        SQLDistributions.ValidateKey();
        return base.mode();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble median()
    {
        SQLDistributions.ValidateKey();
        return base.median();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble var()
    {
        SQLDistributions.ValidateKey();
        return base.var();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble stdev()
    {
        SQLDistributions.ValidateKey();
        return base.stdev();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble skew()
    {
        SQLDistributions.ValidateKey();
        return base.skew();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt()
    {
        SQLDistributions.ValidateKey();
        return base.kurt();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt_xs()
    {
        SQLDistributions.ValidateKey();
        return base.kurt_xs();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble rand()
    {
        // Returns one draw from the base class. Unlike randomize, this method carries no IsMutator
        // flag.
        SQLDistributions.ValidateKey();
        return base.rand();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_from()
    {
        SQLDistributions.ValidateKey();
        return base.range_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_to()
    {
        SQLDistributions.ValidateKey();
        return base.range_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_from()
    {
        SQLDistributions.ValidateKey();
        return base.support_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_to()
    {
        SQLDistributions.ValidateKey();
        return base.support_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_max()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_max();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_min()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_min();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        // Both p and the RHS flag reach the base unchanged; RHS is the only boolean input among
        // these instance methods.
        return base.pdf_inv(p, RHS);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.percentile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentilerank(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.percentilerank(x);
    }
    /// <summary>
    /// The eight boolean property methods from here on skip both ValidateKey and the SqlMethod
    /// attribute and pass straight through to the base class.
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

    //######################################################################################
    #region Public Distribution methods
    //######################################################################################
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        // Each static method in this region creates a fresh instance per call from shape.Value and
        // scale.Value. Reading Value on a SQL NULL argument throws SqlNullValueException, so a
        // NULL parameter fails the call instead of returning NULL.
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        // Going through the instance method means ValidateKey still runs. For example, _pdf(2.0,
        // 3.0, 1.0) builds shape 3 and scale 1 and returns that instance's pdf at 2.0.
        return s.pdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.cdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.cdfc(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.quantile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.quantilec(q);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.hazard(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.chf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble shape, SqlDouble scale)
    {
        // The moment functions take only the two parameters. For example, _mean(3.0, 2.0) builds
        // shape 3 and scale 2 and returns mean() of that instance.
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.mean();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.mode();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.median();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.var();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.stdev();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.skew();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.kurt();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.kurt_xs();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble shape, SqlDouble scale)
    {
        // A new instance is built for every draw; this class keeps no instance between calls.
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.rand();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.range_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.range_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.support_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.support_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.pdf_max();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.pdf_min();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble shape, SqlDouble scale)
    {
        // The argument order differs from the instance method: p and RHS come first, then shape
        // and scale.
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.pdf_inv(p, RHS);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.percentile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.percentilerank(x);
    }
    public static SqlBoolean _symmetric(SqlDouble shape, SqlDouble scale)
    {
        // The static boolean wrappers still build a full instance, because the base properties are
        // instance methods. Like their instance counterparts, they never reach ValidateKey.
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.discrete();
    }
    public static SqlBoolean _inverted(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble shape, SqlDouble scale)
    {
        InverseGammaDistribution s = new InverseGammaDistribution(shape.Value, scale.Value);
        return s.discontinuous_on_right();
    }
    #endregion

    //######################################################################################
    #region Nullable distribution parsing methods
    //######################################################################################
    /// <summary>
    /// Convert an object to its string representation for SQL
    /// </summary>
    /// <returns>A readable string summary of the object</returns>
    public override string ToString()
    {
        // With {0:G}, shape 2.5 and scale 1 render as "Inverse Gamma Distribution: shape= 2.5,
        // scale = 1". Parse cannot read this text back: splitting it on the comma gives two parts,
        // but neither parses as a number, so Parse throws.
        return string.Format("Inverse Gamma Distribution: shape= {0:G}, scale = {1:G}", m_shape, m_scale);
    }

    /// <summary>
    /// The null instance of the InverseGammaDistribution class.
    /// </summary>
    public static InverseGammaDistribution Null
    {
        get {
            // A new object is made on every access through the empty constructor, so m_shape and
            // m_scale stay 0 and this class never assigns dist. Only the inherited null flag marks
            // the object.
            InverseGammaDistribution h = new InverseGammaDistribution();
            h.m_Null = true;
            return h;
        }
    }
    /// <summary>
    /// Parse the string literals SQL to construct the class.
    /// </summary>
    /// <param name="s">A string (sqlString) representing an object of this UDT.</param>
    /// <returns>An instance of the InverseGammaDistribution class</returns>
    public static InverseGammaDistribution Parse(SqlString s)
    {
        // Starts from the empty constructor; every path below either fills both fields and builds
        // dist or throws.
        InverseGammaDistribution d = new InverseGammaDistribution();

        // The || short-circuits, so Value is never read on a SQL NULL string. Both NULL and an
        // empty string yield a non-null instance with shape 0 and scale 1, not the Null instance.
        if (s.IsNull || s.Value == "")
        {
            d.m_shape = 0;
            d.m_scale = 1;
        }
        else
        {
            string x = (string)s.Value;
            // Splitting on every comma means neither number may contain a comma. "2.5,1" gives two
            // parts, while "2,5,1" gives three and is rejected below.
            string[] xy = x.Split(',');

            if (xy.Length != 2)
            {
                throw new ArgumentException("Inverse Gamma distribution requires two arguments (shape, scale)");
            }
            // double.TryParse here uses the current culture and allows leading and trailing
            // spaces, so "3, 2" yields shape 3 and scale 2. If the first parse fails, the second
            // is skipped and the exception is thrown.
            if (!double.TryParse(xy[0], out d.m_shape) || !double.TryParse(xy[1], out d.m_scale))
            {
                throw new ArgumentException("Could not parse arguments as (float, float)");
            }
        }
        // dist is built only after both fields are final, so it matches the values Write will
        // later store.
        d.dist = new CSBoost.Distributions.inverse_gamma_distribution(d.m_shape, d.m_scale);
        // Clearing the flag marks the result as a real value, including in the NULL or empty input
        // case above.
        d.m_Null = false;

        return d;
    }
    public override void Read(System.IO.BinaryReader r)
    {
        // Reads must mirror Write: shape, then scale, then the base data. dist is rebuilt from the
        // two doubles before base.Read is called.
        m_shape = r.ReadDouble();
        m_scale = r.ReadDouble();
        dist = new CSBoost.Distributions.inverse_gamma_distribution(m_shape, m_scale);
        base.Read(r);
    }
    public override void Write(System.IO.BinaryWriter w)
    {
        // Shape and scale occupy the first 16 bytes as two 8-byte doubles, and the base class
        // appends its own state after them; this is the order Read expects.
        w.Write(m_shape);
        w.Write(m_scale);
        base.Write(w);
    }
    #endregion

    //######################################################################################
    #region Random generator methods 
    //######################################################################################
    /// <summary>
    /// Parse a float.
    /// </summary>
    /// <param name="item">Float data</param>
    /// <param name="value">Parsed float</param>
    public static void ParseDataRow(object item, out double value)
    {
        // This is the FillRowMethodName target: SQL Server calls it once for each item the
        // enumerable yields and maps value to the FLOAT column. The cast unboxes, so every item
        // must be a boxed double; any other boxed type throws InvalidCastException.
        value = (double)item;
    }

    // Generate inverse gamma distributed random values
    [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable InverseGammaDistRands(double mu, double sigma, int n)
    {
        // mu is passed as the shape and sigma as the scale. The instance is used only for its dist
        // field; none of its ValidateKey-checked methods is called here.
        InverseGammaDistribution dist = new InverseGammaDistribution(mu, sigma);
        // pseudolist receives the CSBoost object and the requested count n. It is returned as the
        // IEnumerable whose items SQL Server hands to ParseDataRow.
        pseudolist v = new pseudolist(dist.dist, n);
        return v;
    }
    #endregion
}
