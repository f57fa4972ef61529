/*
 * Exposes a normal distribution to SQL Server as a user-defined type, along with static scalar
 * functions and one table-valued function. An instance holds a mean and a standard deviation. It
 * wraps them in a CSBoost normal_distribution stored in the inherited dist field, and the
 * Distribution base class answers every statistical query. Instances come from Parse on a text
 * literal, from the two-argument constructor, or from Read when SQL Server loads a stored value,
 * and each of these paths rebuilds dist. Each static underscore-prefixed function builds a
 * throwaway instance from its mean and sd arguments and calls the matching instance method.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections;
using System.IO;

using Microsoft.SqlServer.Server;

using CSBoost;
using CSBoost.Distributions;

/// <summary>
/// Format.UserDefined makes SQL Server store the type through the IBinarySerialize Read and Write
/// pair below rather than a native field layout, and MaxByteSize caps that serialized form at 8000
/// bytes.
/// </summary>
[Serializable()]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public class NormalDistribution : Distribution, INullable, IBinarySerialize
{
    #region(Boilerplate)
 
    /// <summary>
    /// Produces the SQL NULL value of the type: m_Null is set to true, mean and sd keep their
    /// default 0.0, and dist is never built for this instance.
    /// </summary>
    public static NormalDistribution Null
    {
        get
        {
            NormalDistribution dist = new NormalDistribution();
            dist.m_Null = true;
            return dist;
        }
    }

    /// <summary>
    /// Converts a SQL text literal into an instance; the result always has dist built and m_Null
    /// cleared, or an ArgumentException is thrown.
    /// </summary>
    public static NormalDistribution Parse(SqlString s)
    {
        NormalDistribution dist = new NormalDistribution();
        // A SQL NULL or empty string yields the standard normal with mean 0 and standard deviation
        // 1 instead of a NULL instance.
        if (s.IsNull || s.Value=="")
        {
            dist.m_mean = 0.0;
            dist.m_sd = 1.0;
        }
        else
        {
            // Parse input
            string[] elements = s.Value.Split(',');
            // Exactly two comma-separated pieces are required, so "5" or "1,2,3" throw while
            // "10,2.5" passes.
            if (elements.Length != 2)
                throw new ArgumentException("Normal distribution requires either no arguments (for standardized ND) or two arguments (mean, standard_deviation)");
            
            // Each TryParse writes straight into the field, so "10,2.5" gives mean 10 and sd 2.5.
            // Because of the short-circuit, a bad first piece stops parsing before the second is
            // read.
            if (!double.TryParse(elements[0], out dist.m_mean) ||
               !double.TryParse(elements[1], out dist.m_sd))
                throw new ArgumentException("Could not parse arguments as (float, float)");

        }

        // Placed after both branches so that the default and the parsed parameters each get a
        // matching distribution object.
        dist.dist = new CSBoost.Distributions.normal_distribution(dist.m_mean, dist.m_sd);
        // Cleared explicitly so an instance built here is never reported as NULL.
        dist.m_Null = false;
        return dist;
    }

    /// <summary>
    /// General numeric format is used, so mean 10 and sd 2.5 print as "Normal Distribution: mean=
    /// 10, standard deviation = 2.5".
    /// </summary>
    public override string ToString()
    {
        return string.Format("Normal Distribution: mean= {0:G}, standard deviation = {1:G}",
            m_mean, m_sd);
       
    }

    /// <summary>
    /// Must read in the same order Write wrote: two doubles first, then the base class's portion.
    /// dist is rebuilt from the restored values before base.Read runs, because the serialized bytes
    /// hold only the parameters, not the CSBoost object.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_mean = r.ReadDouble();
        m_sd = r.ReadDouble();
        this.dist = new normal_distribution(m_mean, m_sd);
        base.Read(r);
    }

    /// <summary>
    /// Emits the 16 bytes of mean and sd ahead of whatever the base class writes. Any field added
    /// here must also be added to Read in the same position, and the total must stay within
    /// MaxByteSize.
    /// </summary>
    public override void Write(BinaryWriter w)
    {
        w.Write(m_mean);
        w.Write(m_sd);
        base.Write(w);
    }
    #endregion


    /// <summary>
    /// Together with m_sd, these two values are the only per-type state persisted by Write;
    /// everything else is derived from them into dist.
    /// </summary>
    private double m_mean;
    private double m_sd;

    /// <summary>
    /// Used by every static helper and by NormalDistRands. The values are passed to
    /// normal_distribution as given, with no range check on sd in this class.
    /// </summary>
    public NormalDistribution(double mean,
        double sd)
    {
        m_mean = mean;
        m_sd = sd;
        dist = new normal_distribution(m_mean, m_sd);
    }

    /// <summary>
    /// Leaves both parameters at 0.0 and dist unset; Null and Parse fill in the fields after
    /// calling it.
    /// </summary>
    public NormalDistribution()
    {
    }

    /// <summary>
    /// Fill-row callback named in NormalDistRands: SQL Server hands it each element of the returned
    /// sequence. The cast is an unbox, so each element must be a boxed double or an
    /// InvalidCastException is thrown.
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        value = (double)item;
    }

    /// <summary>
    /// Marked as a mutator so SQL Server accepts it as a state-changing call on a stored value; the
    /// work is entirely the base class's.
    /// </summary>
    [SqlMethod(IsMutator = true)]
    override public void randomize() { base.randomize(); }

    /// <summary>
    /// Density at x. SQLDistributions.ValidateKey runs before the base computation, so if it
    /// throws, nothing is evaluated.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble pdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }

    /// <summary>
    /// For example, _pdf(0, 0, 1) builds N(0,1) and returns its density at 0. Reading .Value on a
    /// SQL NULL mean or sd throws SqlNullValueException before any instance exists.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the PDF using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.pdf(x);
    }

    /// <summary>
    /// Cumulative probability up to x, delegated after the same ValidateKey call.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble cdf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdf(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the CDF using parameters mean and standard deviation
    {
        // A new instance and a new normal_distribution are built on every call; nothing is cached
        // between rows.
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.cdf(x);
    }

    /// <summary>
    /// Upper-tail probability, delegated to the base after ValidateKey.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble cdfc(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _cdfc(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the complementary CDF using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.cdfc(x);
    }

    /// <summary>
    /// Takes a probability p and returns the point whose cumulative probability is p, as computed
    /// by the base class.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble quantile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantile(SqlDouble p, SqlDouble mean, SqlDouble sd)
    // Return the Quantile using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.quantile(p);
    }

    /// <summary>
    /// Counterpart of quantile that takes an upper-tail probability q, passed through unchanged.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble quantilec(SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _quantilec(SqlDouble q, SqlDouble mean, SqlDouble sd)
    // Return the quantilec using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.quantilec(q);
    }

    /// <summary>
    /// Hazard value at x, computed entirely by the base class after ValidateKey.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble hazard(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.hazard(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _hazard(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the hazard using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.hazard(x);
    }

    /// <summary>
    /// Cumulative hazard at x; like hazard, this override only adds the ValidateKey call.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble chf(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.chf(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _chf(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the chf using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.chf(x);
    }

    /// <summary>
    /// Returns the base class's mean of dist, not the m_mean field directly.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble mean()
    {
        SQLDistributions.ValidateKey();
        return base.mean();
    }

    /// <summary>
    /// The parameter named mean hides nothing here: normal.mean() resolves to the instance method,
    /// and mean.Value is the SqlDouble argument.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mean(SqlDouble mean, SqlDouble sd)
    // Return the mean using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.mean();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble mode()
    {
        SQLDistributions.ValidateKey();
        return base.mode();
    }

    /// <summary>
    /// Each parameterless static helper from here down follows one shape: build from mean.Value and
    /// sd.Value, then call the instance method of the same name.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _mode(SqlDouble mean, SqlDouble sd)
    // Return the mode using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.mode();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble median()
    {
        SQLDistributions.ValidateKey();
        return base.median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _median(SqlDouble mean, SqlDouble sd)
    // Return the median using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.median();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble var()
    {
        SQLDistributions.ValidateKey();
        return base.var();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _var(SqlDouble mean, SqlDouble sd)
    // Return the var using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.var();
    }

    /// <summary>
    /// Standard deviation as computed by the base from dist, which may differ in form from the
    /// stored m_sd if a caller passed a negative value.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble stdev()
    {
        SQLDistributions.ValidateKey();
        return base.stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _stdev(SqlDouble mean, SqlDouble sd)
    // Return the stdev using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.stdev();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble skew()
    {
        SQLDistributions.ValidateKey();
        return base.skew();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _skew(SqlDouble mean, SqlDouble sd)
    // Return the skew using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.skew();
    }

    /// <summary>
    /// Kurtosis from the base class; kurt_xs below is the separate excess-kurtosis query.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble kurt()
    {
        SQLDistributions.ValidateKey();
        return base.kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt(SqlDouble mean, SqlDouble sd)
    // Return the kurt using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.kurt();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble kurt_xs()
    {
        SQLDistributions.ValidateKey();
        return base.kurt_xs();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _kurt_xs(SqlDouble mean, SqlDouble sd)
    // Return the kurt_xs using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.kurt_xs();
    }

    /// <summary>
    /// Draws a value through the base class. Whether and how generator state advances between calls
    /// is decided there, and randomize is the mutator that acts on it.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble rand()
    {
        SQLDistributions.ValidateKey();
        return base.rand();
    }

    /// <summary>
    /// Each call builds a fresh instance, so any generator state the base keeps starts anew per
    /// call rather than carrying over between rows.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _rand(SqlDouble mean, SqlDouble sd)
    // Return the rand using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.rand();
    }

    /// <summary>
    /// range_from, range_to, support_from and support_to all report bounds computed by the base
    /// from dist, each behind ValidateKey.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble range_from()
    {
        SQLDistributions.ValidateKey();
        return base.range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_from(SqlDouble mean, SqlDouble sd)
    // Return the range_from using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.range_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble range_to()
    {
        SQLDistributions.ValidateKey();
        return base.range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _range_to(SqlDouble mean, SqlDouble sd)
    // Return the range_to using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.range_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble support_from()
    {
        SQLDistributions.ValidateKey();
        return base.support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_from(SqlDouble mean, SqlDouble sd)
    // Return the support_from using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.support_from();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble support_to()
    {
        SQLDistributions.ValidateKey();
        return base.support_to();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _support_to(SqlDouble mean, SqlDouble sd)
    // Return the support_to using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.support_to();
    }

    /// <summary>
    /// Largest density value, from the base class; pdf_min below gives the smallest.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble pdf_max()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_max(SqlDouble mean, SqlDouble sd)
    // Return the pdf_max using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.pdf_max();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble pdf_min()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_min();
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_min(SqlDouble mean, SqlDouble sd)
    // Return the pdf_min using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.pdf_min();
    }

    /// <summary>
    /// RHS is passed through untouched, and its meaning is defined by the base class's pdf_inv.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p, RHS);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble mean, SqlDouble sd)
    // Return the pdf_inv using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.pdf_inv(p, RHS);
    }

    /// <summary>
    /// percentile and percentilerank add only ValidateKey around the base computation.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble percentile(SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentile(SqlDouble p, SqlDouble mean, SqlDouble sd)
    // Return the percentile using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.percentile(p);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    override public SqlDouble percentilerank(SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.percentilerank(x);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static SqlDouble _percentilerank(SqlDouble x, SqlDouble mean, SqlDouble sd)
    // Return the percentilerank using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.percentilerank(x);
    }

    /// <summary>
    /// Unlike the numeric queries, this and the other boolean property overrides below carry no
    /// SqlMethod attribute and skip ValidateKey, returning the base answer directly.
    /// </summary>
    override public SqlBoolean symmetric()
    {
        return base.symmetric();
    }

    /// <summary>
    /// Builds a full distribution from the arguments even though only a boolean property of it is
    /// read.
    /// </summary>
    public static SqlBoolean _symmetric(SqlDouble mean, SqlDouble sd)
    // Return the symmetric using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.symmetric();
    }

    override public SqlBoolean unimodal()
    {
        return base.unimodal();
    }

    public static SqlBoolean _unimodal(SqlDouble mean, SqlDouble sd)
    // Return the unimodal using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.unimodal();
    }

    override public SqlBoolean discrete()
    {
        return base.discrete();
    }

    public static SqlBoolean _discrete( SqlDouble mean, SqlDouble sd)
    // Return the discrete using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.discrete();
    }

    /// <summary>
    /// The remaining boolean overrides from here through discontinuous_on_right repeat the same
    /// direct delegation as symmetric.
    /// </summary>
    override public SqlBoolean inverted()
    {
        return base.inverted();
    }

    public static SqlBoolean _inverted(SqlDouble mean, SqlDouble sd)
    // Return the inverted using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.inverted();
    }

    override public SqlBoolean strictly_increasing()
    {
        return base.strictly_increasing();
    }

    public static SqlBoolean _strictly_increasing(SqlDouble mean, SqlDouble sd)
    // Return the strictly_increasing using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.strictly_increasing();
    }

    override public SqlBoolean strictly_decreasing()
    {
        return base.strictly_decreasing();
    }

    public static SqlBoolean _strictly_decreasing(SqlDouble mean, SqlDouble sd)
    // Return the strictly_decreasing using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.strictly_decreasing();
    }

    override public SqlBoolean discontinuous_on_left()
    {
        return base.discontinuous_on_left();
    }

    public static SqlBoolean _discontinuous_on_left(SqlDouble mean, SqlDouble sd)
    // Return the discontinuous_on_left using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.discontinuous_on_left();
    }

    override public SqlBoolean discontinuous_on_right()
    {
        return base.discontinuous_on_right();
    }

    public static SqlBoolean _discontinuous_on_right(SqlDouble mean, SqlDouble sd)
    // Return the discontinuous_on_right using parameters mean and standard deviation
    {
        NormalDistribution normal = new NormalDistribution(mean.Value, sd.Value);
        return normal.discontinuous_on_right();
    }

    /// <summary>
    /// Table-valued function returning n rows in a single FLOAT column named value. A pseudolist is
    /// built over the instance's dist and count. SQL Server enumerates it and passes each element
    /// to ParseDataRow to fill the row, so element production is left entirely to pseudolist.
    /// </summary>
    [SqlFunction(FillRowMethodName = "ParseDataRow",
    TableDefinition = "value FLOAT",
    SystemDataAccess = SystemDataAccessKind.Read)]
    public static IEnumerable NormalDistRands(double mu,
            double sigma,
            int    n)
    {
        // Goes through the two-argument constructor, so dist is ready before pseudolist receives
        // it. The instance's own methods, and so ValidateKey, are never called on this path.
        NormalDistribution normdist = new NormalDistribution(mu, sigma);
        pseudolist ret = new pseudolist(normdist.dist, n);
        return ret;
    }
};
