/*
 * Exposes a Weibull distribution, set by a shape and a scale, to SQL Server both as a user-defined
 * type and as static functions. Each instance stores the two parameters and a weibull_distribution
 * built from them in the inherited dist field. The numeric methods call
 * SQLDistributions.ValidateKey and then hand off to the base class, which works on that field. The
 * static underscore methods build a throwaway instance from their shape and scale arguments on
 * each call, so no stored value is needed. Parse, Read and the two-argument constructor all set
 * the parameters first and rebuild dist afterwards, and Write stores the parameters ahead of the
 * base state so Read can restore them in the same order.
 */
using System;
using System.Collections;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

using CSBoost;
using CSBoost.Distributions;

/// <summary>
/// MaxByteSize caps the serialized form at 8000 bytes; Write adds 16 bytes for the two doubles
/// before the base class writes its own part.
/// </summary>
[Serializable()]
[Microsoft.SqlServer.Server.SqlUserDefinedType(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = 8000)]
public class WeibullDistribution : Distribution, INullable, IBinarySerialize
{
	/// <summary>
	/// Sets both parameters and builds dist from them at once, so every numeric method can be
	/// called right after construction. No range check is made here; the values go to
	/// weibull_distribution exactly as they arrive.
	/// </summary>
	public WeibullDistribution(double shape, double scale)
	{
		m_shape = shape;
		m_scale = scale;
		dist = new weibull_distribution(m_shape, m_scale);
	}

	/// <summary>
	/// Leaves the parameters at 0 and dist unset. SQL Server uses this parameterless form to create
	/// the value before calling Read, and Parse and Null start from it as well.
	/// </summary>
	public WeibullDistribution()
	{
	}

	/// <summary>
	/// IsMutator lets SQL Server call this on a stored value and keep the change; the override only
	/// forwards to the base class.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(IsMutator = true)]
	public override void randomize()
	{
		base.randomize();
	}

	#region Functor Methods
	/// <summary>
	/// Every numeric method below takes the same two steps. SQLDistributions.ValidateKey runs
	/// first, and if it throws, the base computation never starts. Otherwise the base class answers
	/// from dist, so the constructor, Parse or Read must have set dist beforehand.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.pdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdf(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.cdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble cdfc(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.cdfc(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantile(SqlDouble p)
	{
		SQLDistributions.ValidateKey();
		return base.quantile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble quantilec(SqlDouble q)
	{
		SQLDistributions.ValidateKey();
		return base.quantilec(q);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble hazard(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.hazard(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble chf(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.chf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mean()
	{
		SQLDistributions.ValidateKey();
		return base.mean();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble mode()
	{
		SQLDistributions.ValidateKey();
		return base.mode();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble median()
	{
		SQLDistributions.ValidateKey();
		return base.median();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble var()
	{
		SQLDistributions.ValidateKey();
		return base.var();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble stdev()
	{
		SQLDistributions.ValidateKey();
		return base.stdev();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble skew()
	{
		SQLDistributions.ValidateKey();
		return base.skew();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt()
	{
		SQLDistributions.ValidateKey();
		return base.kurt();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble kurt_xs()
	{
		SQLDistributions.ValidateKey();
		return base.kurt_xs();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble rand()
	{
		SQLDistributions.ValidateKey();
		return base.rand();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_from()
	{
		SQLDistributions.ValidateKey();
		return base.range_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble range_to()
	{
		SQLDistributions.ValidateKey();
		return base.range_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_from()
	{
		SQLDistributions.ValidateKey();
		return base.support_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble support_to()
	{
		SQLDistributions.ValidateKey();
		return base.support_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_max()
	{
		SQLDistributions.ValidateKey();
		return base.pdf_max();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_min()
	{
		SQLDistributions.ValidateKey();
		return base.pdf_min();
	}

	/// <summary>
	/// RHS is passed on unchanged next to p, and the base class uses it to decide which side of the
	/// density the result comes from.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble pdf_inv(SqlDouble p, SqlBoolean RHS)
	{
		SQLDistributions.ValidateKey();
		return base.pdf_inv(p, RHS);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentile(SqlDouble p)
	{
		SQLDistributions.ValidateKey();
		return base.percentile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public override SqlDouble percentilerank(SqlDouble x)
	{
		SQLDistributions.ValidateKey();
		return base.percentilerank(x);
	}
	#endregion

	#region Property Methods
	/// <summary>
	/// Unlike the numeric methods, the property methods carry no SqlMethod attribute and do not
	/// call ValidateKey.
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

	#region SQLCLR Methods
	/// <summary>
	/// Each static method reads shape.Value and scale.Value, so a SQL NULL in either parameter
	/// raises SqlNullValueException before any instance is made. The new instance then goes through
	/// the same ValidateKey call as a stored value. For example, _cdf(1.0, 2.0, 1.0) builds a
	/// distribution with shape 2 and scale 1 and returns its cdf at 1.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).pdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdf(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).cdf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _cdfc(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).cdfc(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantile(SqlDouble p, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).quantile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _quantilec(SqlDouble q, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).quantilec(q);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _hazard(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).hazard(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _chf(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).chf(x);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mean(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).mean();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _mode(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).mode();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _median(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).median();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _var(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).var();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _stdev(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).stdev();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _skew(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).skew();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).kurt();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _kurt_xs(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).kurt_xs();
	}

	/// <summary>
	/// A new instance is made for every call, so repeated calls share no state held by an instance
	/// between draws.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _rand(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).rand();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_from(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).range_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _range_to(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).range_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_from(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).support_from();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _support_to(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).support_to();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_max(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).pdf_max();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_min(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).pdf_min();
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _pdf_inv(SqlDouble p, SqlBoolean RHS, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).pdf_inv(p, RHS);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentile(SqlDouble p, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).percentile(p);
	}

	[Microsoft.SqlServer.Server.SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble _percentilerank(SqlDouble x, SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).percentilerank(x);
	}

	/// <summary>
	/// These static forms also skip ValidateKey, like the instance property methods they call.
	/// </summary>
	public static SqlBoolean _symmetric(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).symmetric();
	}

	public static SqlBoolean _unimodal(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).unimodal();
	}

	public static SqlBoolean _discrete(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).discrete();
	}

	public static SqlBoolean _inverted(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).inverted();
	}

	public static SqlBoolean _strictly_increasing(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).strictly_increasing();
	}

	public static SqlBoolean _strictly_decreasing(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).strictly_decreasing();
	}

	public static SqlBoolean _discontinuous_on_left(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).discontinuous_on_left();
	}

	public static SqlBoolean _discontinuous_on_right(SqlDouble shape, SqlDouble scale)
	{
		return new WeibullDistribution(shape.Value, scale.Value).discontinuous_on_right();
	}
	#endregion

	#region Parsing
	/// <summary>
	/// The text puts a label before the numbers and uses "shape= " and "scale = ", which Parse does
	/// not accept. Parse takes only the bare "shape,scale" pair.
	/// </summary>
	public override string ToString()
	{
		return String.Format("Weibull Distribution: shape= {0:G}, scale = {1:G}", m_shape, m_scale);
	}

	/// <summary>
	/// Hides the base Null with a value of this type. The result has m_Null set, its parameters
	/// left at 0 and no dist, so the numeric methods have nothing to work from on it.
	/// </summary>
	public static new WeibullDistribution Null
	{
		get
		{
			WeibullDistribution dist = new WeibullDistribution();
			dist.m_Null = true;

			return dist;
		}
	}

	/// <summary>
	/// A null or empty string gives shape 0 and scale 1 rather than a null value. Any other text is
	/// split on commas and must give exactly two parts: "2.5,1" yields shape 2.5 and scale 1, while
	/// "2.5" or "1,2,3" throws ArgumentException.
	/// </summary>
	public static new WeibullDistribution Parse(SqlString s)
	{
		WeibullDistribution dist = new WeibullDistribution();
		if (s.IsNull || s.Value == "")
		{
			dist.m_shape = 0D;
			dist.m_scale = 1;
		}
		else
		{
			string temp = s.Value;
			string[] xy = temp.Split(',');
			if (xy.Length != 2)
			{
				throw new ArgumentException("Weibull distribution requires two arguments (shape, scale)");
			}

			// TryParse writes straight into the fields and uses the current culture's number
			// format. Because of the short-circuit, scale is not tried when shape already failed.
			if (!double.TryParse(xy[0], out dist.m_shape) ||
				!double.TryParse(xy[1], out dist.m_scale))
			{
				throw new ArgumentException("Could not parse arguments as (float, float)");
			}
		}

		// dist is built only after both parameters are settled. m_Null is cleared so the result
		// counts as a real value, even when it came from the empty-string branch.
		dist.dist = new weibull_distribution(dist.m_shape, dist.m_scale);
		dist.m_Null = false;
		return dist;
	}

	/// <summary>
	/// The read order must mirror Write exactly: shape, then scale, then the base part. dist is not
	/// stored, so it is rebuilt from the two doubles before base.Read runs.
	/// </summary>
	public override void Read(System.IO.BinaryReader r)
	{
		m_shape = r.ReadDouble();
		m_scale = r.ReadDouble();
		dist = new weibull_distribution(m_shape, m_scale);
		base.Read(r);
	}

	/// <summary>
	/// Only the parameters are written here; dist is left out and recreated by Read.
	/// </summary>
	public override void Write(System.IO.BinaryWriter w)
	{
		w.Write(m_shape);
		w.Write(m_scale);
		base.Write(w);
	}
	#endregion

	#region Random Distribution
	/// <summary>
	/// SQL Server calls this once for each item of the enumerable that WeibullDistRands returns,
	/// because FillRowMethodName names it. The cast unboxes the item, so each item must be a boxed
	/// double or an InvalidCastException follows.
	/// </summary>
	public static void ParseDataRow(object item, out double value)
	{
		value = (double)item;
	}

	/// <summary>
	/// The first argument becomes the shape and the second the scale, whatever their names say. The
	/// pseudolist gets the inner dist and the count n, and each item it yields becomes one row with
	/// a single value column.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlFunction(FillRowMethodName = "ParseDataRow", TableDefinition = "value FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
	public static System.Collections.IEnumerable WeibullDistRands(double mu, double sigma, int n)
	{
		Distribution dist = new WeibullDistribution(mu, sigma);
		pseudolist p = new pseudolist(dist.dist, n);
		return p;
	}
	#endregion

	#region Data Members
	/// <summary>
	/// These hold shape and scale as last set by the constructor, Parse or Read, and each of those
	/// rebuilds dist from them afterwards.
	/// </summary>
	private double m_shape;
	private double m_scale;
	#endregion
}
