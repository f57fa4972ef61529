/*
 * Exposes a logistic distribution with a location and a scale parameter as a SQL Server CLR
 * user-defined type by wrapping a logistic_distribution held in the inherited dist field. Most
 * instance methods call SQLDistributions.ValidateKey and then delegate to the Distribution base
 * class. The underscore-prefixed static methods build a fresh instance from explicit parameters on
 * each call, so they work as scalar functions without a stored value. Parse builds an instance
 * from a "location,scale" string, and Read and Write persist the two parameters ahead of the base
 * state, rebuilding dist on read. LogisticDistRands returns random draws as a one-column table
 * through pseudolist and ParseDataRow.
 */
#region Using directives

using System;
using System.IO;

using System.Data.Sql;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using CSBoost.Distributions;
#endregion

/// <summary>
/// Format.UserDefined makes SQL Server rely on the IBinarySerialize Read and Write methods below
/// rather than native serialization, and MaxByteSize caps what Write may emit at 8000 bytes,
/// including the base state.
/// </summary>
[Serializable()]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class LogisticDistribution : Distribution, INullable, IBinarySerialize {

    /// <summary>
    /// The defaults 0 and 1 are the values a parameterless instance reports until Parse or Read
    /// overwrites them; Parse falls back to the same pair on null or empty input.
    /// </summary>
    double m_location = 0;// Location parameter of the distribution
    double m_scale = 1;// Scale parameter of the distribution
    
    /// <summary>
    /// The fields and dist are set together and must stay in step: ToString and Write report the
    /// fields, while dist is the object handed to pseudolist and rebuilt whenever the fields
    /// change.
    /// </summary>
    public LogisticDistribution(double location, double scale) {
        m_location = location;
        m_scale = scale;
        dist = new logistic_distribution(m_location, m_scale);
    }

    /// <summary>
    /// The parameterless form does not create dist itself; it is the form used by Null, Parse and
    /// SQL Server deserialization, where Parse and Read assign dist afterwards.
    /// </summary>
    public LogisticDistribution() {
    }

    /// <summary>
    /// IsMutator tells SQL Server that this call changes the stored value, so it can only be used
    /// where the instance may be modified, such as an UPDATE SET clause or a variable; unlike the
    /// read methods, it skips ValidateKey.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize() 
    {
        base.randomize();
    }

    /// <summary>
    /// From here through percentilerank, each method calls SQLDistributions.ValidateKey before
    /// delegating to the base class, so a failing check stops the computation before any result is
    /// produced; the attribute declares read access to system data for these calls.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x) 
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }

    [SqlMethod(SystemDataAccess=SystemDataAccessKind.Read)]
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
    /// The probability p is passed to the base unchanged; this wrapper does no range checking of
    /// its own.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }

    /// <summary>
    /// The complementary form takes the upper-tail probability q and hands it on unchanged, just as
    /// quantile does with p.
    /// </summary>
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
    /// The RHS flag is passed through with p, so the base decides which side of the density curve
    /// the returned point lies on.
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
    /// The shape queries from here to discontinuous_on_right carry no SqlMethod attribute and do
    /// not call ValidateKey; they only forward to the base.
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
    /// Each static wrapper builds a new instance per call from location and scale, so no state
    /// carries over between calls. Reading .Value on a null SqlDouble parameter throws
    /// SqlNullValueException, while a null x is handed to the instance method as it is.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return (new LogisticDistribution(location.Value, scale.Value)).pdf(x);
    }
    /// <summary>
    /// Example: _cdf(0, 0, 1) builds the instance with location 0 and scale 1 and returns its cdf
    /// at 0, which for a logistic distribution is 0.5, because the CDF at the location is one half.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).quantile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).chf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).mean();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).mode();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).median();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).var();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).stdev();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).skew();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).kurt();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).kurt_xs();
    }
    /// <summary>
    /// A new instance is created for every call, so each call draws from whatever generator state
    /// the base class sets up for that fresh object.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).rand();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).range_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).range_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).support_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).support_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).pdf_max();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).pdf_min();
    }
    /// <summary>
    /// The argument order is p, RHS, then the two parameters, matching the instance pdf_inv with
    /// the distribution parameters appended.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).pdf_inv(p, RHS);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).percentile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).percentilerank(x);
    }
    /// <summary>
    /// These boolean wrappers follow the same pattern as the numeric ones, building a new instance
    /// each time, and like their instance counterparts they bypass ValidateKey.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).discrete();
    }
    public static SqlBoolean _inverted(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble location, SqlDouble scale)
    {
        return new LogisticDistribution(location.Value, scale.Value).discontinuous_on_right();
    }
    /// <summary>
    /// The G format prints the shortest general form; for example, location 2.5 and scale 1 gives
    /// "Logistic Distribution: location= 2.5, scale = 1".
    /// </summary>
    public override string ToString()
    {
        return string.Format("Logistic Distribution: location= {0:G}, scale = {1:G}", m_location, m_scale);
    }


    /// <summary>
    /// Returns a fresh instance flagged through the inherited m_Null field; no dist is built, and
    /// the parameters keep their defaults of 0 and 1.
    /// </summary>
    public static LogisticDistribution Null
    {
        get
        {
            LogisticDistribution h = new LogisticDistribution();
            h.m_Null = true;
            return h;
        }
    }

    /// <summary>
    /// Null or empty input yields the default pair (0, 1). Otherwise the text must split on commas
    /// into exactly two pieces: " 1.5, 2" gives location 1.5 and scale 2, because leading white
    /// space is accepted by double.TryParse, while "5" or "1,2,3" fails the count check.
    /// </summary>
    public static LogisticDistribution Parse(SqlString s)
    {
        LogisticDistribution param = new LogisticDistribution();
        if (s.IsNull || s.Value == "")
        {
            param.m_location = 0.0;
            param.m_scale = 1;
        }
        else
        {
            // Parse read values, return a Distribution
            // Expects a comma separated pair of doubles
            string str = s.Value;
            // double.TryParse without a culture argument uses the current culture, so where the
            // comma is the decimal separator a value such as "1,5" is split here rather than read
            // as one number.
            string[] arrParams = str.Split(',');
            if (arrParams.Length != 2)
            {
                throw new ArgumentException("Logistic distribution requires either no arguments or two arguments (location, scale)");
            }
            // The && short-circuits, so when the first piece fails to parse, the second is never
            // tried and the same exception is thrown either way.
            if ( !( double.TryParse(arrParams[0], out param.m_location)  && double.TryParse(arrParams[1], out param.m_scale)  ))
            {
                throw new ArgumentException("Could not parse arguments as (float, float)");
            }            
        }
        // dist is built only after both fields are final, so the distribution object always
        // reflects the parsed or default values, and clearing m_Null marks the result as a real
        // value.
        param.dist = new logistic_distribution(param.m_location, param.m_scale);
        param.m_Null = false;
        return param;
    }


    /// <summary>
    /// The order must mirror Write exactly: two doubles, location then scale, followed by the base
    /// state. dist is rebuilt from the values just read before the base reads its part, because the
    /// stored bytes carry only the parameters and not the distribution object.
    /// </summary>
    public override void Read(System.IO.BinaryReader r)
    {
        m_location = r.ReadDouble();
        m_scale = r.ReadDouble();
        dist = new logistic_distribution(m_location, m_scale);
        base.Read(r);
    }

    /// <summary>
    /// The two doubles take 16 bytes ahead of whatever base.Write adds, and that total must stay
    /// within the 8000-byte MaxByteSize declared on the type.
    /// </summary>
    public override void Write(System.IO.BinaryWriter w)
    {
        // Makes the distribution parameters persistent
        w.Write(m_location);
        // Swapping the order of these writes without changing Read would silently exchange
        // location and scale on the next load.
        w.Write(m_scale);
        base.Write(w);
    }

    // FillRow method to parse an object into table value row values
    public static void ParseDataRow(object item, out double value)
    {
        // The unboxing cast needs item to be a boxed double exactly; any other boxed type, or
        // null, throws at this point for that row.
        value = (double)item;
    }


    /// <summary>
    /// This table-valued function returns the enumerable to SQL Server, which passes each item to
    /// ParseDataRow to fill the single FLOAT column named value. mu and sigma become the location
    /// and scale, and n is handed to pseudolist together with the new instance's dist.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable LogisticDistRands(double mu, double sigma, int n)
    {
        LogisticDistribution ld = new LogisticDistribution(mu, sigma);
        pseudolist enumerator = new pseudolist(ld.dist, n);
        return enumerator;
    }
}
