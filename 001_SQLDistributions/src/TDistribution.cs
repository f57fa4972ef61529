/*
 * Exposes a Student's t distribution to SQL Server both as a user-defined type and as static SQL
 * functions. Each instance keeps its degrees of freedom in m_nu and builds a CSBoost
 * Students_T_Distribution into the inherited dist field; the numeric instance methods call
 * SQLDistributions.ValidateKey and then delegate to the base class. The static underscore methods
 * build a fresh instance from k on every call and forward to the matching instance method, so they
 * pass through the same checks. Write emits m_nu before the base state and Read consumes it in
 * that order, rebuilding dist before base.Read runs. TDistRands streams random values as a
 * one-column table through pseudolist and ParseDataRow.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.IO;

using CSBoost.Distributions;
using CSBoost.Math;

/// <summary>
/// With Format.UserDefined, SQL Server stores the value through the IBinarySerialize Read and Write
/// methods below, and the serialized form may not exceed 8000 bytes.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class TDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// Degrees of freedom. dist is built from this value only in the constructor, Parse and Read,
	/// so assigning m_nu anywhere else would leave dist describing the old value.
	/// </summary>
	private double m_nu;

	/// <summary>
	/// Sets m_nu and dist together, so the two always agree; _pdf, TDistRands and the other static
	/// helpers all create instances through this constructor.
	/// </summary>
	public TDistribution(double k)
	{
		m_nu = k;
		dist = new CSBoost.Distributions.Students_T_Distribution(m_nu);
	}

	/// <summary>
	/// Parameterless constructor for SQL Server's UDT machinery; it leaves m_nu at 0 and dist
	/// unassigned, and Null and Parse fill in those fields themselves.
	/// </summary>
	public TDistribution() { }

	/// <summary>
	/// IsMutator lets SQL Server call this as a state-changing method on a stored value; unlike the
	/// numeric methods below, it calls no key check first.
	/// </summary>
	[SqlMethod(IsMutator = true)]
	public override void randomize() { base.randomize(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf(SqlDouble x)
	{
		// ValidateKey runs before the base computation, so if it throws, no result is computed;
		// every numeric method below follows the same two-step pattern.
		SQLDistributions.ValidateKey(); return base.pdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdf(SqlDouble x)
	{
		SQLDistributions.ValidateKey(); return base.cdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdfc(SqlDouble x)
	{
		SQLDistributions.ValidateKey(); return base.cdfc(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantile(SqlDouble p)
	{
		SQLDistributions.ValidateKey(); return base.quantile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantilec(SqlDouble q)
	{
		SQLDistributions.ValidateKey(); return base.quantilec(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble hazard(SqlDouble x)
	{
		SQLDistributions.ValidateKey(); return base.hazard(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble chf(SqlDouble x)
	{
		SQLDistributions.ValidateKey(); return base.chf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mean()
	{
		SQLDistributions.ValidateKey(); return base.mean();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mode()
	{
		SQLDistributions.ValidateKey(); return base.mode();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble median()
	{
		SQLDistributions.ValidateKey(); return base.median();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble var()
	{
		SQLDistributions.ValidateKey(); return base.var();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble stdev()
	{
		SQLDistributions.ValidateKey(); return base.stdev();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble skew()
	{
		SQLDistributions.ValidateKey(); return base.skew();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt()
	{
		SQLDistributions.ValidateKey(); return base.kurt();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt_xs()
	{
		SQLDistributions.ValidateKey(); return base.kurt_xs();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble rand()
	{
		SQLDistributions.ValidateKey(); return base.rand();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_from()
	{
		SQLDistributions.ValidateKey(); return base.range_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_to()
	{
		SQLDistributions.ValidateKey(); return base.range_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_from()
	{
		SQLDistributions.ValidateKey(); return base.support_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_to()
	{
		SQLDistributions.ValidateKey(); return base.support_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_max()
	{
		SQLDistributions.ValidateKey(); return base.pdf_max();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_min()
	{
		SQLDistributions.ValidateKey(); return base.pdf_min();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
	{
		// RHS is passed to the base implementation unchanged; this class adds nothing to how the
		// side is chosen.
		SQLDistributions.ValidateKey(); return base.pdf_inv(p, RHS);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentile(SqlDouble p)
	{
		SQLDistributions.ValidateKey(); return base.percentile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentilerank(SqlDouble x)
	{
		SQLDistributions.ValidateKey(); return base.percentilerank(x);
	}

	/// <summary>
	/// The boolean shape queries carry no SqlMethod attribute and skip ValidateKey, so they
	/// delegate straight to the base class.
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
	/// Static forms take k as the last argument. k.Value throws SqlNullValueException when k is SQL
	/// NULL, so a NULL k fails before any distribution is built. Example: _cdf(0, 5) builds a t
	/// distribution with 5 degrees of freedom and returns its cdf(0).
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).pdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdf(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).cdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdfc(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).cdfc(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantile(SqlDouble p, SqlDouble k)
	{
		return new TDistribution(k.Value).quantile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantilec(SqlDouble q, SqlDouble k)
	{
		return new TDistribution(k.Value).quantilec(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _hazard(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).hazard(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _chf(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).chf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mean(SqlDouble k)
	{
		return new TDistribution(k.Value).mean();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mode(SqlDouble k)
	{
		return new TDistribution(k.Value).mode();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _median(SqlDouble k)
	{
		return new TDistribution(k.Value).median();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _var(SqlDouble k)
	{
		return new TDistribution(k.Value).var();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _stdev(SqlDouble k)
	{
		return new TDistribution(k.Value).stdev();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _skew(SqlDouble k)
	{
		return new TDistribution(k.Value).skew();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt(SqlDouble k)
	{
		return new TDistribution(k.Value).kurt();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt_xs(SqlDouble k)
	{
		return new TDistribution(k.Value).kurt_xs();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _rand(SqlDouble k)
	{
		// A new instance is created on each call, so successive calls share no state in this
		// class.
		return new TDistribution(k.Value).rand();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_from(SqlDouble k)
	{
		return new TDistribution(k.Value).range_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_to(SqlDouble k)
	{
		return new TDistribution(k.Value).range_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_from(SqlDouble k)
	{
		return new TDistribution(k.Value).support_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_to(SqlDouble k)
	{
		return new TDistribution(k.Value).support_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_max(SqlDouble k)
	{
		return new TDistribution(k.Value).pdf_max();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_min(SqlDouble k)
	{
		return new TDistribution(k.Value).pdf_min();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble k)
	{
		return new TDistribution(k.Value).pdf_inv(p, RHS);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentile(SqlDouble p, SqlDouble k)
	{
		return new TDistribution(k.Value).percentile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentilerank(SqlDouble x, SqlDouble k)
	{
		return new TDistribution(k.Value).percentilerank(x);
	}

	/// <summary>
	/// These static boolean helpers reach instance methods that do not call ValidateKey, so no key
	/// check happens on this path.
	/// </summary>
	public static SqlBoolean _symmetric(SqlDouble k)
	{
		return new TDistribution(k.Value).symmetric();
	}

	public static SqlBoolean _unimodal(SqlDouble k)
	{
		return new TDistribution(k.Value).unimodal();
	}

	public static SqlBoolean _discrete(SqlDouble k)
	{
		return new TDistribution(k.Value).discrete();
	}

	public static SqlBoolean _inverted(SqlDouble k)
	{
		return new TDistribution(k.Value).inverted();
	}

	public static SqlBoolean _strictly_increasing(SqlDouble k)
	{
		return new TDistribution(k.Value).strictly_increasing();
	}

	public static SqlBoolean _strictly_decreasing(SqlDouble k)
	{
		return new TDistribution(k.Value).strictly_decreasing();
	}

	public static SqlBoolean _discontinuous_on_left(SqlDouble k)
	{
		return new TDistribution(k.Value).discontinuous_on_left();
	}

	public static SqlBoolean _discontinuous_on_right(SqlDouble k)
	{
		return new TDistribution(k.Value).discontinuous_on_right();
	}

	public override string ToString()
	{
		// The G format prints the shortest general form, e.g. m_nu = 2.5 gives "T Distribution: k
		// = 2.5".
		return string.Format("T Distribution: k = {0:G}", m_nu);
	}

	// SQL Server UDT requirements
	public static TDistribution Null
	{
		// Each read of Null builds a new instance whose m_nu is 0 and whose dist is never
		// assigned; only m_Null marks it as the SQL NULL value.
		get
		{
			TDistribution h = new TDistribution();
			h.m_Null = true;
			return h;
		}
	}

	public static TDistribution Parse(SqlString s)
	{
		TDistribution distr = new TDistribution();
		// A SQL NULL or empty string does not produce the null UDT; it yields a distribution with
		// 1 degree of freedom (the float literal 1f widens to 1.0).
		if (s.IsNull || s.Value == "")
		{
			distr.m_nu = 1f;
		}
		else
		{
			// Arguments are comma-separated, and exactly one is required: "3" is accepted, while
			// "3,4" splits into two parts and throws.
			string[] args = s.Value.Split(',');
			if (args.Length != 1)
			{
				throw new ArgumentException("Students T distribution requires one argument (degrees of freedom)");
			}
			// TryParse writes straight into the field; it uses the current culture's number
			// format, so whether "2.5" parses depends on the server's culture settings.
			if (!Double.TryParse(args[0], out distr.m_nu))
			{
				throw new ArgumentException("Could not parse arguments as (float)");
			}
		}
		// dist is built only after m_nu holds its final value, and m_Null is cleared after that,
		// so a returned instance always has a matching dist.
		distr.dist = new CSBoost.Distributions.Students_T_Distribution(distr.m_nu);
		distr.m_Null = false;

		return distr;
	}

	public override void Read(BinaryReader r)
	{
		// The first double in the stream is m_nu, matching Write. dist is not stored itself; it is
		// rebuilt from m_nu before base.Read consumes the rest of the stream.
		m_nu = r.ReadDouble();
		dist = new CSBoost.Distributions.Students_T_Distribution(m_nu);

		base.Read(r);
	}

	public override void Write(BinaryWriter w)
	{
		// Writes the 8-byte m_nu ahead of the base state; changing this order would break Read for
		// values that are already stored.
		w.Write(m_nu);

		base.Write(w);
	}

	/// <summary>
	/// The fill-row method named by TDistRands' FillRowMethodName: SQL Server calls it once per
	/// enumerated item, and the cast unboxes the item to a double, throwing InvalidCastException if
	/// the item is not a boxed double.
	/// </summary>
	public static void ParseDataRow(object item, out double value)
	{
		value = (double)item;
	}

	/// <summary>
	/// Table-valued function with a single FLOAT column named value; its rows come from enumerating
	/// the returned pseudolist, which is given the distribution and the count n.
	/// </summary>
	[SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Collections.IEnumerable TDistRands(double k, int n)
	{
		// The instance comes from the constructor rather than Parse, so k is used exactly as
		// passed, and no key check runs in this method.
		TDistribution d = new TDistribution(k);
		pseudolist p = new pseudolist(d.dist, n);
		return p;
	}
}
