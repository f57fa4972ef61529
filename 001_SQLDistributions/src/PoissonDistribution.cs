/*
 * Exposes a Poisson distribution with the single parameter lambda to SQL Server as a CLR
 * user-defined type, backed by a CSBoost poisson_distribution object held in the inherited dist
 * field. Instance methods run SQLDistributions.ValidateKey for the numeric queries and then hand
 * the work to the Distribution base class. The static underscore-prefixed methods let SQL call the
 * same queries without a stored UDT value: each builds a throwaway instance from lambda and calls
 * the matching instance method. Parse, Read and the constructor set m_gamma and then rebuild dist
 * from it, and Read must consume fields in exactly the order Write emits them. PoissonDistRands is
 * a table-valued function that streams n random draws through ParseDataRow.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;
using CSBoost.Distributions;

// For this distribution, we have one parameter:
// lambda


[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class PoissonDistribution : Distribution, INullable, IBinarySerialize
{

    /// <summary>
    /// Lambda is the only value this class serializes itself; dist is rebuilt from it rather than
    /// stored, so every path that assigns m_gamma (constructor, Parse, Read) also reconstructs
    /// dist.
    /// </summary>
    double m_gamma;  // For the Poisson distribution, m_gamma holds lambda



    // Main constructor
    public PoissonDistribution(double lambda)
    {
        // The field is set first so that ToString and Write report the same lambda the Boost
        // object was built with.
        m_gamma = lambda;
        // The default constructor below leaves dist unassigned, so only this constructor, Parse
        // and Read yield an instance whose dist is set.
        dist = new poisson_distribution(m_gamma);
    }

    // Default constructor calls the base class default constructor
    public PoissonDistribution()
    {
    }

    /// <summary>
    /// IsMutator marks this as a state-changing method, which SQL Server permits only on methods
    /// flagged this way, for example in an UPDATE that calls it on a column.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        // Unlike the numeric queries below, no ValidateKey call is made before delegating.
        base.randomize();
    }

    /// <summary>
    /// This method and each numeric query after it, through percentilerank, declare system data
    /// read access and call ValidateKey before delegating to the base class.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        // ValidateKey runs on every call before the base computation, so nothing is computed for a
        // call that it stops by throwing.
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
        // The RHS flag is passed through unchanged; this class adds no handling of its own.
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
    /// These boolean shape queries carry no SqlMethod attribute and skip ValidateKey, unlike the
    /// numeric queries above.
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
    /// Static form for SQL callers: _pdf(3, 2) is the same as new PoissonDistribution(2).pdf(3).
    /// Reading lambda.Value on a SQL NULL throws SqlNullValueException, and because the call goes
    /// through the instance method, ValidateKey still runs. Each static form below follows this
    /// pattern.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble lambda)
    {
        // A fresh distribution object is built for every call; nothing is cached between calls.
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.pdf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.cdf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.cdfc(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.quantile(p));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.quantilec(q));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.hazard(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.chf(x));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.mean());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.mode());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.median());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.var());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.stdev());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.skew());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.kurt());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.kurt_xs());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.rand());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.range_from());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.range_to());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.support_from());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.support_to());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max( SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.pdf_max());
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min( SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.pdf_min());
    }

    /// <summary>
    /// Lambda comes last, after the query arguments p and RHS, matching the other static forms,
    /// where the distribution parameter trails.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.pdf_inv(p, RHS));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.percentile(p));
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.percentilerank(x));
    }

    /// <summary>
    /// The static boolean forms, like their instance counterparts, have no SqlMethod attribute and
    /// call no ValidateKey of their own.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.symmetric());
    }

    public static SqlBoolean _unimodal(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.unimodal());
    }

    public static SqlBoolean _discrete(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.discrete());
    }

    public static SqlBoolean _inverted(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.inverted());
    }

    public static SqlBoolean _strictly_increasing(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.strictly_increasing());
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.strictly_decreasing());
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.discontinuous_on_left());
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble lambda)
    {
        Distribution local = new PoissonDistribution(lambda.Value);
        return (local.discontinuous_on_right());
    }

    // Overriding our ToString() method.
    public override string ToString()
    {
        // The G format prints lambda in general form, so lambda 2.5 gives "Poisson Distribution:
        // lambda = 2.5".
        return String.Format("Poisson Distribution: lambda = {0:G}",m_gamma);
    }


    // Returns an instance marked as null
    public static PoissonDistribution Null
    {
        // The instance comes from the default constructor, so m_gamma stays 0 and dist is not
        // assigned here; only the m_Null flag marks it as SQL NULL.
        get
        {
            PoissonDistribution d = new PoissonDistribution();
            d.m_Null = true;
            return d;
        }
    }

    // Emulates a successful constructor; an empty or null string gives lambda = 1
    public static PoissonDistribution Parse(SqlString s)
    {
        // The default constructor
        PoissonDistribution d = new PoissonDistribution();
        // Both a SQL NULL string and an empty string select the default lambda of 1.0. The Split
        // branch therefore never sees an empty string.
        if(s.IsNull || s.Value ==  "")
        {
            d.m_gamma = 1.0;
        }
        else
        {

            // Split according to comma separators
            string[] nulist = s.Value.Split(',');

            // Begin verifying user input:

            // If other than exactly 1 argument is submitted
            if (nulist.Length != 1)
            {
                // Splitting on commas means "2" yields one element while "2,3" yields two and is
                // rejected, so exactly one value is accepted.
                throw new ArgumentException("Poisson distribution requires either no arguments (for lambda = 1) or one argument (lambda)");
            }

            // If the argument is not parsable to a double
            if (!(double.TryParse(nulist[0], out d.m_gamma)))
            {
                // TryParse writes straight into m_gamma and follows the current culture's number
                // format, so "4.5" gives 4.5 where a period is the decimal separator. Parse checks
                // only the count and the number format, not the range of lambda.
                throw new ArgumentException("Could not parse arguments as (float)");
            }
        }

        // now initialize the C# Boost Library object
        // with the new lambda
        d.dist = new poisson_distribution(d.m_gamma);

        // The null flag is cleared only after dist has been built; a throw above leaves no
        // half-built instance returned.
        d.m_Null = false;
        return d;
    }

    /// <summary>
    /// Read must mirror Write exactly: first the 8-byte lambda, then whatever the base class wrote.
    /// Changing either order corrupts every stored value.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        // initialize the C# dist object of our inherited class
        m_gamma = r.ReadDouble();
        // dist is not part of the stream; it is recreated from the deserialized lambda before
        // base.Read fills in the remaining inherited fields.
        dist = new poisson_distribution(m_gamma);
        // pass in the reader to our super's Read to fill out our base fields
        base.Read(r);
    }

    // forces us to write our fields out to stream
    public override void Write(BinaryWriter w)
    {
        // Lambda goes first as an 8-byte double, and base.Write appends its fields after it; the
        // whole serialized form must stay within the 8000-byte MaxByteSize on the class.
        w.Write(m_gamma);
        // call Super's write to finish
        base.Write(w);
    }

    // for parsing a row of data
    public static void ParseDataRow(object item, out double value)
    {
        // Fill-row method named by PoissonDistRands: each element its enumerator yields is unboxed
        // here into the single FLOAT column, so any element that is not a boxed double throws
        // InvalidCastException.
        value = (double)item;
    }

    // our static table value function returns an IEnumerable.    This gets called once to initialize the enumerator, and then
    // each call to MoveNext() calls ParseDataRow with the next object obtained from the enumerator.
    [SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT",
                 SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable PoissonDistRands(double lambda, int n)
    {
        // First create a Poisson Distribution UDT using given lambda
        PoissonDistribution pdist = new PoissonDistribution(lambda);

        // Build a list of n random values drawn from the distribution
        pseudolist r = new pseudolist(pdist.dist, n);

        // Return as an IEnumerable of floats
        return ((IEnumerable)r);
    }

};
