/*
 * Exposes a binomial distribution, set by a trial count and a success probability, to SQL Server
 * as a CLR user-defined type. Instance methods answer queries on a stored value, and static
 * methods build a throwaway instance from n and p for each call. Almost every query is forwarded
 * to the Distribution base class, which works on the binomial_distribution held in the dist field;
 * the explicit constructor, Parse and Read each rebuild that field from m_n and m_p. The
 * statistical instance methods call SQLDistributions.ValidateKey before they delegate, and the
 * deterministic shape checks do not. Values cross the database boundary as text through Parse and
 * ToString, and as binary through Read and Write, where this class's two doubles come before the
 * base class's data.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using CSBoost.Distributions;
using System.IO;
using System.Collections;

/// <summary>
/// Format.UserDefined makes SQL Server store the value through IBinarySerialize, that is, the Read
/// and Write overrides below, and MaxByteSize caps the serialized image at 8000 bytes.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class BinomialDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary> 
	/// The Number of trials 
	/// </summary> 
	private double m_n;
	
	/// <summary> 
	/// Success Probability 
	/// </summary> 
	private double m_p;

	/// <summary> 
	/// Explicit Constructor 
	/// </summary> 			
	public BinomialDistribution(ulong n, double p)
	{
		// m_n holds n as a double, the same type that Parse fills and that Write serializes;
		// counts above 2^53 are rounded in m_n, while dist still receives the exact ulong.
		m_n = n;
		m_p = p;

		// This class assigns dist only here, in Parse and in Read; the default constructor below
		// does not, so an instance made that way relies on one of those to set it before any query
		// runs.
		dist = new binomial_distribution(n, p);
	}

	/// <summary> 
	/// Default Constructor 
	/// </summary> 
	public BinomialDistribution()
	{
	}

	#region Distribution Methods

	#region Randomizers

	/// <summary>
	/// IsMutator lets SQL Server call randomize to change a stored value, for example in UPDATE ...
	/// SET col.randomize(); the override adds nothing to the base behaviour and, unlike the query
	/// methods below, does not call ValidateKey.
	/// </summary>
	[SqlMethod(IsMutator=true)]
	public override void randomize()
	{
		base.randomize();
	}

	#endregion

	#region Non-Deterministics

	/// <summary>
	/// Each query method in this region runs SQLDistributions.ValidateKey before forwarding to the
	/// base implementation, so the check always precedes any base computation on dist;
	/// SystemDataAccess = Read declares to SQL Server that the method reads system data.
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
	#endregion

	#region Deterministics

	/// <summary>
	/// The shape checks in this region carry no SqlMethod attribute and skip ValidateKey, returning
	/// the base result directly.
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
	
	#endregion

	#region Type-specific Parameter Mutation Methods

	#region Non-Deterministic
	/// <summary>
	/// Each static method here lets SQL run a query without a stored UDT value. It builds a new
	/// BinomialDistribution from n and p, which also creates its dist, then calls the matching
	/// instance method, so ValidateKey still runs. Reading n.Value or p.Value on a SQL NULL throws
	/// SqlNullValueException before any distribution is made. For example, _pdf(3, 10, 0.5)
	/// evaluates pdf at 3 for ten trials with success probability 0.5.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);
		return dist.pdf(x);
	}	
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdf(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.cdf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdfc(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.cdfc(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantile(SqlDouble q, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.quantile(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantilec(SqlDouble q, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.quantilec(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _hazard(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.hazard(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _chf(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);
		return dist.chf(x);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mean(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.mean();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mode(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.mode();
	}
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _median(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.median();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _var(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.var();
	}
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _stdev(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.stdev();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _skew(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.skew();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.kurt();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt_xs(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.kurt_xs();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _rand(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.rand();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_from(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.range_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_to(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.range_to();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_from(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.support_from();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_to(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.support_to();
	}
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_max(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.pdf_max();
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_min(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.pdf_min();
	}

	/// <summary>
	/// The point argument is named q here and the flag RHS comes before n and p, matching the
	/// instance pdf_inv(p, RHS) it forwards to.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_inv(SqlDouble q, SqlBoolean RHS, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.pdf_inv(q, RHS);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentile(SqlDouble q, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.percentile(q);
	}

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentilerank(SqlDouble x, SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.percentilerank(x);
	}
	#endregion

	#region Deterministic
	/// <summary>
	/// These deterministic wrappers also build a fresh instance per call but, like the instance
	/// methods they call, have no SqlMethod attribute and reach no ValidateKey call.
	/// </summary>
	public static SqlBoolean _symmetric(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.symmetric();
	}

	public static SqlBoolean _unimodal(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.unimodal();
	}

	public static SqlBoolean _discrete(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.discrete();
	}

	public static SqlBoolean _inverted(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.inverted();
	}

	public static SqlBoolean _strictly_increasing(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.strictly_increasing();
	}

	public static SqlBoolean _strictly_decreasing(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.strictly_decreasing();
	}

	public static SqlBoolean _discontinuous_on_left(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.discontinuous_on_left();
	}

	public static SqlBoolean _discontinuous_on_right(SqlInt64 n, SqlDouble p)
	{
		BinomialDistribution dist = new BinomialDistribution((ulong) n.Value, p.Value);

		return dist.discontinuous_on_right();
	}
	
	#endregion
	
	#region Standard CLR Overloads
	#region ToString
	/// <summary> 
	/// Write an sql description of the distribution instance 
	/// </summary> 
	/// <returns>A string literal describing the distribution type
	/// and parameterization</returns> 
	public override String ToString()
	{
		// G formats each double in its shortest general form, so n = 10 and p = 0.25 give
		// "Binomial Distribution: n = 10, p = 0.25". Parse does not accept this text: splitting it
		// on the comma leaves pieces that double.TryParse rejects, so ToString output cannot be
		// fed back to Parse.
		return string.Format("Binomial Distribution: n = {0:G}, p = {1:G}", m_n, m_p);
	}
	#endregion
	#region Null
	/// <summary> 
	/// Serialize null to ensure success of SqlUdt factory method 
	/// </summary> 
	/// <value>BinomialDistribution with Null Metadata</value> 
	public static BinomialDistribution Null
	{
		// SQL Server reads this static property to obtain a NULL value of the type; it is built
		// with the default constructor, so this class assigns no dist, and only the m_Null flag
		// marks it as null.
		get
		{
			BinomialDistribution h = new BinomialDistribution();
			h.m_Null = true;
			return h;
		}
	}
	#endregion
	#region Parse
	/// <summary> 
	/// Construct the object from a string in the form (descriptor = value, descriptor = value) 
	/// </summary> 
	/// <param name="s">an SQL string in which the descriptors and values are parenthesized</param>
	/// <returns>A Binomial Distribution Initialized with the parse Results</returns> 
	public static BinomialDistribution Parse(SqlString s)
	{
		// SQL Server calls Parse when a string is converted to this type; the instance starts from
		// the default constructor, and its fields are filled below.
		BinomialDistribution t = new BinomialDistribution();

		// Input is split on commas only, so "10, 0.5" yields "10" and " 0.5"; double.TryParse
		// accepts the leading space with its default number style.
		string[] data = s.Value.Split(',');

		// Any other number of pieces, such as a single value or three values, is rejected before
		// any number is parsed.
		if (data.Length != 2)
		{
			throw new ArgumentException("Binomial distribution requires two arguments (n = number of trials, p = success fraction)");
		}
		// Both strings are parsed with the current culture's number format. The out arguments
		// write straight into t's fields, and the short-circuit && skips the second parse when the
		// first one fails.
		if (!(double.TryParse(data[0], out t.m_n) && double.TryParse(data[1], out t.m_p)))
		{
			throw new ArgumentException("Could not parse arguments as (float, float)");
		}

		// The (ulong) cast truncates toward zero, so "10.7, 0.5" builds a ten-trial distribution
		// while m_n keeps 10.7, which ToString and Write then report.
		t.dist = new binomial_distribution((ulong)t.m_n, t.m_p);

		// Clearing the null flag is what separates a parsed value from the instance returned by
		// Null.
		t.m_Null = false;
		return t;
	}
	#endregion
	#region Read

	/// <summary>
	/// SQL Server calls Read to rebuild a stored value, and the order must match Write exactly:
	/// m_n, then m_p, then the base class's data.
	/// </summary>
	public override void Read(BinaryReader r)
	{
		m_n = r.ReadDouble();
		m_p = r.ReadDouble();

		// dist is rebuilt from the two doubles just read, with m_n truncated to ulong as in Parse,
		// before the base reader runs.
		dist = new binomial_distribution((ulong)m_n, m_p);

		
		// The base reader consumes whatever base.Write appended after the 16 bytes taken by m_n
		// and m_p.
		base.Read(r);
	}

	/// <summary>
	/// Write emits m_n and m_p as two 8-byte doubles and then the base class's data; the whole
	/// image has to fit within the 8000 bytes that MaxByteSize allows.
	/// </summary>
	public override void Write(BinaryWriter w)
	{
		w.Write(m_n);
		w.Write(m_p);

		base.Write(w);
	}

	#endregion

	#endregion
    #endregion

	#region Table Value Functions
	/// <summary>
	/// SQL Server calls this FillRow method once for each item the returned enumerable yields and
	/// maps it to the value column; the unboxing cast throws InvalidCastException for any item that
	/// is not a boxed double.
	/// </summary>
	public static void ParseDataRow(object item, out double value)
	{
		value = (double)item;
	}

	/// <summary>
	/// FillRowMethodName ties this function to ParseDataRow, and TableDefinition declares the
	/// single FLOAT column that each row fills.
	/// </summary>
	[SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Collections.IEnumerable BinomialDistRands(double n, double p, long count)
	{
		// n arrives as a double and the cast truncates it, so n = 10.9 gives a ten-trial
		// distribution.
		BinomialDistribution d = new BinomialDistribution((ulong) n, p);

		// The pseudolist receives the distribution object and count and is returned as is; rows
		// come only as SQL Server enumerates it, each passing through ParseDataRow.
		pseudolist rands = new pseudolist(d.dist, count);

		return rands;
	}
	#endregion
}
