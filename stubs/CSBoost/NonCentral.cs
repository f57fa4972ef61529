// Stand-in for CSBoost (available nowhere): the extreme value, inverse chi-squared and non-central
// distributions, which MathNet.Numerics lacks. Closed forms where there are some, else the series
// named beside each; quantiles and modes are found on the cdf and the density. See README.md.
using System;
using CSBoost.Math;
using MathNet.Numerics;

namespace CSBoost.Distributions
{
    /// <summary>The extreme value (Gumbel, maximum) distribution.</summary>
    public class extreme_value_distribution : distribution
    {
        double a, b;
        public extreme_value_distribution(double location, double scale) { a = location; b = scale; }
        public override double pdf(double x) { double z = (x - a) / b; return System.Math.Exp(-z - System.Math.Exp(-z)) / b; }
        public override double cdf(double x) { return System.Math.Exp(-System.Math.Exp(-(x - a) / b)); }
        public override double cdfc(double x) { return -SpecialFunctions.Expm1(-System.Math.Exp(-(x - a) / b)); }
        public override double quantile(double p) { return p <= 0 || p >= 1 ? base.quantile(p) : a - b * System.Math.Log(-System.Math.Log(p)); }
        public override double mean() { return a + Constants.EulerMascheroni * b; }
        public override double mode() { return a; }
        public override double median() { return a - b * System.Math.Log(System.Math.Log(2)); }
        public override double variance() { return System.Math.PI * System.Math.PI * b * b / 6; }
        public override double skewness() { return 12 * System.Math.Sqrt(6) * 1.2020569031595942 / (System.Math.PI * System.Math.PI * System.Math.PI); }
        public override double kurtosis() { return 5.4; }
        public override double support_from() { return double.NegativeInfinity; }
        public override double support_to() { return double.PositiveInfinity; }
    }

    /// <summary>The scaled inverse chi-squared distribution: an inverse gamma with shape df/2 and scale df*scale/2.</summary>
    public class inverse_chisquared_distribution : inverse_gamma_distribution
    {
        public inverse_chisquared_distribution(double df, double scale) : base(df / 2, df * scale / 2) { }
    }

    /// <summary>Sums over the Poisson(lambda/2) weights of a non-central distribution's mixture.</summary>
    static class poisson_mixture
    {
        public static double sum(double lambda, Func<int, double> term)
        {
            double h = lambda / 2, total = 0;
            int last = (int)(h + 20 * System.Math.Sqrt(h) + 40);
            for (int j = 0; j <= last; j++)
            {
                double w = h == 0 ? (j == 0 ? 1 : 0) : System.Math.Exp(-h + j * System.Math.Log(h) - SpecialFunctions.GammaLn(j + 1));
                if (w != 0) total += w * term(j);
            }
            return total;
        }
    }

    /// <summary>The non-central chi-squared distribution, as a Poisson mixture of chi-squared ones.</summary>
    public class non_central_chisquared_distribution : distribution
    {
        double k, l;
        public non_central_chisquared_distribution(double df, double lambda) { k = df; l = lambda; }
        public override double pdf(double x)
        {
            if (x < 0) return 0;
            return poisson_mixture.sum(l, j => MathNet.Numerics.Distributions.ChiSquared.PDF(k + 2 * j, x));
        }
        public override double cdf(double x) { return x <= 0 ? 0 : poisson_mixture.sum(l, j => SpecialFunctions.GammaLowerRegularized(k / 2 + j, x / 2)); }
        public override double cdfc(double x) { return x <= 0 ? 1 : poisson_mixture.sum(l, j => SpecialFunctions.GammaUpperRegularized(k / 2 + j, x / 2)); }
        public override double mean() { return k + l; }
        public override double mode() { return numeric_mode(); }
        public override double variance() { return 2 * (k + 2 * l); }
        public override double skewness() { return System.Math.Pow(2, 1.5) * (k + 3 * l) / System.Math.Pow(k + 2 * l, 1.5); }
        public override double kurtosis() { return 3 + 12 * (k + 4 * l) / ((k + 2 * l) * (k + 2 * l)); }
        public override double support_from() { return 0; }
        public override double support_to() { return double.PositiveInfinity; }

        /// <summary>The m-th raw moment, from the cumulants 2^(n-1) (n-1)! (k + n lambda).</summary>
        internal static double raw_moment(double k, double l, int m)
        {
            double c1 = k + l, c2 = 2 * (k + 2 * l), c3 = 8 * (k + 3 * l), c4 = 48 * (k + 4 * l);
            switch (m)
            {
                case 1: return c1;
                case 2: return c2 + c1 * c1;
                case 3: return c3 + 3 * c2 * c1 + c1 * c1 * c1;
                default: return c4 + 4 * c3 * c1 + 3 * c2 * c2 + 6 * c2 * c1 * c1 + c1 * c1 * c1 * c1;
            }
        }
    }

    /// <summary>The non-central beta distribution, as a Poisson mixture of beta distributions.</summary>
    public class non_central_beta_distribution : distribution
    {
        double a, b, l;
        public non_central_beta_distribution(double alpha, double beta, double lambda) { a = alpha; b = beta; l = lambda; }
        public override double pdf(double x)
        {
            if (x < 0 || x > 1) return 0;
            return poisson_mixture.sum(l, j => MathNet.Numerics.Distributions.Beta.PDF(a + j, b, x));
        }
        public override double cdf(double x) { return x <= 0 ? 0 : x >= 1 ? 1 : poisson_mixture.sum(l, j => SpecialFunctions.BetaRegularized(a + j, b, x)); }
        public override double cdfc(double x) { return x <= 0 ? 1 : x >= 1 ? 0 : poisson_mixture.sum(l, j => SpecialFunctions.BetaRegularized(b, a + j, 1 - x)); }

        /// <summary>The m-th raw moment: the mixture of the beta moments prod (a+j+i)/(a+b+j+i).</summary>
        double raw(int m)
        {
            return poisson_mixture.sum(l, j =>
            {
                double product = 1;
                for (int i = 0; i < m; i++) product *= (a + j + i) / (a + b + j + i);
                return product;
            });
        }
        public override double mean() { return raw(1); }
        public override double mode() { return numeric_mode(); }
        public override double variance() { double m1 = raw(1); return raw(2) - m1 * m1; }
        public override double skewness() { return skewness_of(raw(1), raw(2), raw(3)); }
        public override double kurtosis() { return kurtosis_of(raw(1), raw(2), raw(3), raw(4)); }
        public override double support_from() { return 0; }
        public override double support_to() { return 1; }
        public override double antimode() { return beta_distribution.beta_antimode(a, b, pdf); }
    }

    /// <summary>The non-central F distribution, through the non-central beta of d1/2, d2/2 and lambda.</summary>
    public class non_central_f_distribution : distribution
    {
        double m, n, l;
        non_central_beta_distribution beta;
        public non_central_f_distribution(double d1, double d2, double lambda)
        {
            m = d1; n = d2; l = lambda;
            beta = new non_central_beta_distribution(d1 / 2, d2 / 2, lambda);
        }
        double y(double x) { return m * x / (m * x + n); }
        public override double pdf(double x) { return x < 0 ? 0 : beta.pdf(y(x)) * m * n / ((m * x + n) * (m * x + n)); }
        public override double cdf(double x) { return x <= 0 ? 0 : beta.cdf(y(x)); }
        public override double cdfc(double x) { return x <= 0 ? 1 : beta.cdfc(y(x)); }

        /// <summary>E[F^r] = (d2/d1)^r E[X1^r] E[X2^-r], X1 non-central and X2 central chi-squared; finite for d2 > 2r.</summary>
        double raw(int r)
        {
            if (n <= 2 * r) return double.NaN;
            double inverse = 1;
            for (int i = 1; i <= r; i++) inverse /= n - 2 * i;
            return System.Math.Pow(n / m, r) * non_central_chisquared_distribution.raw_moment(m, l, r) * inverse;
        }
        public override double mean() { return raw(1); }
        public override double mode() { return numeric_mode(); }
        public override double variance() { double m1 = raw(1); return raw(2) - m1 * m1; }
        public override double skewness() { return skewness_of(raw(1), raw(2), raw(3)); }
        public override double kurtosis() { return kurtosis_of(raw(1), raw(2), raw(3), raw(4)); }
        public override double support_from() { return 0; }
        public override double support_to() { return double.PositiveInfinity; }
        protected override double centre() { return 1; }
    }

    /// <summary>The non-central t distribution.</summary>
    public class non_central_T_distribution : distribution
    {
        double v, d;
        public non_central_T_distribution(double df, double lambda) { v = df; d = lambda; }

        /// <summary>
        /// For t >= 0: Phi(-delta) + 1/2 sum_j [p_j I_x(j + 1/2, v/2) + q_j I_x(j + 1, v/2)],
        /// x = t^2 / (t^2 + v), with p_j and q_j the Poisson-like weights of delta^2/2.
        /// </summary>
        static double lower(double t, double v, double d)
        {
            if (t < 0) return 1 - lower(-t, v, -d);
            double x = t * t / (t * t + v), h = d * d / 2, total = 0;
            if (x > 0)
            {
                int last = (int)(h + 20 * System.Math.Sqrt(h) + 60);
                for (int j = 0; j <= last; j++)
                {
                    double common = -h + (j == 0 ? 0 : j * System.Math.Log(h));
                    double p = System.Math.Exp(common - SpecialFunctions.GammaLn(j + 1));
                    double q = d / System.Math.Sqrt(2) * System.Math.Exp(common - SpecialFunctions.GammaLn(j + 1.5));
                    total += p * SpecialFunctions.BetaRegularized(j + 0.5, v / 2, x) + q * SpecialFunctions.BetaRegularized(j + 1, v / 2, x);
                }
            }
            return MathNet.Numerics.Distributions.Normal.CDF(0, 1, -d) + total / 2;
        }

        public override double cdf(double t) { return lower(t, v, d); }
        public override double cdfc(double t) { return lower(-t, v, -d); }

        /// <summary>f(t) = (v/t) [F(t sqrt(1 + 2/v); v + 2) - F(t; v)], and its limit at t = 0.</summary>
        public override double pdf(double t)
        {
            if (t == 0)
                return System.Math.Exp(SpecialFunctions.GammaLn((v + 1) / 2) - SpecialFunctions.GammaLn(v / 2) - d * d / 2) / System.Math.Sqrt(System.Math.PI * v);
            return v / t * (lower(t * System.Math.Sqrt(1 + 2 / v), v + 2, d) - lower(t, v, d));
        }

        /// <summary>E[T^m] = (v/2)^(m/2) Gamma((v-m)/2) / Gamma(v/2) E[(Z + delta)^m]; finite for v > m.</summary>
        double raw(int m)
        {
            if (v <= m) return double.NaN;
            double z = m == 1 ? d : m == 2 ? d * d + 1 : m == 3 ? d * d * d + 3 * d : d * d * d * d + 6 * d * d + 3;
            return System.Math.Pow(v / 2, m / 2.0) * System.Math.Exp(SpecialFunctions.GammaLn((v - m) / 2) - SpecialFunctions.GammaLn(v / 2)) * z;
        }
        public override double mean() { return raw(1); }
        public override double mode() { return numeric_mode(); }
        public override double variance() { double m1 = raw(1); return raw(2) - m1 * m1; }
        public override double skewness() { return skewness_of(raw(1), raw(2), raw(3)); }
        public override double kurtosis() { return kurtosis_of(raw(1), raw(2), raw(3), raw(4)); }
        public override double support_from() { return double.NegativeInfinity; }
        public override double support_to() { return double.PositiveInfinity; }
        protected override double centre() { return d; }
    }
}
