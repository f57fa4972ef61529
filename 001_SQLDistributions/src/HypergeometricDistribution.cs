/*
 * Wraps a hypergeometric distribution object from the CSBoost library as a SQL Server user-defined
 * type, so SQL code can store a parameterized distribution in a column or variable and call its
 * statistical methods. The three integer parameters are kept in fields next to the library object
 * in dist, and the constructor, Parse and Read each set both. Write persists only the parameters
 * before handing off to the base class. Most instance methods call SQLDistributions.ValidateKey
 * and then delegate to Distribution. Static wrappers build a throwaway instance per call so plain
 * scalar functions reuse the same logic, and HypergeometricDistRands streams random draws as a
 * table-valued function.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Collections;
using Microsoft.SqlServer.Server;

// C# source code corresponding to SQL CLR table-valued function that returns random numbers from a HypergeometricDistribution

using CSBoost;
using CSBoost.Distributions;
using CSBoost.Random;
using System.Collections.Generic;

/// <summary>
/// Format.UserDefined makes SQL Server use the Read and Write methods below instead of its native
/// layout. MaxByteSize caps a serialized value at 8000 bytes, and this class's 24 bytes of
/// parameters plus whatever the base class writes must fit inside that limit.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class HypergeometricDistribution : Distribution, System.Data.SqlTypes.INullable, Microsoft.SqlServer.Server.IBinarySerialize
{

    /// <summary>
    /// Holds the second constructor argument m, which Parse's error text calls the sample size;
    /// ToString prints it under the label n.
    /// </summary>
    ulong m_n;
    /// <summary>
    /// Holds the first constructor argument, the count that Parse's message calls the number
    /// defective.
    /// </summary>
    ulong m_r;
    /// <summary>
    /// Holds the third argument, the population size; this class writes only these three fields,
    /// and Read rebuilds dist from them.
    /// </summary>
    ulong m_N;

    /// <summary>
    /// The arguments reach the library in the same r, m, N order they arrive, so callers must pass
    /// them in that order. Nothing here checks how the three values relate to each other, so any
    /// range rule is left to hypergeometric_distribution.
    /// </summary>
    public HypergeometricDistribution(ulong r, ulong m, ulong N)
        : base()
    {
        m_n = m;
        m_r = r;
        m_N = N;
        dist = new hypergeometric_distribution(r,m,N);
    }
    /// <summary>
    /// Leaves dist and the parameters unset. Null, Parse and deserialization start from this empty
    /// object: Parse and Read then build dist, while Null only sets the null flag.
    /// </summary>
    public HypergeometricDistribution() { }

    #region Method overrides

    /// <summary>
    /// IsMutator tells SQL Server that the method changes the instance, so it can be invoked only
    /// where the UDT value may be updated, such as an UPDATE SET clause.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(IsMutator = true)]
    public override void randomize()
    {
        // randomize the distribution
        base.randomize();
    }
    /// <summary>
    /// Each statistical override from here to pdf_min and beyond follows one pattern:
    /// SQLDistributions.ValidateKey runs first, then the call goes to the Distribution method of
    /// the same name. If ValidateKey throws, the base method is never reached.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.pdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble cdf(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble cdfc(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.cdfc(x);
    }
    /// <summary>
    /// p is passed through unchanged; any check that it lies in a valid probability range is left
    /// to the base and library code.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble quantile(System.Data.SqlTypes.SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.quantile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble quantilec(System.Data.SqlTypes.SqlDouble q)
    {
        SQLDistributions.ValidateKey();
        return base.quantilec(q);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble hazard(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.hazard(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble chf(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.chf(x);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble mean()
    {
        SQLDistributions.ValidateKey();
        return base.mean();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble mode()
    {
        SQLDistributions.ValidateKey();
        return base.mode();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble median()
    {
        SQLDistributions.ValidateKey();
        return base.median();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble var()
    {
        SQLDistributions.ValidateKey();
        return base.var();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble stdev()
    {
        SQLDistributions.ValidateKey();
        return base.stdev();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble skew()
    {
        SQLDistributions.ValidateKey();
        return base.skew();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble kurt()
    {
        SQLDistributions.ValidateKey();
        return base.kurt();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble kurt_xs()
    {
        SQLDistributions.ValidateKey();
        return base.kurt_xs();
    }
    /// <summary>
    /// Draws from this instance's own dist, unlike _rand below, which draws from a freshly built
    /// object on every call.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble rand()
    {
        SQLDistributions.ValidateKey();
        return base.rand();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble range_from()
    {
        SQLDistributions.ValidateKey();
        return base.range_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble range_to()
    {
        SQLDistributions.ValidateKey();
        return base.range_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble support_from()
    {
        SQLDistributions.ValidateKey();
        return base.support_from();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble support_to()
    {
        SQLDistributions.ValidateKey();
        return base.support_to();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_max()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_max();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_min()
    {
        SQLDistributions.ValidateKey();
        return base.pdf_min();
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_inv(System.Data.SqlTypes.SqlDouble p, System.Data.SqlTypes.SqlBoolean RHS)
    {
        SQLDistributions.ValidateKey();
        return base.pdf_inv(p, RHS);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble percentile(System.Data.SqlTypes.SqlDouble p)
    {
        SQLDistributions.ValidateKey();
        return base.percentile(p);
    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble percentilerank(System.Data.SqlTypes.SqlDouble x)
    {
        SQLDistributions.ValidateKey();
        return base.percentilerank(x);
    }
    /// <summary>
    /// The shape predicates from here to the end of the region carry no SqlMethod attribute and
    /// skip ValidateKey, going straight to the base class.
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
    #endregion 


    #region UDFs
    /// <summary>
    /// Each static UDF below constructs a new distribution from r, m and N, calls the matching
    /// instance method and drops the object, so no state survives between calls. ValidateKey still
    /// runs, because the instance method called here invokes it. Reading .Value on a SQL NULL
    /// argument throws SqlNullValueException before any computation starts.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _pdf(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        // In SQL the evaluation point x comes first and the parameters follow, while the
        // constructor receives only r, m, N in that order.
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).pdf(x);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _cdf(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).cdf(x);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _cdfc(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).cdfc(x);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _quantile(System.Data.SqlTypes.SqlDouble p, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).quantile(p);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _quantilec(System.Data.SqlTypes.SqlDouble q, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).quantilec(q);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _hazard(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).hazard(x);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _chf(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).chf(x);

    }
    /// <summary>
    /// Takes only the three parameters because the statistic needs no evaluation point; the fresh
    /// instance is discarded after mean returns.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _mean(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).mean();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _mode(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).mode();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _median(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).median();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _var(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).var();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _stdev(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).stdev();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _skew(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).skew();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _kurt(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).kurt();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _kurt_xs(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).kurt_xs();

    }
    /// <summary>
    /// Each call builds a new distribution and takes one draw from it, so a query that calls this
    /// once per row gets one value per row. To get many draws from one parameter set, use
    /// HypergeometricDistRands, which streams them from a single object.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _rand(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).rand();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _range_from(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).range_from();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _range_to(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).range_to();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _support_from(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).support_from();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _support_to(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).support_to();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _pdf_max(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).pdf_max();

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _pdf_min(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).pdf_min();

    }
    /// <summary>
    /// The call-specific inputs p and RHS come first and the three parameters last, the same layout
    /// as the other UDFs.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _pdf_inv(System.Data.SqlTypes.SqlDouble p, System.Data.SqlTypes.SqlBoolean RHS, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).pdf_inv(p, RHS);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _percentile(System.Data.SqlTypes.SqlDouble p, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).percentile(p);

    }
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _percentilerank(System.Data.SqlTypes.SqlDouble x, System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {

        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).percentilerank(x);

    }
    /// <summary>
    /// Like the instance predicates they call, these boolean wrappers have no SqlMethod attribute,
    /// and because those predicates skip ValidateKey, it is not reached on this path either.
    /// </summary>
    public static System.Data.SqlTypes.SqlBoolean _symmetric(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).symmetric();
    }
    public static System.Data.SqlTypes.SqlBoolean _unimodal(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).unimodal();
    }
    public static System.Data.SqlTypes.SqlBoolean _discrete(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).discrete();
    }
    public static System.Data.SqlTypes.SqlBoolean _inverted(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).inverted();
    }
    public static System.Data.SqlTypes.SqlBoolean _strictly_increasing(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).strictly_increasing();
    }
    public static System.Data.SqlTypes.SqlBoolean _strictly_decreasing(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).strictly_decreasing();
    }
    public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_left(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).discontinuous_on_left();
    }
    public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_right(System.Data.SqlTypes.SqlInt64 r, System.Data.SqlTypes.SqlInt64 m, System.Data.SqlTypes.SqlInt64 N)
    {
        return new HypergeometricDistribution((ulong)r.Value, (ulong)m.Value, (ulong)N.Value).discontinuous_on_right();
    }
    #endregion

    #region ToString, Null, Parse

    /// <summary>
    /// Formats with the current culture's number format and the G specifier. For r = 5, m = 10, N =
    /// 50 the text is "HyperG Distribution: r = 5, n = 10, N = 50". Because of the labels, this
    /// text is not in the bare-number form that Parse accepts.
    /// </summary>
    public override string ToString()
    {
        return string.Format(CultureInfo.CurrentCulture.NumberFormat, "HyperG Distribution: r = {0:G}, n = {1:G}, N = {2:G}", m_r, m_n, m_N);
    }

    /// <summary>
    /// Returns a fresh object with only the inherited null flag set. dist stays unset, so a SQL
    /// NULL of this type has no distribution object behind it.
    /// </summary>
    public static HypergeometricDistribution Null
    {
        get
        {
            HypergeometricDistribution pt = new HypergeometricDistribution();
            pt.m_Null = true;
            return pt;
        }
    }

    /// <summary>
    /// SQL Server calls this to convert a string to the type, as in a CAST or an assignment from a
    /// literal. The text must hold exactly three unsigned integers separated by commas, in r, m, N
    /// order.
    /// </summary>
    public static HypergeometricDistribution Parse(SqlString s)
    {
        HypergeometricDistribution pt = new HypergeometricDistribution();
        // s.Value throws SqlNullValueException when s is SQL NULL, so a NULL string raises an
        // exception rather than producing the Null value.
        string input = s.Value;

        // Parse input
        string[] split = input.Split(new char[] { ',' });
        // Both "5,10" and "5,10,50,1" fail here, and so does a trailing comma, because "5,10,50,"
        // splits into four parts with an empty last one.
        if (split.Length != 3)
        {
            throw new ArgumentException("Hypergeometric distribution requires three arguments (r = number defective, m = sample size, N = population size)");
        }
        // ulong.TryParse with its default integer style accepts spaces around each number, so "5,
        // 10, 50" works, but a decimal such as "5.0" or a negative number like "-3" fails. The ||
        // chain stops at the first failure, which can leave some fields already written, but the
        // exception below discards the object.
        if (!ulong.TryParse(split[0], out pt.m_r) ||
            !ulong.TryParse(split[1], out pt.m_n) ||
            !ulong.TryParse(split[2], out pt.m_N)
            )
        {
            throw new ArgumentException("Could not parse arguments as (float, float, float)");
        }
        // Built only after all three numbers parse, in the same r, m, N order the constructor
        // uses, so a parsed value and a constructed one with the same numbers behave alike.
        pt.dist =new hypergeometric_distribution(pt.m_r, pt.m_n, pt.m_N);
        // Marks the value as non-null for INullable callers; Null sets the same flag to true.
        pt.m_Null = false;
        return pt;
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Must read the fields in exactly the order Write emits them, r then n then N, and then let
    /// the base read its own part. A mismatch would shift every later value in the stream.
    /// </summary>
    public override void Read(BinaryReader r)
    {
        m_r = r.ReadUInt64();
        m_n = r.ReadUInt64();
        m_N = r.ReadUInt64();
        // Write stores only the three numbers for this class, so the library object is rebuilt
        // here from the restored parameters before the base part is read.
        dist = new hypergeometric_distribution(m_r, m_n, m_N);
        // The base part follows this class's 24 bytes, mirroring Write, where base.Write also
        // comes last.
        base.Read(r);
    }

    // Write members in the proper order.
    public override void Write(BinaryWriter w)
    {
        // Three 8-byte unsigned values, 24 bytes in all, come before whatever the base writes.
        // Changing this order or adding fields means changing Read in step, and values already
        // stored in the old layout would no longer read back correctly.
        w.Write(m_r);
        w.Write(m_n);
        w.Write(m_N);
        base.Write(w);
    }
    #endregion


    #region UDTs

    /// <summary>
    /// Fill-row callback named by HypergeometricDistRands. SQL Server calls it once for each item
    /// the enumerable yields and takes value as the single FLOAT column. The cast unboxes, so each
    /// item must be a boxed double; any other type throws InvalidCastException.
    /// </summary>
    public static void ParseDataRow(object item, out double value)
    {
        value = (double)item;
    }


    /// <summary>
    /// Table-valued function. TableDefinition declares one FLOAT column named value, and
    /// FillRowMethodName sends each row through ParseDataRow. Unlike the scalar UDFs, it takes
    /// SqlInt32 parameters and a plain Int64 count.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable HypergeometricDistRands(System.Data.SqlTypes.SqlInt32 r, System.Data.SqlTypes.SqlInt32 m, System.Data.SqlTypes.SqlInt32 N, System.Int64 count)
    {
        // The SqlInt32 values are cast to uint and then widen implicitly to ulong for the
        // constructor. A NULL parameter throws on .Value before any rows are produced.
        HypergeometricDistribution pt = new HypergeometricDistribution((uint)r.Value, (uint)m.Value, (uint)N.Value);
        // Passes the library distribution and count to pseudolist, which SQL Server enumerates to
        // pull rows. Only pt.dist goes into the enumerable; the wrapper pt is not kept.
        pseudolist u = new pseudolist(pt.dist, count);
        return u;
    }
     #endregion
}
