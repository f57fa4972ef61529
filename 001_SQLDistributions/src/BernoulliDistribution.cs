/*
 * Exposes a Bernoulli distribution with success fraction p to SQL Server in three ways: as a
 * user-defined type with member functions, as static scalar helpers, and as a table-valued
 * function of random draws. Each instance keeps p in m_p and a bernoulli_distribution in the
 * inherited dist field. The numeric members call SQLDistributions.ValidateKey and then forward to
 * the Distribution base class. The static helpers build a fresh instance from p on every call and
 * route through those same instance members. Working instances come from the p constructor, from
 * Parse on a text literal, or from Read when SQL Server loads a stored value, and each of these
 * sets m_p and dist together.
 */
using System;
using System.Collections;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using CSBoost;
using CSBoost.Distributions;
using System.IO;

/// <summary>
/// The UDT uses Format.UserDefined, so SQL Server stores it through this class's Read and Write
/// (IBinarySerialize), and a stored value may not exceed 8000 bytes.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize=8000)]
public class BernoulliDistribution : Distribution, INullable, IBinarySerialize
{
    /// <summary>
    /// The success fraction is kept here as well as inside dist because Write persists only this
    /// number and Read rebuilds dist from it.
    /// </summary>
    double m_p;

    /// <summary>
    /// Sets both m_p and dist from the same p, so the stored number and the wrapped distribution
    /// always agree after this constructor.
    /// </summary>
    public BernoulliDistribution( double p )
    {
        m_p = p;
        dist = new bernoulli_distribution( p );
    }
    /// <summary>
    /// Leaves m_p at 0 and dist unset. SQL Server needs a public parameterless constructor for a
    /// UDT, and Parse, Null and Read start from it before filling the fields in.
    /// </summary>
    public BernoulliDistribution()
    {
    }

    /// <summary>
    /// Marked as a mutator so SQL Server allows it to be called on a stored value.
    /// </summary>
    [SqlMethod(IsMutator=true)]
    public override void randomize()
    { base.randomize(); }

    /// <summary>
    /// Each numeric member follows the same pattern: call SQLDistributions.ValidateKey first, then
    /// return the base class result, which works on the dist set up by the constructor, Parse or
    /// Read. SystemDataAccess Read is declared on every one of these members.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf( SqlDouble x )
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdf( SqlDouble x )
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble cdfc( SqlDouble x )
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantile( SqlDouble p )
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble quantilec( SqlDouble q )
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble hazard( SqlDouble x )
    {
        SQLDistributions.ValidateKey();
        return base.hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble chf( SqlDouble x )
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
    /// The p and RHS arguments are passed through unchanged to the base pdf_inv.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble pdf_inv( SqlDouble p, SqlBoolean RHS )
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentile( SqlDouble p )
    {
        SQLDistributions.ValidateKey();
        return base.percentile(p);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public override SqlDouble percentilerank( SqlDouble x )
    {
        SQLDistributions.ValidateKey();
        return base.percentilerank(x);
    }

    /// <summary>
    /// These boolean members forward straight to the base class and, unlike the numeric members,
    /// call no ValidateKey and carry no SqlMethod attribute.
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
    /// Static helpers callable without a stored UDT value. Each builds a new BernoulliDistribution
    /// from p.Value and calls the matching instance member, so ValidateKey still runs through that
    /// member. For example, _cdf(1, n, 0.3) evaluates cdf(1) on a distribution with p = 0.3. A SQL
    /// NULL p makes p.Value throw SqlNullValueException.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).pdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).cdf(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).cdfc(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile( SqlDouble q, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).quantile(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec( SqlDouble q, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).quantilec(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).hazard(x);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).mean();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).mode();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).median();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).var();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).stdev();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).skew();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).kurt();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).kurt_xs();
    }
    /// <summary>
    /// Each call builds a new instance, so repeated calls share no distribution object between
    /// them.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).rand();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).range_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).range_to();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).support_from();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).pdf_max();
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).pdf_min();
    }
    /// <summary>
    /// The argument order is q, RHS, n, p, which differs from the instance pdf_inv; q and RHS are
    /// forwarded unchanged.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv( SqlDouble q, SqlBoolean RHS, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).pdf_inv(q, RHS);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile( SqlDouble q, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).percentile(q);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank( SqlDouble x, SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).percentilerank(x);
    }

    /// <summary>
    /// The boolean helpers follow the same pattern, building an instance from p.Value and returning
    /// its flag.
    /// </summary>
    public static SqlBoolean _symmetric( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).symmetric();
    }
    public static SqlBoolean _unimodal( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).unimodal();
    }
    public static SqlBoolean _discrete( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).discrete();
    }
    public static SqlBoolean _inverted( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).inverted();
    }
    public static SqlBoolean _strictly_increasing( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).strictly_increasing();
    }
    public static SqlBoolean _strictly_decreasing( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).strictly_decreasing();
    }
    public static SqlBoolean _discontinuous_on_left( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).discontinuous_on_left();
    }
    public static SqlBoolean _discontinuous_on_right( SqlInt64 n, SqlDouble p )
    {
        return new BernoulliDistribution(p.Value).discontinuous_on_right();
    }

	/// <summary>
	/// Uses the general "G" format. For example, p = 0.25 gives "Bernoulli Distribution: p = 0.25".
	/// </summary>
	public override string ToString ()
	{
		return String.Format("Bernoulli Distribution: p = {0:G}", m_p);
	}
	/// <summary>
	/// Returns a new instance with the inherited m_Null flag set and no dist, which is the value
	/// SQL Server uses for a NULL of this type.
	/// </summary>
	public static BernoulliDistribution Null
	{
		get
		{
			BernoulliDistribution h = new BernoulliDistribution();
			h.m_Null = true;
			return h;
		}
	}
	/// <summary>
	/// Builds an instance from a text literal that must hold exactly one number, the success
	/// fraction. The input "0.3" yields m_p = 0.3 and a matching dist. A SQL NULL string makes
	/// s.Value throw SqlNullValueException.
	/// </summary>
	public static BernoulliDistribution Parse(SqlString s)
	{
		BernoulliDistribution h = new BernoulliDistribution();

		// Splitting on commas is how the argument count is checked. "0.3,2" splits into two pieces
		// and is rejected by the length test below.
		string[] args = s.Value.Split(',');
		if( args.Length!=1 )
		    throw new ArgumentException("Bernoulli distribution requires one argument (p = success fraction)");
		// double.TryParse without a culture argument follows the current culture's number format.
		// Text that does not parse raises an ArgumentException instead of leaving m_p at 0.
		if( !double.TryParse( args[0], out h.m_p ) )
		    throw new ArgumentException("Could not parse arguments as (float)");
		// dist is built only after m_p has parsed, so a failed parse never produces an instance
		// with a half-built distribution.
		h.dist = new bernoulli_distribution( h.m_p );

		h.m_Null = false;
		return h;
	}

    /// <summary>
    /// Must read fields in the order Write wrote them: m_p first, then the base class data. dist is
    /// rebuilt from m_p before base.Read runs, so the base sees a live distribution.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_p = r.ReadDouble();
        dist = new bernoulli_distribution(m_p);
        base.Read(r);
    }
    /// <summary>
    /// Writes m_p ahead of the base class data. Changing this order requires the same change in
    /// Read, or stored values will load wrongly.
    /// </summary>
    public override void Write(BinaryWriter w)
    {
        w.Write(m_p);
        base.Write(w);
    }

    /// <summary>
    /// Fill-row method named in BernoulliDistRands. SQL Server calls it once per enumerated item to
    /// produce the single FLOAT column. The cast unboxes the item, so anything that is not a boxed
    /// double throws InvalidCastException.
    /// </summary>
    public static void ParseDataRow( object item, out double value )
    {
        value = (double)item;
    }
    /// <summary>
    /// Table-valued function that returns rows of random values. It builds a distribution from p
    /// and hands its inner bernoulli_distribution and count to pseudolist, whose items are then
    /// turned into rows by ParseDataRow.
    /// </summary>
    [SqlFunction( FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess=SystemDataAccessKind.Read )]
    public static IEnumerable BernoulliDistRands( double p, long count )
    {
        BernoulliDistribution dist = new BernoulliDistribution(p);
        pseudolist lst = new pseudolist(dist.dist, count);
        return lst;
    }
}
