// Stand-in for CSBoost (available nowhere): the special functions of CSBoost.XMath, each in the
// form its callers use. Handed on to MathNet.Numerics where it has the function; the inverses in a
// or b are found on the forward function, and zeta is computed here. See README.md.
using System;
using CSBoost.Math;
using MathNet.Numerics;

namespace CSBoost
{
    public static partial class XMath
    {
        public static double atanh(double x) { return System.Math.Atanh(x); }

        /// <summary>The log of |gamma(x)|, for negative x too (by reflection).</summary>
        public static double lgamma(double x)
        {
            if (x >= 0.5) return SpecialFunctions.GammaLn(x);
            return System.Math.Log(System.Math.PI / System.Math.Abs(System.Math.Sin(System.Math.PI * x))) - SpecialFunctions.GammaLn(1 - x);
        }

        public static double gamma(double x) { return SpecialFunctions.Gamma(x); }
        public static double digamma(double x) { return SpecialFunctions.DiGamma(x); }

        /// <summary>gamma(a) / gamma(b), through the logs so that large arguments do not overflow.</summary>
        public static double gamma_ratio(double a, double b)
        {
            double sign = System.Math.Sign(SpecialFunctions.Gamma(a)) * System.Math.Sign(SpecialFunctions.Gamma(b));
            return sign * System.Math.Exp(lgamma(a) - lgamma(b));
        }

        public static double gamma_p(double a, double x) { return SpecialFunctions.GammaLowerRegularized(a, x); }
        public static double gamma_q(double a, double x) { return SpecialFunctions.GammaUpperRegularized(a, x); }
        public static double gamma_lower(double a, double x) { return SpecialFunctions.GammaLowerIncomplete(a, x); }
        public static double gamma_upper(double a, double x) { return SpecialFunctions.GammaUpperIncomplete(a, x); }
        public static double gamma_p_inv(double a, double p) { return SpecialFunctions.GammaLowerRegularizedInv(a, p); }
        public static double gamma_q_inv(double a, double q) { return tools.solve(x => -gamma_q(a, x), -q, 0, double.PositiveInfinity, a); }

        /// <summary>The a for which gamma_p(a, x) = p.</summary>
        public static double gamma_p_inva(double x, double p) { return tools.solve(a => -gamma_p(a, x), -p, 0, double.PositiveInfinity, x); }

        /// <summary>The a for which gamma_q(a, x) = q.</summary>
        public static double gamma_q_inva(double x, double q) { return tools.solve(a => gamma_q(a, x), q, 0, double.PositiveInfinity, x); }

        /// <summary>The derivative of gamma_p(a, x) in x: x^(a-1) e^-x / gamma(a).</summary>
        public static double gamma_p_derivative(double a, double x)
        {
            return System.Math.Exp((a - 1) * System.Math.Log(x) - x - SpecialFunctions.GammaLn(a));
        }

        public static double beta(double a, double b) { return SpecialFunctions.Beta(a, b); }

        /// <summary>The unnormalised incomplete beta function B_x(a, b).</summary>
        public static double beta(double a, double b, double x) { return SpecialFunctions.BetaIncomplete(a, b, x); }

        /// <summary>Its complement, B(a, b) - B_x(a, b).</summary>
        public static double betac(double a, double b, double x) { return SpecialFunctions.Beta(a, b) * ibetac(a, b, x); }

        public static double ibeta(double a, double b, double x) { return SpecialFunctions.BetaRegularized(a, b, x); }
        public static double ibetac(double a, double b, double x) { return SpecialFunctions.BetaRegularized(b, a, 1 - x); }
        public static double ibeta_inv(double a, double b, double p) { return tools.solve(x => ibeta(a, b, x), p, 0, 1); }
        public static double ibetac_inv(double a, double b, double q) { return tools.solve(x => -ibetac(a, b, x), -q, 0, 1); }

        /// <summary>The a for which ibeta(a, b, x) = p (b comes first).</summary>
        public static double ibeta_inva(double b, double x, double p) { return tools.solve(a => -ibeta(a, b, x), -p, 0, double.PositiveInfinity, 1); }

        /// <summary>The a for which ibetac(a, b, x) = q (b comes first).</summary>
        public static double ibetac_inva(double b, double x, double q) { return tools.solve(a => ibetac(a, b, x), q, 0, double.PositiveInfinity, 1); }

        /// <summary>The b for which ibeta(a, b, x) = p.</summary>
        public static double ibeta_invb(double a, double x, double p) { return tools.solve(b => ibeta(a, b, x), p, 0, double.PositiveInfinity, 1); }

        /// <summary>The b for which ibetac(a, b, x) = q.</summary>
        public static double ibetac_invb(double a, double x, double q) { return tools.solve(b => -ibetac(a, b, x), -q, 0, double.PositiveInfinity, 1); }

        /// <summary>The derivative of ibeta(a, b, x) in x.</summary>
        public static double ibeta_derivative(double a, double b, double x) { return MathNet.Numerics.Distributions.Beta.PDF(a, b, x); }

        /// <summary>
        /// The Riemann zeta function of s, given with sc = 1 - s so that s near 1 keeps its
        /// precision: Borwein's accelerated alternating series for s > 0, the reflection formula
        /// for s below 0.
        /// </summary>
        public static double zeta(double s, double sc)
        {
            if (s == 1) return double.NaN;
            if (s < 0)
                return System.Math.Pow(2, s) * System.Math.Pow(System.Math.PI, s - 1) * System.Math.Sin(System.Math.PI * s / 2)
                    * SpecialFunctions.Gamma(sc) * zeta(sc, s);
            const int n = 40;
            double[] d = new double[n + 1];
            double term = 1, sum = 1;
            d[0] = 1;
            for (int i = 1; i <= n; i++)
            {
                term *= 4.0 * (n + i - 1) * (n - i + 1) / ((2.0 * i) * (2.0 * i - 1));
                sum += term;
                d[i] = sum;
            }
            double total = 0;
            for (int k = 0; k < n; k++)
                total += (k % 2 == 0 ? 1 : -1) * (d[k] - d[n]) / System.Math.Pow(k + 1, s);
            return -total / (d[n] * -SpecialFunctions.Expm1(sc * System.Math.Log(2)));
        }

        public static double falling_factorial(double x, uint n) { return SpecialFunctions.FallingFactorial(x, (int)n); }
        public static double binomial_coefficient(uint n, uint k) { return SpecialFunctions.Binomial((int)n, (int)k); }
    }
}
