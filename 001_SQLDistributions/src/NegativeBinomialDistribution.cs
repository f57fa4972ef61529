/*
 * Exposes a negative binomial distribution from CSBoost.Distributions to SQL Server as a CLR
 * user-defined type, plus static wrapper functions and a table-valued random generator. Each
 * instance keeps its two parameters as doubles and builds the inherited dist object from them, and
 * every numeric query is forwarded to the Distribution base class. An instance can come from the
 * parameterised constructor, from Parse on a "n,p" string, or from Read when SQL Server
 * deserialises a stored value. Write and Read must keep the same field order, because the stored
 * bytes are the two parameters followed by whatever the base class writes.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections;

using CSBoost.Distributions;


/// <summary>
/// Format.UserDefined makes SQL Server use the IBinarySerialize Read/Write pair below instead of
/// native serialisation, and the serialised value must stay within 8000 bytes.
/// </summary>
[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)] 
public class NegativeBinomialDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// Number of successes r, held as a double so that Parse can fill it with double.TryParse and
	/// Write can store it with the other parameter; it is cast back to ulong whenever dist is
	/// rebuilt.
	/// </summary>
	double m_n;
	double m_p;
	
	/// <summary>
	/// Fills both the saved parameters and the live dist object, so the instance can be queried and
	/// serialised without a further setup step.
	/// </summary>
	public NegativeBinomialDistribution(ulong r, double p)
	{
		m_n = r;
		m_p = p;
		dist = new negative_binomial_distribution(r, p);
	}

	/// <summary>
	/// Leaves dist unset; Null, Parse and deserialisation start from this constructor and then
	/// assign the fields themselves.
	/// </summary>
	public NegativeBinomialDistribution()
	{}

	/// <summary>
	/// IsMutator marks the call as changing the stored value, so SQL Server accepts it only where
	/// the UDT instance can be updated; the state change itself happens in the base class.
	/// </summary>
	[SqlMethod(IsMutator=true)]
	public override void randomize()
	{
		base.randomize ();	
	}

	/// <summary>
	/// Each numeric method below runs SQLDistributions.ValidateKey() first and only then asks the
	/// base class for the value, so a failed check ends the call before any distribution work is
	/// done.
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.pdf(x); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdf(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.cdf(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdfc(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.cdfc(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantile(SqlDouble p)
	{ SQLDistributions.ValidateKey(); return base.quantile(p); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantilec(SqlDouble q)
	{ SQLDistributions.ValidateKey(); return base.quantilec(q); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble hazard(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.hazard(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble chf(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.chf(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mean()
	{ SQLDistributions.ValidateKey(); return base.mean(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mode()
	{ SQLDistributions.ValidateKey(); return base.mode(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble median()
	{ SQLDistributions.ValidateKey(); return base.median(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble var()
	{ SQLDistributions.ValidateKey(); return base.var(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble stdev()
	{ SQLDistributions.ValidateKey(); return base.stdev(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble skew()
	{ SQLDistributions.ValidateKey(); return base.skew(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt()
	{ SQLDistributions.ValidateKey(); return base.kurt(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt_xs()
	{ SQLDistributions.ValidateKey(); return base.kurt_xs(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble rand()
	{ SQLDistributions.ValidateKey(); return base.rand(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_from()
	{ SQLDistributions.ValidateKey(); return base.range_from(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_to()
	{ SQLDistributions.ValidateKey(); return base.range_to(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_from()
	{ SQLDistributions.ValidateKey(); return base.support_from(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_to()
	{ SQLDistributions.ValidateKey(); return base.support_to(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_max()
	{ SQLDistributions.ValidateKey(); return base.pdf_max(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_min()
	{ SQLDistributions.ValidateKey(); return base.pdf_min(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
	{ SQLDistributions.ValidateKey(); return base.pdf_inv(p, RHS); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentile(SqlDouble p)
	{ SQLDistributions.ValidateKey(); return base.percentile(p); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentilerank(SqlDouble x)
	{ SQLDistributions.ValidateKey(); return base.percentilerank(x); }

	/// <summary>
	/// The shape flags go straight to the base class with no ValidateKey call and no SqlMethod
	/// attribute.
	/// </summary>
	public override SqlBoolean symmetric()
	{ return base.symmetric(); }
	public override SqlBoolean unimodal()
	{ return base.unimodal(); }
	public override SqlBoolean discrete()
	{ return base.discrete(); }
	public override SqlBoolean inverted()
	{ return base.inverted(); }
	public override SqlBoolean strictly_increasing()
	{ return base.strictly_increasing(); }
	public override SqlBoolean strictly_decreasing()
	{ return base.strictly_decreasing(); }
	public override SqlBoolean discontinuous_on_left()
	{ return base.discontinuous_on_left(); }
	public override SqlBoolean discontinuous_on_right()
	{ return base.discontinuous_on_right(); }

	/// <summary>
	/// Each static wrapper below builds a temporary distribution from n and pp and calls the
	/// matching instance method, so the key check still runs once per call. Reading .Value on a SQL
	/// NULL argument throws SqlNullValueException. Example: _pdf(2, 5, 0.3) builds r = 5, p = 0.3
	/// and returns pdf(2).
	/// </summary>
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).pdf(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdf(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).cdf(x); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdfc(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).cdfc(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantile(SqlDouble p, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).quantile(p); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantilec(SqlDouble q, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).quantilec(q); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _hazard(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).hazard(x); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _chf(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).chf(x); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mean(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).mean(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mode(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).mode(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _median(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).median(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _var(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).var(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _stdev(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).stdev(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _skew(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).skew(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).kurt(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt_xs(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).kurt_xs(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _rand(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).rand(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_from(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).range_from(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_to(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).range_to(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_from(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).support_from(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_to(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).support_to(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_max(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).pdf_max(); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_min(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).pdf_min(); }

	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).pdf_inv(p, RHS); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentile(SqlDouble p, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong) n.Value, pp.Value).percentile(p); }
	
	[SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentilerank(SqlDouble x, SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).percentilerank(x); }
	
	/// <summary>
	/// These flag wrappers also build a new instance per call but, like the instance flag methods,
	/// never reach ValidateKey.
	/// </summary>
	public static SqlBoolean _symmetric(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).symmetric(); }
	public static SqlBoolean _unimodal(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).unimodal(); }
	public static SqlBoolean _discrete(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).discrete(); }
	public static SqlBoolean _inverted(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).inverted(); }
	public static SqlBoolean _strictly_increasing(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).strictly_increasing(); }
	public static SqlBoolean _strictly_decreasing(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).strictly_decreasing(); }
	public static SqlBoolean _discontinuous_on_left(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).discontinuous_on_left(); }
	public static SqlBoolean _discontinuous_on_right(SqlInt64 n, SqlDouble pp)
		{ return new NegativeBinomialDistribution((ulong)n.Value, pp.Value).discontinuous_on_right(); }
	
	/// <summary>
	/// Prints the stored doubles, so a parsed fractional n shows as written even though dist was
	/// built from its truncated value.
	/// </summary>
	public override string ToString()
	{
		return string.Format("NBinomial Distribution: n = {0:G}, p = {1:G}", m_n, m_p);
	}

	/// <summary>
	/// Returns a fresh instance with m_Null set and dist left unset, which is the object SQL Server
	/// uses to stand for a NULL of this type.
	/// </summary>
	public static NegativeBinomialDistribution Null
	{
		get
		{
			NegativeBinomialDistribution result = new NegativeBinomialDistribution();
			result.m_Null = true;
			return result;
		}
	}

	/// <summary>
	/// Builds an instance from the text form used in T-SQL casts, for example '5,0.3' gives m_n = 5
	/// and m_p = 0.3.
	/// </summary>
	public static NegativeBinomialDistribution Parse(SqlString s)
	{
		NegativeBinomialDistribution result = new NegativeBinomialDistribution();
		string[] list = s.Value.Split(',');
		// Exactly one comma is accepted: "5" or "5,0.3,1" both give a length other than 2 and
		// throw.
		if (list.Length != 2)
			throw new System.ArgumentException("Negative binomial distribution requires two arguments (n = number of trials, p = success fraction)");
		// Both pieces are read with double.TryParse, which follows the current culture; if either
		// fails the call throws and no instance is returned.
		if (!double.TryParse(list[0], out result.m_n) || !double.TryParse(list[1], out result.m_p))
			throw new System.ArgumentException("Could not parse arguments as (float, float)");
		// The cast truncates toward zero, so an input of "5.7,0.3" builds a distribution with r =
		// 5 while m_n keeps 5.7.
		result.dist = new negative_binomial_distribution((ulong) result.m_n, result.m_p);
		// Marks the parsed value as non-NULL for INullable, undoing nothing since the fresh
		// instance was never flagged.
		result.m_Null = false;
		return result;
	}

	/// <summary>
	/// Reads the two parameters in the order Write stored them, then rebuilds dist before handing
	/// the rest of the stream to the base class.
	/// </summary>
	public override void Read(System.IO.BinaryReader r)
	{
		m_n = r.ReadDouble();
		m_p = r.ReadDouble();
		// dist is not part of the serialised bytes, so it has to be recreated here from the
		// parameters before any method can use it.
		dist = new negative_binomial_distribution((ulong) m_n, m_p);
		// Runs after the parameters so that the base class reads exactly the bytes that base.Write
		// appended.
		base.Read(r);
	}

	/// <summary>
	/// Writes n then p as 8-byte doubles ahead of the base class data; any change here must be
	/// mirrored in Read.
	/// </summary>
	public override void Write(System.IO.BinaryWriter w)
	{
		w.Write(m_n);
		w.Write(m_p);
		base.Write(w);
	}
	
	/// <summary>
	/// Fill-row callback for the table-valued function: each item the returned enumerable yields is
	/// unboxed as a double into the single FLOAT column, so an item of any other type throws
	/// InvalidCastException.
	/// </summary>
	public static void ParseDataRow(object item, out double value)
	{ value = (double)item; }
	
	/// <summary>
	/// Declares a table-valued function whose result table has one FLOAT column named value, filled
	/// row by row through ParseDataRow.
	/// </summary>
	[SqlFunction(FillRowMethodName="ParseDataRow",
		TableDefinition="value FLOAT",
		SystemDataAccess = SystemDataAccessKind.Read)]
	public static IEnumerable NegativeBinomialDistRands(
			double n, double p, long count)
	{
		// n arrives as a double here and is truncated to ulong, in the same way that Parse handles
		// it.
		NegativeBinomialDistribution ud = new NegativeBinomialDistribution((ulong)n, p);
		// Hands the pseudolist the freshly built dist and the requested count; SQL Server then
		// enumerates it and passes each item to ParseDataRow.
		pseudolist rands = new pseudolist(ud.dist, count);
		return rands;
	}
	
} // end class
