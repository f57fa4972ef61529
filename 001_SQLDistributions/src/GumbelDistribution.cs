/*
 * A SQL Server CLR user-defined type for the Gumbel distribution, built from a location and a
 * scale held in a CSBoost extreme_value_distribution stored in the inherited dist field. Each
 * SqlDouble instance method calls SQLDistributions.ValidateKey and then hands off to the
 * Distribution base class, while the SqlBoolean shape queries hand off with no key check. Static
 * underscore-prefixed twins take location and scale as extra arguments, build a throwaway instance
 * and call the matching instance method, so they follow the same path. Parse, Null, Read and Write
 * cover SQL creation and storage, and GumbelDistRands streams draws as a one-column table.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Collections;
using CSBoost;
using CSBoost.Distributions;

/// <summary>
/// Format.UserDefined means SQL Server stores the value only through the Read and Write methods
/// below, and the serialized form may take at most 8000 bytes.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class GumbelDistribution : Distribution, INullable, IBinarySerialize
{

    /// <summary>
    /// Kept beside dist because only these two doubles are written in Write and shown by ToString;
    /// dist is rebuilt from them.
    /// </summary>
    private double m_location;
    private double m_scale;

    /// <summary>
    /// Both fields and dist are set here, and Parse and Read repeat the same assignment, so any new
    /// parameter must be added in all three places.
    /// </summary>
    public GumbelDistribution(double location, double scale)
    {
        m_location = location;
        m_scale = scale;
        dist = new extreme_value_distribution(m_location, m_scale);

    }

    /// <summary>
    /// SQL Server needs a public parameterless constructor for a UDT; it leaves dist unassigned and
    /// both fields at zero, so Parse, Read or the Null property must complete the object.
    /// </summary>
    public GumbelDistribution()
    {
    }

    /// <summary>
    /// IsMutator marks this as a method that changes the stored value, so SQL Server allows it only
    /// where the instance can be updated. Unlike the read methods below, it skips the key check.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();

    }

    /// <summary>
    /// From here through percentilerank, each SqlDouble override runs the same two steps: the key
    /// check, then the base implementation. SystemDataAccess Read declares to SQL Server that the
    /// method may read system data.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // Runs before the base call, so a failure here stops the calculation before any
        // distribution code runs.
        SQLDistributions.ValidateKey();
        return (base.pdf(x));

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return (base.cdf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdfc(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return (base.cdfc(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return (base.quantile(p));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantilec(SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return (base.quantilec(q));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble hazard(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return (base.hazard(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble chf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return (base.chf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mean()
    {
        SQLDistributions.ValidateKey();
        return (base.mean());

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble mode()
    {
        SQLDistributions.ValidateKey();
        return (base.mode());

    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble median()
    {
        SQLDistributions.ValidateKey();
        return (base.median());

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble var()
    {
        SQLDistributions.ValidateKey();
        return (base.var());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble stdev()
    {
        SQLDistributions.ValidateKey();
        return (base.stdev());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble skew()
    {
        SQLDistributions.ValidateKey();
        return (base.skew());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt()
    {
        SQLDistributions.ValidateKey();
        return (base.kurt());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble kurt_xs()
    {
        SQLDistributions.ValidateKey();
        return (base.kurt_xs());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble rand()
    {
        SQLDistributions.ValidateKey();
        return (base.rand());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_from()
    {
        SQLDistributions.ValidateKey();
        return (base.range_from());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble range_to()
    {
        SQLDistributions.ValidateKey();
        return (base.range_to());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_from()
    {
        SQLDistributions.ValidateKey();
        return (base.support_from());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble support_to()
    {
        SQLDistributions.ValidateKey();
        return (base.support_to());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_max()
    {
        SQLDistributions.ValidateKey();
        return (base.pdf_max());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_min()
    {
        SQLDistributions.ValidateKey();
        return (base.pdf_min());
    }

    /// <summary>
    /// The RHS flag is passed to the base unchanged; it is needed here as well as p, presumably to
    /// choose between points that share one density value.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return (base.pdf_inv(p, RHS));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return (base.percentile(p));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentilerank(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return (base.percentilerank(x));
    }

    /// <summary>
    /// The eight SqlBoolean shape queries from here on carry no SqlMethod attribute and make no key
    /// check.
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

    //now we define the static versions of all the methodsd

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        // Builds a new instance for each call and calls the instance method, so the key check
        // still happens. For example, _pdf(x, 0, 1) evaluates the density of a Gumbel distribution
        // with location 0 and scale 1. A SQL NULL location or scale makes SqlDouble.Value throw
        // SqlNullValueException before construction.
        return (new GumbelDistribution(location.Value, scale.Value)).pdf(x);

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).cdf(x));

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).cdfc(x));

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        // The probability comes first and the two distribution parameters follow, the same order
        // as _pdf and the other point functions.
        return (new GumbelDistribution(location.Value, scale.Value).quantile(p));

    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).quantilec(q));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).hazard(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).chf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble location, SqlDouble scale)
    {
        // Moment and summary functions need no point, so they take only location and scale.
        return (new GumbelDistribution(location.Value, scale.Value).mean());

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).mode());

    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).median());

    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).var());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).stdev());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).skew());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).kurt());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).kurt_xs());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble location, SqlDouble scale)
    {
        // Each call builds a fresh instance, so no stored UDT value or state from an earlier
        // randomize call is used for this draw.
        return (new GumbelDistribution(location.Value, scale.Value).rand());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).range_from());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).range_to());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).support_from());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).support_to());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).pdf_max());
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).pdf_min());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble location, SqlDouble scale)
    {
        // Argument order is p, RHS, then the two parameters, matching the instance pdf_inv with
        // location and scale appended.
        return (new GumbelDistribution(location.Value, scale.Value).pdf_inv(p, RHS));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).percentile(p));
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).percentilerank(x));
    }

    public static SqlBoolean _symmetric(SqlDouble location, SqlDouble scale)
    {
        // Goes straight to the instance query, which makes no key check.
        return (new GumbelDistribution(location.Value, scale.Value).symmetric());

    }

    public static SqlBoolean _unimodal(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).unimodal());
    }

    public static SqlBoolean _discrete(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).discrete());
    }

    public static SqlBoolean _inverted(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).inverted());
    }

    public static SqlBoolean _strictly_increasing(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).strictly_increasing());
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).strictly_decreasing());
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).discontinuous_on_left());
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble location, SqlDouble scale)
    {
        return (new GumbelDistribution(location.Value, scale.Value).discontinuous_on_right());
    }



    public override string ToString()
    {
        // The G format gives the shortest round-trip style text, so location 0 and scale 1 print
        // as "Gumbel Distribution: location= 0, scale = 1".
        return string.Format("Gumbel Distribution: location= {0:G}, scale = {1:G}", m_location, m_scale);
    }

    // Define the Null property
    new public static GumbelDistribution Null
    {
        get
        {
            // Built with the parameterless constructor, so the null instance has no dist and zero
            // parameters; only the m_Null flag marks it.
            GumbelDistribution h = new GumbelDistribution();
            h.m_Null = true;
            return h;
        }
    }

    // Define the Parse method:
    new public static GumbelDistribution Parse(SqlString s)
    {
        // The new instance starts with no dist; both branches below set the fields before dist is
        // built from them.
        GumbelDistribution u = new GumbelDistribution();

        // A SQL NULL or empty string gives the default of location 0 and scale 1 rather than a
        // null instance.
        if (s.IsNull || s.Value == "")
        {
            u.m_location = 0;
            u.m_scale = 1;
        }
        else
        {
            // Text like "3,2" splits into two parts, giving location 3 and scale 2; "3" or "3,2,1"
            // fails the count check below.
            string[] xy = s.Value.Split(",".ToCharArray());
            if (xy.Length != 2) { throw new System.ArgumentException("Gumbel distribution requires either no arguments or two arguments (location, scale)"); }
            // Parsing uses the current culture through double.TryParse; if either part fails, the
            // exception is thrown even though the first may already have been assigned.
            if (!double.TryParse(xy[0], out u.m_location) || !double.TryParse(xy[1], out u.m_scale))
            {
                throw new System.ArgumentException("Could not parse arguments as (float, float)");
            }
        }
        // Rebuilt from the parsed or default fields so dist and the stored parameters agree.
        u.dist = new extreme_value_distribution(u.m_location, u.m_scale);
        // Cleared explicitly because the instance came from the parameterless constructor.
        u.m_Null = false;

        return u;
    }

    /// <summary>
    /// The read order must mirror Write: location, scale, then the base data.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_location = r.ReadDouble();
        m_scale = r.ReadDouble();
        // The Gumbel part of the stream holds only the two doubles, so the distribution object is
        // recreated from them before the base class reads its own data.
        dist = new extreme_value_distribution(m_location, m_scale);
        base.Read(r);
    }

    /// <summary>
    /// Writes the two parameters first, matching the order Read expects; changing either method
    /// alone corrupts stored values.
    /// </summary>
    public override void Write(System.IO.BinaryWriter w)
    {
        w.Write(m_location);
        w.Write(m_scale);
        // The base class appends its own data after the parameters.
        base.Write(w);
    }

    ///  The following is a worker function for the GumbelDistRands function below: It parses a given array position into its component parts for the column setup given in the table definition:

    public static void ParseDataRow(Object item, out double value)
    {
        // SQL Server calls this once per item the enumerable yields and sends the output value to
        // the value FLOAT column; an item that is not a boxed double throws InvalidCastException.
        value = (double)item;
    }


    /// function to produce random draws from the Gumbel distrubtion  This relies on a helper class called pseudolist, which contains an IEnumerable interface:
    [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow",
    TableDefinition = "value FLOAT",
    SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable GumbelDistRands(double mu, double sigma, Int32 n)
    {
        // mu and sigma are the location and scale, so GumbelDistRands(0, 1, 5) asks for five draws
        // with location 0 and scale 1.
        GumbelDistribution gum = new GumbelDistribution(mu, sigma);
        // Only the inner distribution and the count reach the list, so the key checks in the
        // instance methods are not part of this path.
        pseudolist randlist = new pseudolist(gum.dist, n);
        return randlist;
    }

}
