// Stand-in for CSBoost (available nowhere): the engineering functions of CSBoost.XMath that
// UserDefinedFunctions calls. Bessel functions, the error functions and En are handed on to
// MathNet.Numerics, units to UnitsNet; the Carlson elliptic integrals, the orthogonal polynomials,
// spherical harmonics and Ei are computed here. See README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MathNet.Numerics;
using UnitsNet;

namespace CSBoost
{
    public static partial class XMath
    {
        // ---- base conversions: binary, octal and hexadecimal as two's complement, base 64 as
        // positional digits 0-9, A-Z, a-z, '+', '/' with a leading '-' for a negative number

        const string Base64Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz+/";

        public static long Bin2Dec(string s) { return Convert.ToInt64(s.Trim(), 2); }
        public static long Oct2Dec(string s) { return Convert.ToInt64(s.Trim(), 8); }
        public static long Hex2Dec(string s) { return Convert.ToInt64(s.Trim(), 16); }

        public static long Base642Dec(string s)
        {
            s = s.Trim();
            bool negative = s.StartsWith("-");
            long value = 0;
            foreach (char c in negative ? s.Substring(1) : s)
            {
                int digit = Base64Digits.IndexOf(c);
                if (digit < 0) throw new FormatException(string.Format("'{0}' is not a base 64 number", s));
                value = checked(value * 64 + digit);
            }
            return negative ? -value : value;
        }

        public static string Dec2Bin(long n) { return Convert.ToString(n, 2); }
        public static string Dec2Oct(long n) { return Convert.ToString(n, 8); }
        public static string Dec2Hex(long n) { return Convert.ToString(n, 16).ToUpperInvariant(); }

        public static string Dec2Base64(long n)
        {
            if (n == 0) return "0";
            ulong magnitude = n < 0 ? (ulong)(-(n + 1)) + 1 : (ulong)n;
            string digits = "";
            while (magnitude > 0) { digits = Base64Digits[(int)(magnitude % 64)] + digits; magnitude /= 64; }
            return n < 0 ? "-" + digits : digits;
        }

        public static string Oct2Bin(string s) { return Dec2Bin(Oct2Dec(s)); }
        public static string Oct2Hex(string s) { return Dec2Hex(Oct2Dec(s)); }
        public static string Oct2Base64(string s) { return Dec2Base64(Oct2Dec(s)); }
        public static string Hex2Bin(string s) { return Dec2Bin(Hex2Dec(s)); }
        public static string Hex2Oct(string s) { return Dec2Oct(Hex2Dec(s)); }
        public static string Hex2Base64(string s) { return Dec2Base64(Hex2Dec(s)); }
        public static string Bin2Oct(string s) { return Dec2Oct(Bin2Dec(s)); }
        public static string Bin2Hex(string s) { return Dec2Hex(Bin2Dec(s)); }
        public static string Bin2Base64(string s) { return Dec2Base64(Bin2Dec(s)); }
        public static string Base642Oct(string s) { return Dec2Oct(Base642Dec(s)); }
        public static string Base642Hex(string s) { return Dec2Hex(Base642Dec(s)); }
        public static string Base642Bin(string s) { return Dec2Bin(Base642Dec(s)); }

        // ---- Bessel functions (order first)

        public static double cyl_bessel_i(double v, double x) { return SpecialFunctions.BesselI(v, x); }
        public static double cyl_bessel_j(double v, double x) { return SpecialFunctions.BesselJ(v, x); }
        public static double cyl_bessel_k(double v, double x) { return SpecialFunctions.BesselK(v, x); }
        public static double cyl_neumann(double v, double x) { return SpecialFunctions.BesselY(v, x); }
        public static double sph_bessel(uint n, double x) { return SpecialFunctions.SphericalBesselJ(n, x); }
        public static double sph_neumann(uint n, double x) { return SpecialFunctions.SphericalBesselY(n, x); }

        // ---- Carlson's symmetric elliptic integrals, by duplication to a relative error near 1e-16;
        // infinite where the integrand is not integrable at 0 (two of x, y, z are 0, or y is 0 in RC)

        static double Max(params double[] values) { return values.Max(); }

        public static double ellint_rf(double x, double y, double z)
        {
            if (x * y + y * z + z * x == 0) return double.PositiveInfinity;
            double a = (x + y + z) / 3;
            double q = System.Math.Pow(3e-16, -1.0 / 6) * Max(System.Math.Abs(a - x), System.Math.Abs(a - y), System.Math.Abs(a - z));
            while (q >= System.Math.Abs(a))
            {
                double l = System.Math.Sqrt(x) * System.Math.Sqrt(y) + System.Math.Sqrt(y) * System.Math.Sqrt(z) + System.Math.Sqrt(z) * System.Math.Sqrt(x);
                x = (x + l) / 4; y = (y + l) / 4; z = (z + l) / 4; a = (a + l) / 4; q /= 4;
            }
            double X = (a - x) / a, Y = (a - y) / a, Z = -(X + Y);
            double e2 = X * Y - Z * Z, e3 = X * Y * Z;
            return (1 - e2 / 10 + e3 / 14 + e2 * e2 / 24 - 3 * e2 * e3 / 44) / System.Math.Sqrt(a);
        }

        public static double ellint_rd(double x, double y, double z)
        {
            if (x + y == 0 || z == 0) return double.PositiveInfinity;
            double a = (x + y + 3 * z) / 5, sum = 0, factor = 1;
            double q = System.Math.Pow(0.25e-16, -1.0 / 6) * Max(System.Math.Abs(a - x), System.Math.Abs(a - y), System.Math.Abs(a - z));
            while (q >= System.Math.Abs(a))
            {
                double l = System.Math.Sqrt(x) * System.Math.Sqrt(y) + System.Math.Sqrt(y) * System.Math.Sqrt(z) + System.Math.Sqrt(z) * System.Math.Sqrt(x);
                sum += factor / (System.Math.Sqrt(z) * (z + l));
                factor /= 4;
                x = (x + l) / 4; y = (y + l) / 4; z = (z + l) / 4; a = (a + l) / 4; q /= 4;
            }
            double X = (a - x) / a, Y = (a - y) / a, Z = -(X + Y) / 3;
            double e2 = X * Y - 6 * Z * Z, e3 = (3 * X * Y - 8 * Z * Z) * Z, e4 = 3 * (X * Y - Z * Z) * Z * Z, e5 = X * Y * Z * Z * Z;
            return factor * System.Math.Pow(a, -1.5) * (1 - 3 * e2 / 14 + e3 / 6 + 9 * e2 * e2 / 88 - 3 * e4 / 22 - 9 * e2 * e3 / 52 + 3 * e5 / 26) + 3 * sum;
        }

        public static double ellint_rc(double x, double y)
        {
            if (y < 0) return System.Math.Sqrt(x / (x - y)) * ellint_rc(x - y, -y);
            if (y == 0) return double.PositiveInfinity;
            double a = (x + 2 * y) / 3;
            double q = System.Math.Pow(3e-16, -1.0 / 8) * System.Math.Abs(a - x);
            while (q >= System.Math.Abs(a))
            {
                double l = 2 * System.Math.Sqrt(x) * System.Math.Sqrt(y) + y;
                x = (x + l) / 4; y = (y + l) / 4; a = (a + l) / 4; q /= 4;
            }
            double s = (y - a) / a;
            return (1 + s * s * (3.0 / 10 + s * (1.0 / 7 + s * (3.0 / 8 + s * (9.0 / 22 + s * (159.0 / 208 + s * 9.0 / 8)))))) / System.Math.Sqrt(a);
        }

        public static double ellint_rj(double x, double y, double z, double p)
        {
            if (x * y + y * z + z * x == 0) return double.PositiveInfinity;
            double a = (x + y + z + 2 * p) / 5, sum = 0, factor = 1;
            double delta = (p - x) * (p - y) * (p - z);
            double q = System.Math.Pow(0.25e-16, -1.0 / 6) * Max(System.Math.Abs(a - x), System.Math.Abs(a - y), System.Math.Abs(a - z), System.Math.Abs(a - p));
            while (q >= System.Math.Abs(a))
            {
                double sx = System.Math.Sqrt(x), sy = System.Math.Sqrt(y), sz = System.Math.Sqrt(z), sp = System.Math.Sqrt(p);
                double l = sx * sy + sy * sz + sz * sx;
                double d = (sp + sx) * (sp + sy) * (sp + sz);
                double e = delta * factor * factor * factor / (d * d);
                sum += factor * ellint_rc(1, 1 + e) / d;
                factor /= 4;
                x = (x + l) / 4; y = (y + l) / 4; z = (z + l) / 4; p = (p + l) / 4; a = (a + l) / 4; q /= 4;
            }
            double X = (a - x) / a, Y = (a - y) / a, Z = (a - z) / a, P = (-X - Y - Z) / 2;
            double e2 = X * Y + X * Z + Y * Z - 3 * P * P, e3 = X * Y * Z + 2 * e2 * P + 4 * P * P * P;
            double e4 = (2 * X * Y * Z + e2 * P + 3 * P * P * P) * P, e5 = X * Y * Z * P * P;
            return factor * System.Math.Pow(a, -1.5) * (1 - 3 * e2 / 14 + e3 / 6 + 9 * e2 * e2 / 88 - 3 * e4 / 22 - 9 * e2 * e3 / 52 + 3 * e5 / 26) + 6 * sum;
        }

        // ---- Legendre's elliptic integrals of modulus k, through Carlson's; an amplitude beyond
        // pi/2 adds whole periods of the complete integral

        static double Periodic(double phi, Func<double, double> part, Func<double> complete)
        {
            double m = System.Math.Round(phi / System.Math.PI);
            double rest = phi - m * System.Math.PI;
            return part(rest) + (m == 0 ? 0 : 2 * m * complete());
        }

        public static double ellint_1(double k) { return ellint_rf(0, 1 - k * k, 1); }

        public static double ellint_1(double k, double phi)
        {
            return Periodic(phi, f =>
            {
                double s = System.Math.Sin(f), c = System.Math.Cos(f);
                return s * ellint_rf(c * c, 1 - k * k * s * s, 1);
            }, () => ellint_1(k));
        }

        public static double ellint_2(double k) { return k * k == 1 ? 1 : ellint_rf(0, 1 - k * k, 1) - k * k / 3 * ellint_rd(0, 1 - k * k, 1); }

        public static double ellint_2(double k, double phi)
        {
            return Periodic(phi, f =>
            {
                double s = System.Math.Sin(f), c = System.Math.Cos(f), d = 1 - k * k * s * s;
                return s * ellint_rf(c * c, d, 1) - k * k * s * s * s / 3 * ellint_rd(c * c, d, 1);
            }, () => ellint_2(k));
        }

        /// <summary>The complete integral of the third kind, with characteristic n: (1 - n sin^2) in the denominator.</summary>
        public static double ellint_3(double k, double n) { return ellint_rf(0, 1 - k * k, 1) + n / 3 * ellint_rj(0, 1 - k * k, 1, 1 - n); }

        public static double ellint_3(double k, double n, double phi)
        {
            return Periodic(phi, f =>
            {
                double s = System.Math.Sin(f), c = System.Math.Cos(f), d = 1 - k * k * s * s;
                return s * ellint_rf(c * c, d, 1) + n * s * s * s / 3 * ellint_rj(c * c, d, 1, 1 - n * s * s);
            }, () => ellint_3(k, n));
        }

        // ---- orthogonal polynomials, by their three-term recurrences

        /// <summary>The Legendre polynomial P_l(x); a negative l gives P_(-l-1).</summary>
        public static double legendre_p(int l, double x) { return legendre_p(l, 0, x); }

        /// <summary>The associated Legendre function P_l^m(x), with the Condon-Shortley phase (-1)^m.</summary>
        public static double legendre_p(int l, int m, double x)
        {
            if (l < 0) l = -l - 1;
            if (m < 0)
            {
                int k = -m;
                double sign = k % 2 == 0 ? 1 : -1;
                return sign * System.Math.Exp(SpecialFunctions.FactorialLn(l - k) - SpecialFunctions.FactorialLn(l + k)) * legendre_p(l, k, x);
            }
            if (m > l) return 0;
            double pmm = 1, root = System.Math.Sqrt((1 - x) * (1 + x));
            for (int i = 1; i <= m; i++) pmm *= -(2 * i - 1) * root;
            if (l == m) return pmm;
            double previous = pmm, current = x * (2 * m + 1) * pmm;
            for (int n = m + 1; n < l; n++)
            {
                double next = ((2 * n + 1) * x * current - (n + m) * previous) / (n - m + 1);
                previous = current;
                current = next;
            }
            return current;
        }

        /// <summary>The Legendre function of the second kind Q_l(x), for |x| &lt; 1.</summary>
        public static double legendre_q(uint l, double x)
        {
            double previous = 0.5 * System.Math.Log((1 + x) / (1 - x));
            if (l == 0) return previous;
            double current = x * previous - 1;
            for (uint n = 1; n < l; n++)
            {
                double next = legendre_next(n, x, current, previous);
                previous = current;
                current = next;
            }
            return current;
        }

        /// <summary>P_(l+1) from P_l and P_(l-1).</summary>
        public static double legendre_next(uint l, double x, double Pl, double Plm1)
        {
            return ((2.0 * l + 1) * x * Pl - l * Plm1) / (l + 1);
        }

        public static double laguerre(uint n, double x) { return laguerre(n, 0, x); }

        /// <summary>The associated Laguerre polynomial L_n^m(x).</summary>
        public static double laguerre(uint n, uint m, double x)
        {
            double previous = 1;
            if (n == 0) return previous;
            double current = 1.0 + m - x;
            for (uint k = 1; k < n; k++)
            {
                double next = ((2.0 * k + 1 + m - x) * current - (k + (double)m) * previous) / (k + 1);
                previous = current;
                current = next;
            }
            return current;
        }

        /// <summary>L_(n+1) from L_n and L_(n-1).</summary>
        public static double laguerre_next(uint n, double x, double Ln, double Lnm1)
        {
            return ((2.0 * n + 1 - x) * Ln - n * Lnm1) / (n + 1);
        }

        /// <summary>The (physicists') Hermite polynomial H_n(x).</summary>
        public static double hermite(uint n, double x)
        {
            double previous = 1;
            if (n == 0) return previous;
            double current = 2 * x;
            for (uint k = 1; k < n; k++)
            {
                double next = hermite_next(k, x, current, previous);
                previous = current;
                current = next;
            }
            return current;
        }

        /// <summary>H_(n+1) from H_n and H_(n-1).</summary>
        public static double hermite_next(uint n, double x, double Hn, double Hnm1)
        {
            return 2 * x * Hn - 2.0 * n * Hnm1;
        }

        /// <summary>Y_n^m(theta, phi) = sqrt((2n+1)/(4 pi) (n-m)!/(n+m)!) P_n^m(cos theta) e^(i m phi).</summary>
        public static Complex spherical_harmonic(uint n, int m, double theta, double phi)
        {
            int l = (int)n;
            if (System.Math.Abs(m) > l) return new Complex(0, 0);
            double norm = System.Math.Sqrt((2 * l + 1) / (4 * System.Math.PI)
                * System.Math.Exp(SpecialFunctions.FactorialLn(l - m) - SpecialFunctions.FactorialLn(l + m)));
            double r = norm * legendre_p(l, m, System.Math.Cos(theta));
            return new Complex(r * System.Math.Cos(m * phi), r * System.Math.Sin(m * phi));
        }

        public static double spherical_harmonic_r(uint n, int m, double theta, double phi) { return spherical_harmonic(n, m, theta, phi).Real; }
        public static double spherical_harmonic_i(uint n, int m, double theta, double phi) { return spherical_harmonic(n, m, theta, phi).Imaginary; }

        // ---- error functions and exponential integrals

        public static double erf(double z) { return SpecialFunctions.Erf(z); }
        public static double erfc(double z) { return SpecialFunctions.Erfc(z); }
        public static double erf_inv(double z) { return SpecialFunctions.ErfInv(z); }
        public static double erfc_inv(double z) { return SpecialFunctions.ErfcInv(z); }

        /// <summary>Ei(x): gamma + ln|x| + sum x^k / (k k!) for x > 0, and -E1(-x) below 0.</summary>
        public static double expint(double x)
        {
            if (x < 0) return -SpecialFunctions.ExponentialIntegral(-x, 1);
            if (x == 0) return double.NegativeInfinity;
            double sum = 0, term = 1;
            for (int k = 1; k < 1000; k++)
            {
                term *= x / k;
                double add = term / k;
                sum += add;
                if (add < 1e-17 * sum) break;
            }
            return Constants.EulerMascheroni + System.Math.Log(x) + sum;
        }

        public static double expint(uint n, double x) { return SpecialFunctions.ExponentialIntegral(x, (int)n); }

        // ---- units, from UnitsNet: a unit is named by its abbreviation, as the units column gives it

        /// <summary>A row of the ConversionUnits table: one unit, and the factor to its quantity's base (SI) unit.</summary>
        public class Unit
        {
            public string type, name, units, master;
            public double factor;
            internal Enum value;
        }

        static List<Unit> unitList;

        public static IEnumerable<Unit> units
        {
            get
            {
                if (unitList == null)
                {
                    List<Unit> list = new List<Unit>();
                    foreach (QuantityInfo quantity in Quantity.Infos)
                        foreach (UnitInfo unit in quantity.UnitInfos)
                            list.Add(new Unit
                            {
                                type = quantity.Name,
                                name = unit.Name,
                                units = Abbreviation(unit.Value),
                                master = Abbreviation(quantity.BaseUnitInfo.Value),
                                factor = (double)UnitConverter.Convert(1, unit.Value, quantity.BaseUnitInfo.Value),
                                value = unit.Value
                            });
                    unitList = list;
                }
                return unitList;
            }
        }

        static string Abbreviation(Enum unit)
        {
            return UnitAbbreviationsCache.Default.GetDefaultAbbreviation(unit.GetType(), Convert.ToInt32(unit), CultureInfo.InvariantCulture);
        }

        /// <summary>Converts value between two units of one quantity, named as the units column gives them.</summary>
        public static double UConvert(double value, string from, string to)
        {
            List<Unit> froms = units.Where(u => u.units == from).ToList();
            if (froms.Count == 0) throw new ArgumentException(string.Format("UConvert: unknown unit '{0}'", from));
            if (!units.Any(u => u.units == to)) throw new ArgumentException(string.Format("UConvert: unknown unit '{0}'", to));
            foreach (Unit source in froms)
            {
                Unit target = units.FirstOrDefault(u => u.units == to && u.type == source.type);
                if (target != null) return (double)UnitConverter.Convert(value, source.value, target.value);
            }
            throw new ArgumentException(string.Format("UConvert: '{0}' and '{1}' are not units of one quantity", from, to));
        }
    }
}
