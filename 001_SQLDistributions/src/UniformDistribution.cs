/*
 * Exposes a uniform distribution over [lower, upper] to SQL Server as a user-defined type, as
 * static scalar functions and as a table-valued function of random draws. Each instance keeps its
 * two bounds and a CSBoost uniform_distribution object, dist, built from them; the inherited
 * statistical methods work through dist. The public constructor, Parse and Read each rebuild dist
 * from the bounds, so any new way of setting the bounds must do the same. The overridden numeric
 * methods call SQLDistributions.ValidateKey before delegating to the base class. The static
 * _-prefixed functions build a throwaway instance from their bound arguments and call the matching
 * instance method, so they pass through the same checks.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
using System.Collections;

/// <summary>
/// Format.UserDefined obliges the type to do its own binary serialization through IBinarySerialize
/// (Read and Write below), and the serialized form of an instance must fit in 8000 bytes.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class UniformDistribution: Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// The bounds are stored separately from dist because they are all that Write saves; dist is
	/// rebuilt from them on Read.
	/// </summary>
	double m_lower;
	double m_upper;

	/// <summary>
	/// Only this constructor and Parse set both the bounds and dist in one step, so an instance
	/// built here can answer every statistical method at once.
	/// </summary>
	public UniformDistribution (double lower,double upper)	{
		m_lower = lower;
		m_upper = upper;
		dist = new CSBoost.Distributions.uniform_distribution(m_lower, m_upper);
	}
	/// <summary>
	/// Leaves the bounds at 0 and dist unassigned in this class; callers such as Null, Parse and
	/// Read fill in the state afterwards.
	/// </summary>
	public UniformDistribution () { }

	/// <summary>
	/// IsMutator lets SQL Server call this method on a stored value, for example in an UPDATE that
	/// changes the column in place.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(IsMutator = true)]
	public override void randomize()
	{
		base.randomize();
	}
	/// <summary>
	/// The probability at X.
	/// </summary>
	/// <param name="x">the probability point</param>
	/// <returns>probability</returns>
	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble pdf(SqlDouble x )
	{
		// Each numeric override runs this check first and only then delegates, so a failing check
		// stops the call before the base computation runs.
		SQLDistributions.ValidateKey();
		return base.pdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble cdf(SqlDouble x )
	{
		SQLDistributions.ValidateKey();
		return base.cdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble cdfc(SqlDouble x )
	{
		SQLDistributions.ValidateKey();
		return base.cdfc(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble quantile(SqlDouble p )
	{
		SQLDistributions.ValidateKey();
		return base.quantile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble quantilec(SqlDouble q )
	{
		SQLDistributions.ValidateKey();
		return base.quantilec(q);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble hazard(SqlDouble x )
	{
		SQLDistributions.ValidateKey();
		return base.hazard(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble chf(SqlDouble x )
	{
		SQLDistributions.ValidateKey();
		return base.chf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble mean()
	{
		SQLDistributions.ValidateKey();
		return base.mean();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble mode()
	{
		SQLDistributions.ValidateKey();
		return base.mode();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble median()
	{
		SQLDistributions.ValidateKey();
		return base.median();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble var()
	{
		SQLDistributions.ValidateKey();
		return base.var();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble stdev()
	{
		SQLDistributions.ValidateKey();
		return base.stdev();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble skew()
	{
		SQLDistributions.ValidateKey();
		return base.skew();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble kurt()
	{
		SQLDistributions.ValidateKey();
		return base.kurt();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble kurt_xs()
	{
		SQLDistributions.ValidateKey();
		return base.kurt_xs();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble rand()
	{
		SQLDistributions.ValidateKey();
		return base.rand();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble range_from()
	{
		SQLDistributions.ValidateKey();
		return base.range_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble range_to()
	{
		SQLDistributions.ValidateKey();
		return base.range_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble support_from()
	{
		SQLDistributions.ValidateKey();
		return base.support_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble support_to()
	{
		SQLDistributions.ValidateKey();
		return base.support_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble pdf_max()
	{
		SQLDistributions.ValidateKey();
		return base.pdf_max();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble pdf_min()
	{
		SQLDistributions.ValidateKey();
		return base.pdf_min();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
	{
		SQLDistributions.ValidateKey();
		return base.pdf_inv(p, RHS);
	}


	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble percentile(SqlDouble p )
	{
		SQLDistributions.ValidateKey();
		return base.percentile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public override SqlDouble percentilerank(SqlDouble x )
	{
		SQLDistributions.ValidateKey();
		return base.percentilerank(x);
	}

	/// <summary>
	/// The boolean shape queries below delegate without calling ValidateKey and carry no SqlMethod
	/// attribute, unlike the numeric methods above.
	/// </summary>
	public override System.Data.SqlTypes.SqlBoolean symmetric()
	{
		return base.symmetric();
	}

	public override System.Data.SqlTypes.SqlBoolean unimodal()
	{
		return base.unimodal();
	}

	public override System.Data.SqlTypes.SqlBoolean discrete()
	{
		return base.discrete();
	}

	public override System.Data.SqlTypes.SqlBoolean inverted()
	{
		return base.inverted();
	}
	public override System.Data.SqlTypes.SqlBoolean strictly_increasing()
	{
		return base.strictly_increasing();
	}

	public override System.Data.SqlTypes.SqlBoolean strictly_decreasing()
	{
		return base.strictly_decreasing();
	}

	public override System.Data.SqlTypes.SqlBoolean discontinuous_on_left()
	{
		return base.discontinuous_on_left();
	}

	public override System.Data.SqlTypes.SqlBoolean discontinuous_on_right()
	{
		return base.discontinuous_on_right();
	}

	/// <summary>
	/// Each static helper reads lower.Value and upper.Value, which throws SqlNullValueException if
	/// either argument is SQL NULL, so a NULL bound fails instead of returning NULL. A new instance
	/// is built for every call, and no state is kept between rows.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _pdf(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		// Goes through the instance pdf, so the key check also runs for the static form; for
		// example _pdf(0.5, 0, 2) builds a distribution over [0, 2] and asks it for the density at
		// 0.5.
		return new UniformDistribution(lower.Value, upper.Value).pdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _cdf(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).cdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _cdfc(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).cdfc(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _quantile(SqlDouble p, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).quantile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _quantilec(SqlDouble q, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).quantilec(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _hazard(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).hazard(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _chf(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).chf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _mean(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).mean();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _mode(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).mode();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _median(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).median();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _var(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).var();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _stdev(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).stdev();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _skew(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).skew();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _kurt(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).kurt();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _kurt_xs(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).kurt_xs();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _rand(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).rand();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _range_from(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).range_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _range_to(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).range_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _support_from(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).support_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _support_to(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).support_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _pdf_max(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).pdf_max();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _pdf_min(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).pdf_min();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).pdf_inv(p, RHS);
	}


	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _percentile(SqlDouble p, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).percentile(p);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Data.SqlTypes.SqlDouble _percentilerank(SqlDouble x, SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).percentilerank(x);
	}


	/// <summary>
	/// The static boolean helpers also read .Value from both bounds, so they too fail on a NULL
	/// bound, but like their instance methods they skip the key check.
	/// </summary>
	public static System.Data.SqlTypes.SqlBoolean _symmetric(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).symmetric();
	}

	public static System.Data.SqlTypes.SqlBoolean _unimodal(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).unimodal();
	}

	public static System.Data.SqlTypes.SqlBoolean _discrete(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).discrete();
	}

	public static System.Data.SqlTypes.SqlBoolean _inverted(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).inverted();
	}
	public static System.Data.SqlTypes.SqlBoolean _strictly_increasing(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).strictly_increasing();
	}

	public static System.Data.SqlTypes.SqlBoolean _strictly_decreasing(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).strictly_decreasing();
	}

	public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_left(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).discontinuous_on_left();
	}

	public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_right(SqlDouble lower, SqlDouble upper)
	{
		return new UniformDistribution(lower.Value, upper.Value).discontinuous_on_right();
	}

	/// <summary>
	/// The G format gives the shortest general form of each bound; for lower 0 and upper 1 the
	/// result is "Uniform Distribution: lower= 0, upper = 1".
	/// </summary>
	public override string ToString()
	{
		return string.Format("Uniform Distribution: lower= {0:G}, upper = {1:G}", m_lower, m_upper);
	}


	/// <summary>
	/// Returns a new instance on each access with m_Null set and dist left unassigned, so only
	/// null-aware code should use it.
	/// </summary>
	public static UniformDistribution Null
	{
		get
		{
			// The parameterless constructor is used so that no dist object is built for a value
			// that stands for SQL NULL.
			UniformDistribution h = new UniformDistribution();
			h.m_Null = true;
			return h;
		}
	}

	/// <summary>
	/// Accepts text of the form "lower,upper", for example "2,5" gives a distribution over [2, 5].
	/// </summary>
	public static UniformDistribution Parse(SqlString s)
	{
		UniformDistribution h = new UniformDistribution();
		// A SQL NULL or empty string does not give a null value here; it falls back to the
		// standard interval [0, 1].
		if (s.IsNull || s.Value == "") {
			h.m_lower = 0;
			h.m_upper = 1;
		} else {
			// Splitting on a comma means neither bound can itself contain a comma; "1,2,3" yields
			// three parts and is rejected below.
			string[] xy = s.Value.Split(',');
			if (xy.Length != 2)
			{
				throw new System.ArgumentException ("Uniform distribution requires two arguments (lower, upper)");
			}
			// The short-circuit means m_upper is only parsed when m_lower succeeds; either failure
			// throws, so a half-parsed instance is never returned.
			if (!double.TryParse(xy[0], out h.m_lower) || !double.TryParse(xy[1], out h.m_upper))
			{
				throw new System.ArgumentException ("Could not parse arguments as (float, float)");
			}
		}
		// dist is built only after both bounds are settled, whether from the default or from the
		// parsed text.
		h.dist = new CSBoost.Distributions.uniform_distribution (h.m_lower, h.m_upper);
		// Marked as not null even for empty or NULL input, matching the [0, 1] default above.
		h.m_Null = false;
		return h;
	}


	/// <summary>
	/// Reads the fields in the same order Write saves them: lower, upper, then whatever the base
	/// class stores. Changing the order in one method without the other corrupts every stored
	/// value.
	/// </summary>
	public override void Read(BinaryReader r) {
		m_lower = r.ReadDouble();
		m_upper = r.ReadDouble();
		// dist is not part of the stored bytes, so it is rebuilt from the two bounds before the
		// base class reads its own part.
		dist = new CSBoost.Distributions.uniform_distribution (m_lower, m_upper);
		base.Read(r);
	}
	/// <summary>
	/// Writes two doubles, 16 bytes, ahead of the base class data; this and the base data together
	/// must stay within the 8000-byte limit.
	/// </summary>
	public override void Write(BinaryWriter w) {
		w.Write(m_lower);
		w.Write(m_upper);
		base.Write(w);
	}
	/// <summary>
	/// Fill-row method for UniformDistRands: SQL Server calls it once for each item the enumerable
	/// yields and puts the result in the value column. Each item must be a boxed double, or the
	/// cast throws InvalidCastException.
	/// </summary>
	public static void ParseDataRow(Object item, out double value)
	{
		value = (Double)item;
	}
	/// <summary>
	/// The table definition has a single FLOAT column, matching the one out parameter of
	/// ParseDataRow.
	/// </summary>
	[SqlFunction (FillRowMethodName= "ParseDataRow", 
		TableDefinition = "value FLOAT", 
		SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
	public static IEnumerable UniformDistRands(double mu, double sigma, int n)
	{
		UniformDistribution d = new UniformDistribution(mu, sigma);
		// The sequence is handed back without being read here; SQL Server enumerates it as it
		// streams rows, and pseudolist receives dist and n to produce them.
		pseudolist dummy = new pseudolist(d.dist, n);
		return dummy;
	}
}
