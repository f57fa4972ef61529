/*
 * Exposes the Cauchy distribution to SQL Server as a CLR user-defined type, with parameters
 * location and scale, that stores them, wraps a CSBoost cauchy_distribution object in the
 * inherited dist field and forwards every statistical query to the Distribution base class.
 * Instances come from the two-argument constructor, from Parse when SQL converts a string to the
 * type, or from Read when SQL Server deserializes a stored value; each path sets dist before any
 * query runs. Instance methods serve calls on a stored value, while the static underscore-prefixed
 * methods build a throwaway instance from their location and scale arguments and call the matching
 * instance method. CauchyDistRands adds a table-valued function that streams random draws back as
 * rows.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections;
using System.IO;

/// <summary>
/// Format.UserDefined makes SQL Server call the IBinarySerialize Read and Write methods below to
/// store a value, and MaxByteSize = 8000 caps the size of that serialized form.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class CauchyDistribution : Distribution, INullable, IBinarySerialize
{
    // Declaring members for serialization
    private double m_location;
    /// <summary>
    /// Together with m_location, these are the only Cauchy-specific state written by Write and read
    /// back by Read, and dist is rebuilt from them rather than stored.
    /// </summary>
    private double m_scale;

    /// <summary>
    /// Builds dist at once so every forwarding method can use it straight after construction; the
    /// arguments are not checked here.
    /// </summary>
    public CauchyDistribution(double location, double scale)
    {
        m_location = location;
        m_scale = scale;
        dist = new CSBoost.Distributions.cauchy_distribution(
            m_location, m_scale);
    }

    /// <summary>
    /// Leaves both parameters at 0.0 and dist unset; Null, Parse and SQL Server's deserialization
    /// use it and then fill the fields in.
    /// </summary>
    public CauchyDistribution() { }

    /// <summary>
    /// IsMutator = true lets SQL call this on a column or variable in an UPDATE or SET so that the
    /// changed state is kept.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }


    /// <summary>
    /// Like every numeric query below, calls SQLDistributions.ValidateKey before delegating, so the
    /// base computation runs only if that call returns without throwing.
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


    /// <summary>
    /// p is handed to the base unchanged; any range checks on it belong to base.quantile or the
    /// CSBoost object.
    /// </summary>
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


    /// <summary>
    /// Draws from the distribution held in dist; the static _rand builds a fresh instance each
    /// call.
    /// </summary>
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
    /// The RHS flag goes to the base as given, so choosing which side of the density the result
    /// lies on is done there.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p, RHS);
    }


    /// <summary>
    /// percentile and percentilerank forward p and x as given.
    /// </summary>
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
    /// This and the other SqlBoolean shape queries forward straight to the base, with no
    /// ValidateKey call and no SqlMethod attribute.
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
    /// Reads location.Value and scale.Value, which throw SqlNullValueException when either argument
    /// is SQL NULL, so a NULL parameter fails rather than returning NULL; x is passed on as a
    /// SqlDouble, and pdf then runs the ValidateKey check.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).pdf(x);
    }


    /// <summary>
    /// The same build-and-forward pattern repeats for every static below; only the instance method
    /// called and the extra leading arguments differ.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).cdf(x);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).cdfc(x);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).quantile(p);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).quantilec(q);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).hazard(x);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).chf(x);
    }


    /// <summary>
    /// The parameter-only statics take just location and scale, because the moments and other
    /// summaries depend on nothing else.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).mean();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).mode();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).median();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).var();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).stdev();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).skew();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).kurt();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).kurt_xs();
    }


    /// <summary>
    /// A new instance and CSBoost object are built on every call.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).rand();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).range_from();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).range_to();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).support_from();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).support_to();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).pdf_max();
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).pdf_min();
    }


    /// <summary>
    /// Argument order is p, RHS, then the two distribution parameters, matching the instance
    /// pdf_inv followed by the constructor arguments.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).pdf_inv(p, RHS);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).percentile(p);
    }


    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).percentilerank(x);
    }


    /// <summary>
    /// Shape queries are built the same way but call the Boolean forwarders, so no ValidateKey
    /// check happens on this path either.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).symmetric();
    }


    public static SqlBoolean _unimodal(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).unimodal();
    }


    public static SqlBoolean _discrete(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).discrete();
    }


    public static SqlBoolean _inverted(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).inverted();
    }


    public static SqlBoolean _strictly_increasing(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).strictly_increasing();
    }


    public static SqlBoolean _strictly_decreasing(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).strictly_decreasing();
    }


    public static SqlBoolean _discontinuous_on_left(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).discontinuous_on_left();
    }


    public static SqlBoolean _discontinuous_on_right(SqlDouble location, SqlDouble scale)
    {
        return new CauchyDistribution(
                location.Value, scale.Value).discontinuous_on_right();
    }



    /// <summary>
    /// Uses the G format for both numbers; location 0 and scale 2.5 give "Cauchy Distribution:
    /// location= 0, scale = 2.5".
    /// </summary>
    public override string ToString()
    {
        return String.Format(
                "Cauchy Distribution: location= {0:G}, scale = {1:G}", 
                m_location,
                m_scale);
    }


    /// <summary>
    /// Each read of this property returns a new instance with m_Null set and dist left unset, which
    /// SQL Server uses to stand for a NULL of this type.
    /// </summary>
    public static CauchyDistribution Null
    {
        get
        {
            CauchyDistribution h = new CauchyDistribution();
            h.m_Null = true;
            return h;
        }
    }


    /// <summary>
    /// Called when SQL converts a string to this type; a NULL or empty string gives the default
    /// location 0.0 and scale 1.0.
    /// </summary>
    public static CauchyDistribution Parse(SqlString s)
    {
        CauchyDistribution u = new CauchyDistribution();
        if (s.IsNull || s.Value == "")
        {
            u.m_location = 0.0;
            u.m_scale = 1.0;
        }
        else 
        {
            // Splitting on commas requires exactly two pieces: "0,2" gives location 0 and scale 2,
            // while "5" or "1,2,3" throws ArgumentException.
            string[] _parts = s.Value.Split(',');
            if (_parts.Length != 2)
                throw new System.ArgumentException(
                    "Cauchy distribution requires either no arguments " +
                    "or two arguments (location, scale)");

            // double.TryParse follows the current culture's number format, and the short-circuit
            // means the scale is parsed only if the location parsed.
            if (!double.TryParse(_parts[0], out u.m_location) ||
                 !double.TryParse(_parts[1], out u.m_scale))
            {
                throw new System.ArgumentException(
                    "Could not parse arguments as (float, float)");
            }
                
        }
            
        // dist is built on both branches, so a parsed value is usable at once, and m_Null is
        // cleared so it is not taken as NULL.
        u.dist = new CSBoost.Distributions.cauchy_distribution(
            u.m_location, u.m_scale);
        u.m_Null = false;
        return u;
    }

    /// <summary>
    /// Reads the two doubles in the order Write emits them, rebuilds dist from them, then hands the
    /// rest of the stream to the base; changing this order without changing Write in step corrupts
    /// stored values.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_location = r.ReadDouble();
        m_scale = r.ReadDouble();
        dist = new CSBoost.Distributions.cauchy_distribution(
           m_location, m_scale);
        base.Read(r);
    }

    /// <summary>
    /// Emits location and scale first, then lets the base append its own state, the exact layout
    /// Read expects.
    /// </summary>
    public override void Write(BinaryWriter w)
    {
        w.Write(m_location);
        w.Write(m_scale);
        base.Write(w);
    }
    
	/// <summary>
	/// Fill-row method for CauchyDistRands: SQL Server passes each enumerated item here and maps
	/// value to the FLOAT column.
	/// </summary>
	public static void ParseDataRow(
	        Object item,
		    out double	value
	)
	{
	    // Unboxing cast, so an item that is not a boxed double throws InvalidCastException.
	    value = (double)item;
	}
	    

    /// <summary>
    /// FillRowMethodName and TableDefinition tie this table-valued function to ParseDataRow and a
    /// single FLOAT column named value.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow", 
	    TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable CauchyDistRands(double mu, double sigma, int n)
    {
        // Builds the distribution from mu and sigma, then passes its dist object and the count n
        // to pseudolist, which SQL Server enumerates to produce the rows.
        CauchyDistribution _d = new CauchyDistribution(mu, sigma);
        pseudolist _list = new pseudolist(_d.dist, n);
        return _list;
    }

}
