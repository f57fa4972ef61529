/*
 * Exposes a gamma distribution with a shape and a scale parameter to SQL Server as a CLR
 * user-defined type, as a set of static scalar functions and as a table-valued function of rows.
 * Each instance keeps its two parameters and a gamma_distribution built from them in the inherited
 * dist field. Instance methods call SQLDistributions.ValidateKey and then hand the work to the
 * Distribution base class, which works from dist. Static functions build a fresh instance from
 * their parameter arguments and call the matching instance method, so each SQL call gets its own
 * object. Parse, Read and the two-argument constructor set dist, while Null and the parameterless
 * constructor leave it unset.
 */
using System;
using System.Collections.Generic;
using CSBoost.Distributions; 

/// <summary>
/// Serializable with Format.UserDefined means SQL Server moves values through the Read and Write
/// methods below. MaxByteSize 8000 caps what those methods and the base class write together, and
/// the two parameters take 16 of those bytes.
/// </summary>
[Serializable]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class GammaDistribution : Distribution, System.Data.SqlTypes.INullable, Microsoft.SqlServer.Server.IBinarySerialize
{
    #region declaration
    /// <summary>
    /// Shape parameter, copied into gamma_distribution whenever dist is rebuilt; assigning it alone
    /// does not change dist.
    /// </summary>
    private double m_shape;
    /// <summary>
    /// Scale parameter; Parse sets it to 1 for a NULL or empty string, and it is the second field
    /// in the binary form.
    /// </summary>
    private double m_scale;

    #endregion

    #region constructors
    /// <summary>
    /// Builds a usable instance by storing the parameters as given and creating dist from them; any
    /// checking of their values is left to gamma_distribution. Every static wrapper below goes
    /// through this constructor.
    /// </summary>
    public GammaDistribution(double shape, double scale)
    {
        m_shape = shape;
        m_scale = scale;

        // dist is the inherited field the base-class calls work through, so it has to be built
        // after both parameters are stored.
        dist = new gamma_distribution(m_shape, m_scale); 
    }

    /// <summary>
    /// Leaves both parameters at 0 and dist unset. SQL Server needs a public parameterless
    /// constructor for a UDT and then fills the object through Read, while Null and Parse set their
    /// own fields afterwards.
    /// </summary>
    public GammaDistribution() { }

    #endregion

    #region wrapper methods

    /// <summary>
    /// IsMutator lets T-SQL call this on a UDT value to change its state. All of the work is in the
    /// base class, and unlike the readers below it does not call ValidateKey first.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(IsMutator=true)]
    public override void randomize() 
    { base.randomize(); }

    /// <summary>
    /// Each reader from here to percentilerank has the same pattern: SQLDistributions.ValidateKey
    /// runs first, then the base-class method computes the answer from dist. The SqlDouble argument
    /// passes through unchanged, so the base class decides how SQL NULL is handled.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.pdf(x)); }
   
    /// <summary>
    /// Gives the cumulative probability at x, through the base class, after the key check.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble cdf(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.cdf(x)); }

    /// <summary>
    /// Same check-then-delegate shape as cdf, here calling base.cdfc.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble cdfc(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.cdfc(x)); }

    /// <summary>
    /// p goes straight to base.quantile; any range checking on it happens there or in
    /// gamma_distribution.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble quantile(System.Data.SqlTypes.SqlDouble p)
    { SQLDistributions.ValidateKey(); return (base.quantile(p)); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble quantilec(System.Data.SqlTypes.SqlDouble q)
    { SQLDistributions.ValidateKey(); return (base.quantilec(q)); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble hazard(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.hazard(x)); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble chf(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.chf(x)); }

    /// <summary>
    /// The moment methods from here to kurt_xs take no argument, so their results depend only on
    /// the shape and scale held in dist.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble mean()
    { SQLDistributions.ValidateKey(); return (base.mean()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble mode()
    { SQLDistributions.ValidateKey(); return (base.mode()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble median()
    { SQLDistributions.ValidateKey(); return (base.median()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble var()
    { SQLDistributions.ValidateKey(); return (base.var()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble stdev()
    { SQLDistributions.ValidateKey(); return (base.stdev()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble skew()
    { SQLDistributions.ValidateKey(); return (base.skew()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble kurt()
    { SQLDistributions.ValidateKey(); return (base.kurt()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble kurt_xs() 
    { SQLDistributions.ValidateKey(); return (base.kurt_xs()); } 

    /// <summary>
    /// rand carries the same data-access attribute and key check as the deterministic readers
    /// around it.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble rand()
    { SQLDistributions.ValidateKey(); return (base.rand()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble range_from()
    { SQLDistributions.ValidateKey(); return (base.range_from()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble range_to()
    { SQLDistributions.ValidateKey(); return (base.range_to()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble support_from()
    {         SQLDistributions.ValidateKey(); return (base.support_from());    } 

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble support_to()
    { 
        SQLDistributions.ValidateKey(); return (base.support_to()); 
    }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_max()
    { SQLDistributions.ValidateKey(); return (base.pdf_max()); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_min()
    { SQLDistributions.ValidateKey(); return (base.pdf_min()); }

    /// <summary>
    /// Both p and the RHS flag go to base.pdf_inv unchanged; the base class decides how RHS selects
    /// the result.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble pdf_inv(System.Data.SqlTypes.SqlDouble p, System.Data.SqlTypes.SqlBoolean RHS)
    { SQLDistributions.ValidateKey(); return (base.pdf_inv(p, RHS)); }

   /// <summary>
   /// percentile and percentilerank call their own base methods rather than quantile and cdf; the
   /// wrappers add only the key check.
   /// </summary>
   [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble percentile(System.Data.SqlTypes.SqlDouble p)
    { SQLDistributions.ValidateKey(); return (base.percentile(p));   }
    
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public override System.Data.SqlTypes.SqlDouble percentilerank(System.Data.SqlTypes.SqlDouble x)
    { SQLDistributions.ValidateKey(); return (base.percentilerank(x));}
    
    /// <summary>
    /// The flag methods from here down have no SqlMethod attribute and do not call ValidateKey, so
    /// they answer without the key check. Each one returns the base-class value as it is.
    /// </summary>
    public override System.Data.SqlTypes.SqlBoolean symmetric()
    { return (base.symmetric()); }
    
    public override System.Data.SqlTypes.SqlBoolean unimodal()
    { return (base.unimodal()); }

    public override System.Data.SqlTypes.SqlBoolean discrete()
    { return (base.discrete()); }

    public override System.Data.SqlTypes.SqlBoolean inverted()
    { return (base.inverted()); }

    public override System.Data.SqlTypes.SqlBoolean strictly_increasing()
    { return (base.strictly_increasing()); }

    public override System.Data.SqlTypes.SqlBoolean strictly_decreasing()
    { return (base.strictly_decreasing()); }

    public override System.Data.SqlTypes.SqlBoolean discontinuous_on_left()
    { return (base.discontinuous_on_left()); }

    public override System.Data.SqlTypes.SqlBoolean discontinuous_on_right()
    { return(base.discontinuous_on_right()); }
    #endregion

    #region wrapper statics
    /// <summary>
    /// Static form for callers that hold no UDT value. Casting shape and scale to double throws
    /// SqlNullValueException when either is SQL NULL, before any distribution exists, while x
    /// passes on still as a SqlDouble. The key check runs inside the instance pdf call.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _pdf(System.Data.SqlTypes.SqlDouble x, 
                                                      System.Data.SqlTypes.SqlDouble shape,                               System.Data.SqlTypes.SqlDouble scale)

    { return (new GammaDistribution((double)shape, (double)scale).pdf(x)); }

    [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
    public static System.Data.SqlTypes.SqlDouble _cdf(System.Data.SqlTypes.SqlDouble x,                               System.Data.SqlTypes.SqlDouble shape,                               System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).cdf(x)); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _cdfc(System.Data.SqlTypes.SqlDouble x,
                                                        System.Data.SqlTypes.SqlDouble shape,
                                                        System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).cdfc(x)); }

     /// <summary>
     /// The remaining statics with an argument follow _pdf: they build a fresh instance from shape
     /// and scale, then call the instance method of the same name, so no state is shared between
     /// calls.
     /// </summary>
     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _quantile(System.Data.SqlTypes.SqlDouble p,
                                                            System.Data.SqlTypes.SqlDouble shape, 
                                                            System.Data.SqlTypes.SqlDouble scale )

     { return (new GammaDistribution((double)shape, (double)scale).quantile(p)); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _quantilec(System.Data.SqlTypes.SqlDouble q,
                                                             System.Data.SqlTypes.SqlDouble shape,
                                                             System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).quantilec(q)); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _hazard(System.Data.SqlTypes.SqlDouble x, 
                                                          System.Data.SqlTypes.SqlDouble shape, 
                                                          System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).hazard(x));  }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _chf(System.Data.SqlTypes.SqlDouble x,
                                                       System.Data.SqlTypes.SqlDouble shape, 
                                                       System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).chf(x)); }

     /// <summary>
     /// The moment statics take only shape and scale; for example, _mean(2, 3) builds
     /// gamma_distribution(2, 3) and returns whatever base.mean reports for it.
     /// </summary>
     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _mean(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).mean()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _mode(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).mode()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _median(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).median()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _var(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
 
     { return (new GammaDistribution((double)shape, (double)scale).var());     }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _stdev(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).stdev()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _skew(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).skew()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _kurt(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).kurt()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _kurt_xs(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double) shape, (double)scale).kurt_xs() ); }

     /// <summary>
     /// _rand builds a new distribution on every call, so any state that object keeps starts afresh
     /// each time.
     /// </summary>
     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _rand(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).rand()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _range_from(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).range_from() ); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _range_to(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
 
     { return (new GammaDistribution((double)shape, (double)scale).range_to()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _support_from(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).support_from() ); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _support_to(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).support_to() ); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _pdf_max(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).pdf_max()); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _pdf_min(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution((double)shape, (double)scale).pdf_min()); }

     /// <summary>
     /// The argument order here is p, RHS and then the two parameters, which is the instance
     /// pdf_inv signature with the parameters added at the end.
     /// </summary>
     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _pdf_inv(System.Data.SqlTypes.SqlDouble p, 
                                                           System.Data.SqlTypes.SqlBoolean RHS,
                                                           System.Data.SqlTypes.SqlDouble shape, 
                                                           System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).pdf_inv(p, RHS) ); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _percentile(System.Data.SqlTypes.SqlDouble p, 
                                                              System.Data.SqlTypes.SqlDouble shape, 
                                                              System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).percentile(p) ); }

     [Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Data.SqlTypes.SqlDouble _percentilerank(System.Data.SqlTypes.SqlDouble x, 
                                                                     System.Data.SqlTypes.SqlDouble shape, 
                                                                     System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).percentilerank(x) ); }

     /// <summary>
     /// These four read .Value where the others cast; both throw SqlNullValueException on SQL NULL,
     /// so they behave the same. The constructor path and the flag methods never call ValidateKey,
     /// so these statics run without any key check.
     /// </summary>
     public static System.Data.SqlTypes.SqlBoolean _symmetric(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution(shape.Value, scale.Value).symmetric() ); }

     public static System.Data.SqlTypes.SqlBoolean _unimodal(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution(shape.Value, scale.Value).unimodal() ); }

     public static System.Data.SqlTypes.SqlBoolean _discrete(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution(shape.Value, scale.Value).discrete() ); }

     public static System.Data.SqlTypes.SqlBoolean _inverted(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)

     { return (new GammaDistribution(shape.Value, scale.Value).inverted() ); }

     /// <summary>
     /// Same as the four above, written with the explicit cast instead of .Value.
     /// </summary>
     public static System.Data.SqlTypes.SqlBoolean _strictly_increasing(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).strictly_increasing() ); }

     public static System.Data.SqlTypes.SqlBoolean _strictly_decreasing(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).strictly_decreasing() ); }

     public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_left(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).discontinuous_on_left() ); }

     public static System.Data.SqlTypes.SqlBoolean _discontinuous_on_right(System.Data.SqlTypes.SqlDouble shape, System.Data.SqlTypes.SqlDouble scale)
     { return (new GammaDistribution((double)shape, (double)scale).discontinuous_on_right() ); }

   #endregion

     #region INullable and IBinarySerialize
     /// <summary>
     /// {0:G} uses general numeric formatting in the current culture, so shape 2.5 and scale 1
     /// print as "shape= 2.5, scale = 1".
     /// </summary>
     public override string ToString()
     {
         return String.Format("Gamma Distribution: shape= {0:G}, scale = {1:G}", m_shape, m_scale);
     }
     /// <summary>
     /// Returns a new null-marked instance on every get. m_Null is inherited, both parameters stay
     /// 0 and dist is left unset.
     /// </summary>
     public static GammaDistribution Null
     {
         get
         {
             GammaDistribution N = new GammaDistribution();
             N.m_Null = true;
             return N;
         }
     }
     /// <summary>
     /// Builds a value from text such as "2.5,1.5". A SQL NULL or empty string gives shape 0 and
     /// scale 1 rather than a null value. Any other text must split on commas into exactly two
     /// numbers, or an ArgumentException is thrown.
     /// </summary>
     public static GammaDistribution Parse(System.Data.SqlTypes.SqlString s)
     {
         GammaDistribution A = new GammaDistribution();
         // s.IsNull is tested first so that s.Value, which throws on NULL, is read only for a
         // non-null string.
         if (s.IsNull || s.Value=="")
         {
             A.m_shape = 0;
             A.m_scale = 1;
         }
         else
         {
             // Split on ',' keeps empty pieces, so "2," gives two parts and then fails in
             // TryParse, while "1,2,3" gives three parts and fails the count check.
             String[] las = s.Value.Split(',');
             if (las.Length != 2)
             {
                 throw new ArgumentException("Gamma distribution requires two arguments (shape, scale)");
             }
             else if (!(double.TryParse(las[0], out A.m_shape) && double.TryParse(las[1], out A.m_scale)))
             {
                 // Reached when either piece fails double.TryParse. That call uses the current
                 // culture and allows surrounding spaces, so "2, 3" parses. Because &&
                 // short-circuits, a failed shape leaves the scale unparsed.
                 throw new ArgumentException("Could not parse arguments as (float, float)");
             }
         }
         // Both the default branch and the parsed branch arrive here, so dist matches the stored
         // parameters in any value Parse returns.
         A.dist = new gamma_distribution(A.m_shape, A.m_scale);
         // m_Null is set explicitly because the instance came from the parameterless constructor.
         A.m_Null = false;
         return A;
     }
     /// <summary>
     /// Reads back what Write stored: two doubles, shape then scale, then the base-class part. dist
     /// is rebuilt before base.Read runs, so it is already in place when the base part is read.
     /// </summary>
     public override void Read(System.IO.BinaryReader r)
     {
         m_shape = r.ReadDouble();
         m_scale = r.ReadDouble();
         dist = new gamma_distribution(m_shape, m_scale);
         base.Read(r);

     }
     /// <summary>
     /// Writes shape and scale as 8-byte doubles ahead of the base-class bytes. Read expects
     /// exactly this order, so if it changed, values already stored would be read wrongly.
     /// </summary>
     public override void Write(System.IO.BinaryWriter w)
     {
       w.Write(m_shape);
       w.Write(m_scale);
       base.Write(w);
     }
    #endregion

     #region Psuedodistributions
     /// <summary>
     /// Fill-row method named in GammaDistRands' attribute. SQL Server calls it for each object the
     /// returned enumerable yields, and the out value fills the single "value FLOAT" column.
     /// </summary>
     public static void ParseDataRow(Object item, out double value)
     {
         // Unboxing cast: item must be a boxed double, otherwise an InvalidCastException ends the
         // query.
         value = (double)item;
     }
     /// <summary>
     /// Table-valued function whose rows come from a pseudolist over the gamma distribution; mu is
     /// passed as the shape and sigma as the scale.
     /// </summary>
     [Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow", 
        TableDefinition = "value FLOAT",
        SystemDataAccess = Microsoft.SqlServer.Server.SystemDataAccessKind.Read)]
     public static System.Collections.IEnumerable GammaDistRands(double mu, double sigma, int n)
     {
         // The instance is built through the constructor, so dist is set; this path does not call
         // ValidateKey itself.
         GammaDistribution D = new GammaDistribution(mu, sigma);
         // pseudolist receives the gamma_distribution object and the count n, and SQL Server reads
         // rows from it through ParseDataRow as it enumerates.
         pseudolist pl = new pseudolist(D.dist, n);
         return (pl);
     }
     #endregion
     
    
}
