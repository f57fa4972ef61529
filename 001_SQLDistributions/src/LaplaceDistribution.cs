/*
 * Exposes a Laplace distribution as a SQL Server CLR user-defined type, wrapping CSBoost's
 * laplace_distribution through the shared Distribution base class. The statistical instance
 * methods first call SQLDistributions.ValidateKey and then defer to the base. The shape predicates
 * and randomize skip that call. The static underscore methods build a fresh instance from location
 * and scale on every call, so SQL can use them as scalar functions without a stored UDT value.
 * Parse turns a "location,scale" string into an instance, Read and Write persist the two
 * parameters ahead of the base state, and LaplaceDistRands streams random draws to SQL as a
 * one-column table through ParseDataRow.
 */
using System;
using CSBoost;
using CSBoost.Distributions;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;    // Need to serialize LaplaceDistribution objects directly -- should help speed it up

// Laplace Distribution

    [Serializable]
    [Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined,
                                                   MaxByteSize = 8000)]
    public class LaplaceDistribution : Distribution, INullable, IBinarySerialize
    {
        /// <summary>
        /// Location and scale are kept beside dist because Write persists them, Read and Parse
        /// rebuild dist from them, and ToString prints them.
        /// </summary>
        double m_location;
        double m_scale;
        /// <summary>
        /// Builds the CSBoost object at once and does no range check of its own, so a zero or
        /// negative scale is left to laplace_distribution to handle.
        /// </summary>
        public LaplaceDistribution(double location, double scale)
        {
            m_location = location;
            m_scale = scale;
            // dist is the inherited field holding the CSBoost object for these parameters; Parse
            // and Read rebuild it the same way whenever they set the parameters.
            dist = new laplace_distribution(m_location, m_scale);
        }
        /// <summary>
        /// Leaves dist unset and both parameters at zero; SQL Server needs a public parameterless
        /// constructor for a UserDefined-format UDT, and Null, Parse and Read each fill the object
        /// in afterwards.
        /// </summary>
        public LaplaceDistribution()
        {
        }
        /// <summary>
        /// IsMutator tells SQL Server this method changes the stored value, so T-SQL may call it
        /// only where the UDT can be assigned, such as an UPDATE or SET.
        /// </summary>
        [SqlMethod(IsMutator = true)]
        public override void randomize()
        {
            // The override adds nothing but lets the mutator attribute sit on this type; unlike
            // the statistical methods it does not call ValidateKey.
            base.randomize();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public override SqlDouble pdf(SqlDouble x)
        {
            // ValidateKey runs before delegating, so any exception it raises stops the call before
            // the base computes anything; the same pattern repeats in every statistical method
            // below.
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
        /// p and RHS are passed through untouched; how RHS selects the result is decided entirely
        /// in the base.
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
        /// The shape predicates carry no SqlMethod attribute and make no ValidateKey call; they
        /// only forward to the base.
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
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _pdf(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            // SqlDouble.Value throws SqlNullValueException on a NULL, so a NULL location or scale
            // raises an error rather than returning NULL, while a NULL x reaches the instance
            // method unchanged; every call allocates a new distribution object.
            return new LaplaceDistribution(location.Value, scale.Value).pdf(x);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _cdf(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).cdf(x);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _cdfc(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).cdfc(x);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _quantile(SqlDouble p, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).quantile(p);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _quantilec(SqlDouble q, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).quantilec(q);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _hazard(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).hazard(x);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _chf(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).chf(x);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _mean(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).mean();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _mode(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).mode();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _median(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).median();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _var(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).var();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _stdev(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).stdev();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _skew(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).skew();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _kurt(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).kurt();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _kurt_xs(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).kurt_xs();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _rand(SqlDouble location, SqlDouble scale)
        {
            // A new instance is built per call, so each draw comes from a freshly created object
            // rather than from any generator state a stored UDT value carries.
            return new LaplaceDistribution(location.Value, scale.Value).rand();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _range_from(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).range_from();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _range_to(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).range_to();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _support_from(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).support_from();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _support_to(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).support_to();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _pdf_max(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).pdf_max();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _pdf_min(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).pdf_min();
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).pdf_inv(p, RHS);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _percentile(SqlDouble p, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).percentile(p);
        }
        [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
        public static SqlDouble _percentilerank(SqlDouble x, SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).percentilerank(x);
        }
        /// <summary>
        /// Like their instance counterparts, these static predicate wrappers have no SqlMethod
        /// attribute and no ValidateKey call.
        /// </summary>
        public static SqlBoolean _symmetric(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).symmetric();
        }
        public static SqlBoolean _unimodal(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).unimodal();
        }
        public static SqlBoolean _discrete(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).discrete();
        }
        public static SqlBoolean _inverted(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).inverted();
        }
        public static SqlBoolean _strictly_increasing(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).strictly_increasing();
        }
        public static SqlBoolean _strictly_decreasing(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).strictly_decreasing();
        }
        public static SqlBoolean _discontinuous_on_left(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).discontinuous_on_left();
        }
        public static SqlBoolean _discontinuous_on_right(SqlDouble location, SqlDouble scale)
        {
            return new LaplaceDistribution(location.Value, scale.Value).discontinuous_on_right();
        }
        public override string ToString()
        {
            // The G format gives the shortest general form, e.g. location 0 and scale 2.5 print as
            // "location= 0, scale = 2.5"; the decimal separator follows the current culture.
            return String.Format("Laplace Distribution: location= {0:G}, scale = {1:G}", m_location, m_scale);
        }

    // Standard functions

        // Null object creation

        public static LaplaceDistribution Null
        {
            get
            {
                // m_Null is the inherited null flag; the returned object has no dist and zero
                // parameters, so only its null state is meaningful.
                LaplaceDistribution h = new LaplaceDistribution();
                h.m_Null = true;
                return h;
            }
        }

        // Parsing function
        public static LaplaceDistribution Parse(SqlString s)
        {
            LaplaceDistribution g = new LaplaceDistribution();
            // A NULL or empty string yields the standard Laplace distribution, location 0 and
            // scale 1.
            if (s.IsNull || s.Value == "")
            {
                g.m_location = 0;
                g.m_scale = 1;
            }
            else
            {
                // Exactly two comma-separated parts are required: "0,2" gives location 0 and scale
                // 2, while "1,2,3" or "5" throws. Double.TryParse uses the current culture with
                // leading and trailing whitespace allowed, so "0, 2" also parses. A culture whose
                // decimal separator is a comma cannot express fractional values here, because the
                // split consumes the commas first.
                string[] values = s.Value.Split(',');
                if (values.Length != 2)
                    throw new ArgumentException("Laplace distribution requires either no arguments or two arguments (location, scale)");
                else
                {
                    // The || short-circuits, so the scale is not parsed when the location fails;
                    // either failure throws, so no half-filled object is returned.
                    if (!Double.TryParse(values[0], out g.m_location) || !double.TryParse(values[1], out g.m_scale))
                        throw new ArgumentException("Could not parse arguments as (float, float)");
                }
            }
            // dist is built once, after both branches, so the default and parsed cases end in the
            // same state; m_Null is cleared explicitly rather than relying on whatever the base
            // starts with.
            g.dist = new laplace_distribution(g.m_location, g.m_scale);
            g.m_Null = false;
            return g;
        }

    // Serialization overrides to speed things up.

        public override void Read(System.IO.BinaryReader r)
        {
            // The read order must mirror Write exactly: location, then scale, then the base's own
            // data. Reordering either side would misread every stored value. dist is rebuilt from
            // the restored parameters, because only the two doubles, not the CSBoost object
            // itself, are written here.
            m_location = r.ReadDouble();
            m_scale = r.ReadDouble();
            dist = new laplace_distribution(m_location, m_scale);
            base.Read(r);
        }

        /// <summary>
        /// The two parameters take 16 bytes ahead of whatever base.Write adds, and the total must
        /// fit the 8000-byte MaxByteSize declared on the type.
        /// </summary>
        public override void Write(BinaryWriter w)
        {
            w.Write(m_location);
            w.Write(m_scale);
            base.Write(w);
        }


    // Random number generator

        public static void ParseDataRow(object item, out double value)
        {
            // Fill-row method named in LaplaceDistRands' SqlFunction attribute: SQL Server calls
            // it once per enumerated item to produce the single FLOAT column. The cast is an
            // unboxing, so each item must be a boxed double; any other type throws
            // InvalidCastException.
            value = (double)item;
        }
        [SqlFunction(
            FillRowMethodName = "ParseDataRow",
            TableDefinition = "value FLOAT",
            SystemDataAccess = SystemDataAccessKind.Read)]
        public static System.Collections.IEnumerable LaplaceDistRands(double mu, double sigma, int n)
        {
            // mu becomes the location and sigma the scale; no ValidateKey call is made here. The
            // rows returned are whatever pseudolist enumerates from dist and n, each turned into a
            // value column by ParseDataRow.
            LaplaceDistribution h = new LaplaceDistribution(mu, sigma);
            pseudolist p = new pseudolist(h.dist, n);
            return (p);
        }
    }
