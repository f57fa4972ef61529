/*
 * Exposes a beta distribution with parameters alpha and beta to SQL Server as a CLR user-defined
 * type, plus static scalar functions and one table-valued function. Each instance keeps its two
 * parameters and a CSBoost beta_distribution built from them in the inherited dist field, and most
 * numeric methods check SQLDistributions.ValidateKey before handing off to the Distribution base
 * class. Values reach this type by the two-argument constructor, by Parse from a "alpha,beta"
 * string, or by Read from the binary form that Write produces. Every static _ function builds a
 * fresh instance from its arguments and calls the matching instance method, so no state carries
 * over between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class BetaDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// Shape parameters; Write stores them ahead of the base class data, and Read rebuilds dist
	/// from them.
	/// </summary>
	private double m_alpha;
	private double m_beta;
    /// <summary>
    /// Builds the underlying distribution at once, so every method that reads dist can be used
    /// right after construction.
    /// </summary>
    public BetaDistribution(double alpha, double beta):base()
    {
        this.m_alpha = alpha;
        this.m_beta = beta;
        this.dist = new CSBoost.Distributions.beta_distribution(m_alpha, m_beta);
    }

    /// <summary>
    /// Leaves alpha and beta at 0 and dist unassigned; Null and Parse start from this and then set
    /// the fields themselves.
    /// </summary>
    public BetaDistribution():base()
	{
	}

    /// <summary>
    /// IsMutator lets SQL Server call this on a stored value and keep the change; the work is done
    /// by the base class.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        base.randomize();
    }
    /// <summary>
    /// Each numeric instance method below follows the same pattern: ValidateKey runs first, so if
    /// it throws, the base calculation never starts.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override SqlDouble cdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override SqlDouble cdfc(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override SqlDouble quantile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override SqlDouble quantilec(SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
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
    /// RHS is passed through unchanged to the base method, which uses it to choose the result.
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
    /// The shape checks from here to discontinuous_on_right skip ValidateKey and call the base
    /// class directly.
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
	/// Casting a null SqlDouble to double throws SqlNullValueException, so a NULL alpha or beta
	/// fails here before any distribution is built; a NULL x still reaches pdf.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble alpha, SqlDouble beta)
    {
		// The call goes through the instance method, so ValidateKey still runs for every static
		// numeric function.
		return (new BetaDistribution((double)alpha, (double)beta)).pdf(x);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).cdf(x);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).cdfc(x);
    }
	/// <summary>
	/// Same pattern as _pdf, with a probability p instead of a point x.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).quantile(p);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).quantilec(q);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).hazard(x);
    }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble alpha, SqlDouble beta )
    {
        return (new BetaDistribution((double)alpha, (double)beta)).chf(x);
    }
	/// <summary>
	/// The moment and summary functions take only alpha and beta, since their results depend on the
	/// parameters alone.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).mean();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).mode();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).median();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).var();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).stdev();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).skew();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).kurt();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).kurt_xs();
    }
	/// <summary>
	/// A new instance is created on every call, so any random state belongs to that one instance
	/// and is dropped on return.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble alpha, SqlDouble beta)
    {
		return (new BetaDistribution((double)alpha, (double)beta)).rand();
    }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).range_from();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).range_to();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).support_from();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).support_to();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).pdf_max();
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).pdf_min();
    }
	/// <summary>
	/// Parameter order is p, RHS, alpha, beta, unlike the other functions, which put only the point
	/// or probability before the parameters.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).pdf_inv(p, RHS);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).percentile(p);
    }
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).percentilerank(x);
    }
    /// <summary>
    /// The boolean static functions have no SqlMethod attribute and reach the instance methods that
    /// skip ValidateKey.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).symmetric();
    }
    public static SqlBoolean _unimodal(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).unimodal();
    }
    public static SqlBoolean _discrete(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).discrete();
    }
    public static SqlBoolean _inverted(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).inverted();
    }
    public static SqlBoolean _strictly_increasing(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).discontinuous_on_right();
    }
    /// <summary>
    /// Reads straight from the CSBoost object, with no ValidateKey call and no base class step; the
    /// double cast turns the library result into the SqlDouble returned.
    /// </summary>
    public SqlDouble antimode() 
    {
        return (SqlDouble) (double)this.dist.antimode();
    }

	/// <summary>
	/// Builds a fresh instance like the other static functions; because antimode skips ValidateKey,
	/// this path has no key check.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _antimode(SqlDouble alpha, SqlDouble beta)
    {
        return (new BetaDistribution((double)alpha, (double)beta)).antimode();
    }

    /// <summary>
    /// G format prints the shortest round-trip form, e.g. alpha 2 and beta 5 give "Beta
    /// Distribution: alpha= 2, beta = 5".
    /// </summary>
    public override string ToString()
    {
        return String.Format(@"Beta Distribution: alpha= {0:G}, beta = {1:G}", 
                                this.m_alpha, this.m_beta);
    }

	/// <summary>
	/// Returns a new instance on each access with m_Null set; its parameters stay 0 and dist is
	/// never built.
	/// </summary>
	public static BetaDistribution Null
	{
		get
		{
			BetaDistribution dist = new BetaDistribution();
			dist.m_Null = true;
			return dist;
		}
	}

	/// <summary>
	/// For a NULL or empty string it uses alpha 0 and beta 1; otherwise it needs exactly two
	/// comma-separated numbers, e.g. "2.5,3" gives alpha 2.5 and beta 3.
	/// </summary>
	public static BetaDistribution Parse(SqlString s)
	{
		BetaDistribution dist = new BetaDistribution();
		if (s.IsNull || s.Value == "")
		{
			dist.m_alpha = 0;
			dist.m_beta = 1;
		} else
		{
			// Splitting on commas means a decimal comma cannot be used inside a value; "1,2,3"
			// gives three items and is rejected.
			string[] items = s.Value.Split(',');
			if (items.Length != 2)
			{
                throw new ArgumentException(@"Beta distribution requires either no arguments or two arguments (alpha, beta)");
			}
			// TryParse uses the current culture and allows spaces around a number, so "2, 5"
			// parses; if alpha fails, the check stops there and beta is not parsed.
			if (!Double.TryParse(items[0], out dist.m_alpha) || !Double.TryParse(items[1], out dist.m_beta))
			{
				throw new ArgumentException(@"Could not parse arguments as (float, float)");
			}
		}
        // Reached on both paths, so every instance returned from Parse has a built distribution
        // and is marked not null.
        dist.dist = new CSBoost.Distributions.beta_distribution(dist.m_alpha, dist.m_beta);
		dist.m_Null = false;
		return dist;
	}

	/// <summary>
	/// Reads alpha then beta in the order Write stores them, and rebuilds dist before the base
	/// class reads its own data from the rest of the stream.
	/// </summary>
	public override void Read(System.IO.BinaryReader r)
	{
		m_alpha = r.ReadDouble();
		m_beta = r.ReadDouble();
        this.dist = new CSBoost.Distributions.beta_distribution(m_alpha, m_beta);
        base.Read(r);
	}

	/// <summary>
	/// Stores the two parameters first, then the base class data; changing this order requires the
	/// same change in Read, or stored values will decode wrongly.
	/// </summary>
	public override void Write(System.IO.BinaryWriter w)
	{
		w.Write(m_alpha);
		w.Write(m_beta);
		base.Write(w);
	}

	/// <summary>
	/// Fill-row method for BetaDistRands: SQL Server passes each item from the enumerable here, and
	/// the unboxing cast needs that item to be a boxed double.
	/// </summary>
	public static void ParseDataRow(Object item, out double value)
	{
		value = (double)item;
	}

	/// <summary>
	/// Table-valued function whose result has one FLOAT column named value, filled row by row
	/// through ParseDataRow.
	/// </summary>
	[SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT",
SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Collections.IEnumerable BetaDistRands(double alpha, double beta, int n)
	{
		// ValidateKey is not called here; the enumerable is built from the CSBoost object and n,
		// and SQL Server enumerates it only after the function returns.
		BetaDistribution dist = new BetaDistribution(alpha, beta);
		pseudolist l = new pseudolist(dist.dist, n);
		return(l);
	}
}
