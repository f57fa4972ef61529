/*
 * Exposes a non-central beta distribution with parameters alpha, beta and lambda as a SQL Server
 * CLR user-defined type, and also as static functions that take those parameters directly. An
 * instance keeps its parameters in three fields and builds a CSBoost non_central_beta_distribution
 * from them into the inherited dist field, which the base class methods work on. Instances come
 * from the three-argument constructor, from Parse on SQL text, or from the parameterless
 * constructor followed by Read during deserialization. The constructor, Parse and Read each set
 * the fields before building dist. Most instance statistics call SQLDistributions.ValidateKey and
 * then defer to the base, and each static underscore function builds a fresh instance per call and
 * invokes the matching instance method.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Server;

/// <summary>
/// Format.UserDefined makes SQL Server store values through the Read and Write methods below.
/// MaxByteSize limits a stored value to 8000 bytes, which the 24 bytes of parameters plus whatever
/// base.Write adds must fit.
/// </summary>
[Serializable]
[SqlUserDefinedType(
		Format.UserDefined, //use custom binary serialization 
		MaxByteSize = 8000 //the maximum data size in bytes          
     )]
public class NonCentralBetaDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// These three fields are the only state this class adds, and the constructors, Write, Read and
	/// ToString all handle them in the order alpha, beta, lambda.
	/// </summary>
	private double m_alpha;
	private double m_beta;
	private double m_lambda;
	/// <summary>
	/// Stores the parameters and then creates the CSBoost distribution from them, so dist matches
	/// the fields on this path. Nothing is checked here; any limits on the values are left to the
	/// CSBoost constructor.
	/// </summary>
	public NonCentralBetaDistribution(double alpha, double beta, double lambda)
	{
		m_alpha = alpha;
		m_beta = beta;
		m_lambda = lambda;
		dist = new CSBoost.Distributions.non_central_beta_distribution(m_alpha, m_beta, m_lambda);
	}
	/// <summary>
	/// Leaves the fields at zero and dist unset. Null, Parse and deserialization start from this,
	/// and Parse and Read fill the state before any statistic can use dist.
	/// </summary>
	public NonCentralBetaDistribution()
	{
	}

	// Mutators
	[SqlMethod(IsMutator = true)]
	public override void randomize()
	{
		// Marked as a mutator so SQL Server lets it change a stored value, for example in an
		// UPDATE; all the work is in the base class.
		base.randomize();
	}
	/// <summary>
	/// Each statistic from here to percentilerank takes the same two steps: call
	/// SQLDistributions.ValidateKey, then return the base class result computed from dist. If
	/// ValidateKey throws, the base computation is never reached.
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
	/// RHS is forwarded unchanged together with p; apart from the extra argument, this follows the
	/// same validate-then-delegate pattern.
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
	/// The shape predicates from here to discontinuous_on_right have neither the SqlMethod
	/// attribute nor the ValidateKey call, so they go straight to the base.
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
	/// Static form for use without a stored value. It builds a new instance from the three SQL
	/// parameters on every call and runs the instance pdf, which performs ValidateKey itself.
	/// Nothing is cached, so each call constructs a new CSBoost distribution.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		// Reading .Value on a SqlDouble that is SQL NULL throws SqlNullValueException, so a NULL
		// alpha, beta or lambda fails here rather than yielding NULL. x is passed on as a
		// SqlDouble, and its NULL handling is left to the base.
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.pdf(x);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdf(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.cdf(x);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdfc(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.cdfc(x);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantile(SqlDouble p, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.quantile(p);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantilec(SqlDouble q, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.quantilec(q);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _hazard(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.hazard(x);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _chf(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.chf(x);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mean(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.mean();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mode(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.mode();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _median(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.median();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _var(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.var();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _stdev(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.stdev();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _skew(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.skew();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.kurt();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt_xs(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.kurt_xs();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _rand(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.rand();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_from(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.range_from();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_to(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.range_to();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_from(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.support_from();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_to(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.support_to();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_max(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.pdf_max();
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_min(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.pdf_min();
	}
	/// <summary>
	/// Arguments arrive as p, RHS and then the three parameters; only p and RHS reach the instance
	/// pdf_inv.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.pdf_inv(p, RHS);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentile(SqlDouble p, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.percentile(p);
	}
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentilerank(SqlDouble x, SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.percentilerank(x);
	}
	/// <summary>
	/// These static predicates lack the SqlMethod attribute, as their instance counterparts do, and
	/// the instance methods they reach make no ValidateKey call.
	/// </summary>
	public static SqlBoolean _symmetric(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.symmetric();
	}
	public static SqlBoolean _unimodal(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.unimodal();
	}
	public static SqlBoolean _discrete(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.discrete();
	}
	public static SqlBoolean _inverted(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.inverted();
	}
	public static SqlBoolean _strictly_increasing(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.strictly_increasing();
	}
	public static SqlBoolean _strictly_decreasing(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.strictly_decreasing();
	}
	public static SqlBoolean _discontinuous_on_left(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.discontinuous_on_left();
	}
	public static SqlBoolean _discontinuous_on_right(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.discontinuous_on_right();
	}
	/// <summary>
	/// Declared with new rather than override, so it hides the inherited antimode: a call through a
	/// Distribution reference goes to the base member, not to this one. It reads dist directly and
	/// makes no ValidateKey call, unlike the other statistics.
	/// </summary>
	new public SqlDouble antimode()
	{
		return (SqlDouble)dist.antimode();
	}
	/// <summary>
	/// The local is typed NonCentralBetaDistribution, so the hiding antimode above is the one
	/// chosen.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _antimode(SqlDouble alpha, SqlDouble beta, SqlDouble lambda)
	{
		NonCentralBetaDistribution distribution = new NonCentralBetaDistribution(alpha.Value, beta.Value, lambda.Value);
		return distribution.antimode();
	}
	/// <summary>
	/// Formats the parameters with the general G specifier in the current culture. For example,
	/// alpha 2, beta 3 and lambda 0.5 give "Non-Central Beta Distribution: alpha= 2, beta = 3,
	/// lambda = 0.5". This text is not in the bare comma-separated number form that Parse accepts.
	/// </summary>
	public override string ToString()
	{
		return String.Format("Non-Central Beta Distribution: alpha= {0:G}, beta = {1:G}, lambda = {2:G}", m_alpha, m_beta, m_lambda);
	}

	/// <summary>
	/// Returns a new instance with m_Null set each time the property is read. Its fields stay at
	/// zero and dist is never built, so only the null flag carries meaning.
	/// </summary>
	public static NonCentralBetaDistribution Null
	{
		get
		{
			NonCentralBetaDistribution h = new NonCentralBetaDistribution();
			h.m_Null = true;
			return h;
		}
	}

	/// <summary>
	/// Turns SQL text into an instance, which SQL Server calls when a string is converted to this
	/// type. A NULL or empty string gives alpha 0, beta 1 and lambda 0 and a non-null result, not
	/// the Null instance. Otherwise the text must be exactly three comma-separated numbers:
	/// "2,3,0.5" yields alpha 2, beta 3 and lambda 0.5.
	/// </summary>
	public static NonCentralBetaDistribution Parse(SqlString s)
	{
		NonCentralBetaDistribution obj = new NonCentralBetaDistribution();
		// The IsNull test has to come first because reading Value on a NULL SqlString throws; the
		// short-circuit of || guarantees that order.
		if (s.IsNull || s.Value == "")
		{
			obj.m_alpha = 0;
			obj.m_beta = 1;
			obj.m_lambda = 0;
		}
		else
		{
			string str_pp = s.Value;
			// Each piece between commas becomes one parameter. TryParse reads it in the current
			// culture and accepts surrounding spaces, so "2, 3, 0.5" parses as well.
			string[] pp = str_pp.Split(',');

			// "2,3" gives two parts and "2,3,0.5,1" gives four, and both throw here. "2,3," gives
			// three parts with an empty last one, which then fails TryParse below.
			if (pp.Length != 3)
			{
				throw new System.ArgumentException("Non-Central Beta distribution requires either no arguments or three arguments (alpha, beta, lambda)");
			}
			// TryParse writes straight into the fields, and && stops at the first failure. For
			// "2,x,0.5", alpha is already 2 when the exception is thrown, but the object is
			// discarded either way.
			if (!(double.TryParse(pp[0], out obj.m_alpha) && double.TryParse(pp[1], out obj.m_beta) && double.TryParse(pp[2], out obj.m_lambda)))
			{
				throw new System.ArgumentException("Could not parse arguments as (float, float, float)");
			}
		}
		// dist is built only once the fields are settled, so this covers both the default branch
		// and the parsed branch. Clearing m_Null makes the result a non-null value.
		obj.dist = new CSBoost.Distributions.non_central_beta_distribution(obj.m_alpha, obj.m_beta, obj.m_lambda);
		obj.m_Null = false;
		return obj;
	}

	/// <summary>
	/// Reads the three doubles in the order Write stored them, rebuilds dist from them, and only
	/// then passes the reader to base.Read for the data the base wrote after them. Reordering these
	/// reads without reordering Write in the same way would misread every stored value.
	/// </summary>
	public override void Read(BinaryReader r)
	{
		m_alpha = r.ReadDouble();
		m_beta = r.ReadDouble();
		m_lambda = r.ReadDouble();
		dist = new CSBoost.Distributions.non_central_beta_distribution(m_alpha, m_beta, m_lambda);
		// base.Read starts after the 24 bytes of parameters, matching the point where base.Write
		// ran.
		base.Read(r);
	}

	/// <summary>
	/// Writes alpha, beta and lambda as 8 bytes each, then lets the base append its own data; this
	/// layout must stay in step with Read.
	/// </summary>
	public override void Write(BinaryWriter w)
	{
		w.Write(m_alpha);
		w.Write(m_beta);
		w.Write(m_lambda);
		base.Write(w);
	}

	/// <summary>
	/// Fill-row method for NonCentralBetaDistRands. SQL Server calls it once for each item the
	/// enumerable yields and puts the result in the single value column. The unboxing cast needs
	/// each item to be a boxed double; any other type raises InvalidCastException.
	/// </summary>
	public static void ParseDataRow(object item, out double value)
	{
		value = (double)item;
	}

	/// <summary>
	/// Table-valued function whose rows have a single FLOAT column named value, with ParseDataRow
	/// turning each enumerated item into a row. It builds an instance from plain doubles and wraps
	/// that instance's CSBoost distribution, together with n, in a pseudolist. The rows come from
	/// enumerating that object, and no ValidateKey call is made on this path itself.
	/// </summary>
	[SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
	public static IEnumerable NonCentralBetaDistRands(double alpha, double beta, double lambda, int n)
	{
		NonCentralBetaDistribution d = new NonCentralBetaDistribution(alpha, beta, lambda);
		pseudolist outValue = new pseudolist(d.dist, n);
		return outValue;
	}

}
