/*
 * Exposes numeric routines from CSBoost.XMath to SQL Server as CLR user-defined functions. Each
 * scalar function unwraps its SQL arguments, usually calls ValidateKey first, then forwards to one
 * XMath method and casts the result back to a SQL type. The wrappers keep no state between calls.
 * Some wrappers reject negative integer orders before casting them to uint. ConversionUnits is a
 * table-valued function: SQL Server enumerates XMath.units and calls ParseDataRow once per item to
 * build each row.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;


public class UserDefinedFunctions
{
	static readonly List<bool> license = new List<bool>();
	
	
	#region Converters
	
	/// <summary>
	/// The converter wrappers share one pattern: a string-to-decimal function casts SqlString to
	/// string and the result to SqlInt64, and a decimal-to-string function does the reverse. How
	/// malformed digits or out-of-range values are handled is left to XMath.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlInt64 @Bin2Dec(SqlString bin)
	{
		ValidateKey();
		// The explicit (string) conversion of a NULL SqlString throws SqlNullValueException, so a
		// NULL argument fails here instead of returning NULL.
		return (SqlInt64)CSBoost.XMath.Bin2Dec((string)bin);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlInt64 @Hex2Dec(SqlString hex)
	{
		ValidateKey();
		return (SqlInt64)CSBoost.XMath.Hex2Dec((string)hex);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlInt64 @Oct2Dec(SqlString oct)
	{
		ValidateKey();
		return (SqlInt64)CSBoost.XMath.Oct2Dec((string)oct);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlInt64 @Base642Dec(SqlString b64)
	{
		ValidateKey();
		return (SqlInt64)CSBoost.XMath.Base642Dec((string)b64);
	}
	
	/// <summary>
	/// The (long) conversion throws on a NULL SqlInt64, like the string casts in the other
	/// converters.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Dec2Bin(SqlInt64 dec)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Dec2Bin((long)dec);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Dec2Hex(SqlInt64 dec)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Dec2Hex((long)dec);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Dec2Oct(SqlInt64 dec)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Dec2Oct((long)dec);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Dec2Base64(SqlInt64 dec)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Dec2Base64((long)dec);
	}
	
	/// <summary>
	/// Conversions between two non-decimal bases pass the string straight to one XMath method,
	/// without going through the SqlInt64 wrappers above.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Oct2Bin(SqlString oct)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Oct2Bin((string)oct);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Oct2Hex(SqlString oct)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Oct2Hex((string)oct);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Oct2Base64(SqlString oct)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Oct2Base64((string)oct);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Hex2Bin(SqlString hex)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Hex2Bin((string)hex);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Hex2Oct(SqlString hex)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Hex2Oct((string)hex);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Hex2Base64(SqlString hex)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Hex2Base64((string)hex);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Bin2Oct(SqlString bin)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Bin2Oct((string)bin);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Bin2Hex(SqlString bin)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Bin2Hex((string)bin);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Bin2Base64(SqlString bin)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Bin2Base64((string)bin);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Base642Oct(SqlString b64)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Base642Oct((string)b64);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Base642Hex(SqlString b64)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Base642Hex((string)b64);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlString @Base642Bin(SqlString b64)
	{
		ValidateKey();
		return (SqlString)CSBoost.XMath.Base642Bin((string)b64);
	}
	
	#endregion // Converters
	
	#region License Checking
	/// <summary>
	/// Most public functions call this before doing any work. Its body is empty, so each call
	/// returns immediately.
	/// </summary>
	internal static void ValidateKey()
	{
	}
	#endregion // License Checking
	
	/// <summary>
	/// Takes no arguments and makes no library call. It returns SqlDateTime.MaxValue, the largest
	/// value a SqlDateTime can hold.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDateTime @SQLEngineeringExpires()
	{
		return SqlDateTime.MaxValue;
	}
	
	#region Bessel
	
	/// <summary>
	/// The SQL signature takes x first and the order v second, but the library call receives v
	/// first and x second. Keep that swap if parameters are renamed or reordered.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @BesselI(SqlDouble x, SqlDouble v)
	{
		ValidateKey();
		// Reading .Value on a NULL SqlDouble throws SqlNullValueException, so a NULL x or v makes
		// the call fail.
		return (SqlDouble)CSBoost.XMath.cyl_bessel_i(v.Value, x.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @BesselJ(SqlDouble x, SqlDouble v)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.cyl_bessel_j(v.Value, x.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @BesselK(SqlDouble x, SqlDouble v)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.cyl_bessel_k(v.Value, x.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @BesselY(SqlDouble x, SqlDouble v)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.cyl_neumann(v.Value, x.Value);
	}
	
	#endregion // Bessel
	
	#region Spherical Bessel
	
	/// <summary>
	/// The order v is checked before the (uint) cast. In the default unchecked context, -1 would
	/// wrap to 4294967295 and reach the library as a huge order.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @SphBesselj(SqlDouble x, SqlInt32 v)
	{
		ValidateKey();
		if (v.Value < 0)
			throw new ArgumentException(
				string.Format("Spherical Bessel J: Function not defined for argument v < 0 (got {0})",
				              v.Value));
		// As with the cylindrical Bessel functions, the argument order is reversed for the library
		// call: order first, then x.
		return (SqlDouble)CSBoost.XMath.sph_bessel((uint)v.Value, x.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @SphBessely(SqlDouble x, SqlInt32 v)
	{
		ValidateKey();
		if (v.Value < 0)
			throw new ArgumentException(
				string.Format("Spherical Bessel Y: Function not defined for argument v < 0 (got {0})",
				              v.Value));
		return (SqlDouble)CSBoost.XMath.sph_neumann((uint)v.Value, x.Value);
	}
	
	#endregion // Spherical Bessel
	
	#region Elliptic Integrals
	
	/// <summary>
	/// The elliptic wrappers forward their doubles unchanged and in the same order as the SQL
	/// signature. Domain checks are left to XMath.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintRf(SqlDouble x, SqlDouble y, SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_rf(x.Value, y.Value, z.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintRd(SqlDouble x, SqlDouble y, SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_rd(x.Value, y.Value, z.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintRj(SqlDouble x, SqlDouble y, SqlDouble z, SqlDouble p)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_rj(x.Value, y.Value, z.Value, p.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintRc(SqlDouble x, SqlDouble y)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_rc(x.Value, y.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintI1(SqlDouble k, SqlDouble phi)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_1(k.Value, phi.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintC1(SqlDouble k)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_1(k.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintI2(SqlDouble k, SqlDouble phi)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_2(k.Value, phi.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintC2(SqlDouble k)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_2(k.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintI3(SqlDouble k, SqlDouble n, SqlDouble phi)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.ellint_3(k.Value, n.Value, phi.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @EllintC3(SqlDouble k, SqlDouble n)
	{
		ValidateKey();
		// Calls the two-argument overload of ellint_3, with no phi.
		return (SqlDouble)CSBoost.XMath.ellint_3(k.Value, n.Value);
	}
	
	#endregion // Elliptic Integrals
	
	#region Orthogonal Polynomials
	
	/// <summary>
	/// Unlike LegendreQ, the degree here is passed as a signed int with no range check, so negative
	/// n reaches XMath unchanged.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LegendreP(SqlInt32 n, SqlDouble x)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.legendre_p(n.Value, x.Value);
	}
	
	/// <summary>
	/// Forwards n, m and x as given, with no sign checks on either integer.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LegendreA(SqlInt32 n, SqlInt32 m, SqlDouble x)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.legendre_p(n.Value, m.Value, x.Value);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LegendreQ(SqlInt32 n, SqlDouble x)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Legendre Q: Function not defined for argument l < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.legendre_q((uint)n.Value, x.Value);
	}
	
	/// <summary>
	/// The caller supplies the two previous values, Pn and then Pnm1, and they are forwarded in
	/// that order. Only the sign of n is checked before the uint cast.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LegendreNext(SqlInt32 n, SqlDouble x, SqlDouble Pn, SqlDouble Pnm1)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Legendre_Next: Function not defined for argument l < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.legendre_next((uint)n.Value, x.Value, Pn.Value, Pnm1.Value);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @Laguerre(SqlInt32 n, SqlDouble x)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Laguerre: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.laguerre((uint)n.Value, x.Value);
	}
	
	/// <summary>
	/// n is checked before m. If both are negative, the exception message reports n.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LaguerreA(SqlInt32 n, SqlInt32 m, SqlDouble x)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Associated Laguerre: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		if (m.Value < 0)
			throw new ArgumentException(
				string.Format("Associated Laguerre: Function not defined for argument m < 0 (got {0})",
				              m.Value));
		return (SqlDouble)CSBoost.XMath.laguerre((uint)n.Value, (uint)m.Value, x.Value);
	}
	
	/// <summary>
	/// Same shape as LegendreNext: Ln and Lnm1 are forwarded in order after the non-negative check
	/// on n.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @LaguerreNext(SqlInt32 n, SqlDouble x, SqlDouble Ln, SqlDouble Lnm1)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Laguerre_Next: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.laguerre_next((uint)n.Value, x.Value, Ln.Value, Lnm1.Value);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @Hermite(SqlInt32 n, SqlDouble x)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Hermite: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.hermite((uint)n.Value, x.Value);
	}
	
	/// <summary>
	/// Hn and Hnm1 are passed through in order. The wrapper does not check that they are consistent
	/// with n or x.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @HermiteNext(SqlInt32 n, SqlDouble x, SqlDouble Hn, SqlDouble Hnm1)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Hermite_Next: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.hermite_next((uint)n.Value, x.Value, Hn.Value, Hnm1.Value);
	}

	/// <summary>
	/// Only n is checked. m stays a signed int because the library takes it that way, so negative m
	/// is accepted.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlComplex @SphericalHarmonic(SqlInt32 n, SqlInt32 m, SqlDouble theta, SqlDouble phi)
	{
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Spherical Harmonic: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		// The library's Complex result is copied field by field into a SqlComplex built from its
		// real and imaginary parts.
		CSBoost.Complex cplx = CSBoost.XMath.spherical_harmonic((uint)n.Value, m.Value, theta.Value, phi.Value);
		return new SqlComplex(cplx.Real, cplx.Imaginary);
	}

	/// <summary>
	/// Same argument checks as SphericalHarmonic, but returns only one double from
	/// spherical_harmonic_r. SphericalHarmonicI does the same with spherical_harmonic_i.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @SphericalHarmonicR(SqlInt32 n, SqlInt32 m, SqlDouble theta, SqlDouble phi)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Spherical Harmonic: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.spherical_harmonic_r((uint)n.Value, m.Value, theta.Value, phi.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @SphericalHarmonicI(SqlInt32 n, SqlInt32 m, SqlDouble theta, SqlDouble phi)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Spherical Harmonic: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.spherical_harmonic_i((uint)n.Value, m.Value, theta.Value, phi.Value);
	}

	#endregion // Orthogonal Polynomials
	
	#region Error Functions and Expinental Integrals
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @Erf(SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.erf(z.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @Erfc(SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.erfc(z.Value);
	}
	
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @ErfInv(SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.erf_inv(z.Value);
	}

	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @ErfcInv(SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.erfc_inv(z.Value);
	}
	
	/// <summary>
	/// Calls the one-argument overload of expint. En below calls the two-argument overload.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @Ei(SqlDouble z)
	{
		ValidateKey();
		return (SqlDouble)CSBoost.XMath.expint(z.Value);
	}
	
	/// <summary>
	/// The SQL order is (z, n), but expint receives n first. For example, En(1.5, 2) calls
	/// expint(2, 1.5).
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @En(SqlDouble z, SqlInt32 n)
	{
		ValidateKey();
		if (n.Value < 0)
			throw new ArgumentException(
				string.Format("Exponential Integral En: Function not defined for argument n < 0 (got {0})",
				              n.Value));
		return (SqlDouble)CSBoost.XMath.expint((uint)n.Value, z.Value);
	}
	
	#endregion // Error Functions and Expinental Integrals

	#region Conversions

	/// <summary>
	/// A NULL in any of the three arguments throws when its .Value is read. The unit names go to
	/// UConvert as plain strings, and any lookup or mismatch handling happens there.
	/// </summary>
	[SqlFunction(SystemDataAccess = SystemDataAccessKind.Read)]
	public static SqlDouble @ConvertUnits(SqlDouble value, SqlString from_unit, SqlString to_unit)
	{
		ValidateKey();
		return new SqlDouble(CSBoost.XMath.UConvert(value.Value, from_unit.Value, to_unit.Value));
	}

	/// <summary>
	/// SQL Server enumerates the returned IEnumerable and calls the method named in
	/// FillRowMethodName for each item. That method's out parameters must match the TableDefinition
	/// columns in number, order and type.
	/// </summary>
	[SqlFunction(
	FillRowMethodName = "ParseDataRow",
	TableDefinition = "type NVARCHAR(50), name NVARCHAR(200), units NVARCHAR(50), SIFactor FLOAT, SIUnits NVARCHAR(50)",
	SystemDataAccess = SystemDataAccessKind.Read)]
	public static IEnumerable @ConversionUnits()
	{
		ValidateKey();
		// Returns the XMath.units collection itself. The rows are produced by ParseDataRow as SQL
		// Server enumerates it.
		return CSBoost.XMath.units;
	}

	/// <summary>
	/// Called once per enumerated item. The item is cast to CSBoost.XMath.Unit, so any other
	/// element type would throw InvalidCastException.
	/// </summary>
	public static void ParseDataRow(object item,
	                                out SqlString type, out SqlString name, out SqlString units,
	                                out SqlDouble SIFactor, out SqlString SIUnits)
	{
		// Field names differ from column names: factor fills SIFactor and master fills SIUnits.
		// Each value gets an implicit conversion to its SQL type.
		CSBoost.XMath.Unit unit = (CSBoost.XMath.Unit)item;
		type = unit.type;
		name = unit.name;
		units = unit.units;
		SIFactor = unit.factor;
		SIUnits = unit.master;
	}
	#endregion // Conversions
}
