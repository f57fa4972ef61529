// Stand-in for CSBoost (available nowhere): the statistical distributions, with the members their
// callers use. The work is handed on to MathNet.Numerics where it has the distribution; the rest
// (kurtosis, medians, inverse CDFs it lacks) is computed here. See README.md.
using System;
using MathNet.Numerics.Distributions;
using CSBoost.Math;

namespace CSBoost.Distributions
{
    /// <summary>The base of every distribution. A value that does not exist is NaN; an unbounded one is infinite.</summary>
    public abstract class distribution
    {
        public abstract double pdf(double x);
        public abstract double cdf(double x);
        public abstract double mean();
        public abstract double mode();
        public abstract double variance();
        public abstract double skewness();
        public abstract double kurtosis();
        public abstract double support_from();
        public abstract double support_to();

        public virtual bool discrete { get { return false; } }

        /// <summary>True for the distributions of the reciprocal of another (inverse gamma, inverse chi-squared).</summary>
        public virtual bool inverted { get { return false; } }

        public virtual double cdfc(double x) { return 1 - cdf(x); }

        public virtual double quantile(double p)
        {
            if (p < 0 || p > 1) return double.NaN;
            if (p == 0) return support_from();
            if (p == 1) return support_to();
            if (discrete) return tools.solve_whole(cdf, p, support_from(), support_to());
            return tools.solve(cdf, p, support_from(), support_to(), centre());
        }

        public virtual double quantilec(double q)
        {
            if (q < 0 || q > 1) return double.NaN;
            if (q == 0) return support_to();
            if (q == 1) return support_from();
            if (discrete) return tools.solve_whole(x => -cdfc(x), -q, support_from(), support_to());
            return tools.solve(x => -cdfc(x), -q, support_from(), support_to(), centre());
        }

        public virtual double median() { return quantile(0.5); }
        public double hazard(double x) { return pdf(x) / cdfc(x); }
        public double chf(double x) { return -System.Math.Log(cdfc(x)); }
        public double standard_deviation() { return System.Math.Sqrt(variance()); }
        public double kurtosis_excess() { return kurtosis() - 3; }
        public double range_from() { return support_from(); }
        public double range_to() { return support_to(); }

        /// <summary>The point of lowest density, where the distribution has one.</summary>
        public virtual double antimode() { throw new NotSupportedException("antimode is defined for the beta distributions only"); }

        /// <summary>The mode found as the peak of the density, for the distributions with no closed form.</summary>
        protected double numeric_mode()
        {
            return tools.maximise(pdf, quantile(0.001), quantile(0.999));
        }

        /// <summary>Skewness and kurtosis from the first raw moments.</summary>
        protected static double skewness_of(double m1, double m2, double m3)
        {
            double v = m2 - m1 * m1;
            return (m3 - 3 * m1 * m2 + 2 * m1 * m1 * m1) / System.Math.Pow(v, 1.5);
        }

        protected static double kurtosis_of(double m1, double m2, double m3, double m4)
        {
            double v = m2 - m1 * m1;
            return (m4 - 4 * m1 * m3 + 6 * m1 * m1 * m2 - 3 * m1 * m1 * m1 * m1) / (v * v);
        }

        /// <summary>A finite point inside the support from which an unbounded search starts.</summary>
        protected virtual double centre()
        {
            double m = mean();
            if (!double.IsNaN(m) && !double.IsInfinity(m)) return m;
            m = mode();
            return double.IsNaN(m) || double.IsInfinity(m) ? 0 : m;
        }
    }

    /// <summary>A distribution handed on to a MathNet continuous distribution.</summary>
    public abstract class continuous_distribution : distribution
    {
        protected IContinuousDistribution d;

        public override double pdf(double x) { return x < d.Minimum || x > d.Maximum ? 0 : d.Density(x); }
        public override double cdf(double x) { return x < d.Minimum ? 0 : x > d.Maximum ? 1 : d.CumulativeDistribution(x); }
        public override double mean() { return d.Mean; }
        public override double mode() { return d.Mode; }
        public override double variance() { return d.Variance; }
        public override double skewness() { return d.Skewness; }
        public override double support_from() { return d.Minimum; }
        public override double support_to() { return d.Maximum; }
    }

    /// <summary>A distribution handed on to a MathNet discrete distribution; x is a whole number of events.</summary>
    public abstract class discrete_distribution : distribution
    {
        protected IDiscreteDistribution d;

        public override bool discrete { get { return true; } }
        public override double pdf(double x) { return x == System.Math.Floor(x) && x >= d.Minimum && x <= d.Maximum ? d.Probability((int)x) : 0; }
        public override double cdf(double x) { return x < d.Minimum ? 0 : x >= d.Maximum ? 1 : d.CumulativeDistribution(System.Math.Floor(x)); }
        public override double mean() { return d.Mean; }
        public override double mode() { return d.Mode; }
        public override double variance() { return d.Variance; }
        public override double skewness() { return d.Skewness; }
        public override double support_from() { return d.Minimum; }
        public override double support_to() { return d.Maximum == int.MaxValue ? double.PositiveInfinity : d.Maximum; }
    }

    public class normal_distribution : continuous_distribution
    {
        public normal_distribution(double mean, double sd) { d = new Normal(mean, sd); }
        public override double kurtosis() { return 3; }
        public override double median() { return d.Mean; }
        public override double quantile(double p) { return p <= 0 || p >= 1 ? base.quantile(p) : ((Normal)d).InverseCumulativeDistribution(p); }
        public override double cdfc(double x) { return cdf(2 * d.Mean - x); }
    }

    public class bernoulli_distribution : discrete_distribution
    {
        double p;
        public bernoulli_distribution(double p) { this.p = p; d = new Bernoulli(p); }
        public override double kurtosis() { return 3 + (1 - 6 * p * (1 - p)) / (p * (1 - p)); }
    }

    public class beta_distribution : continuous_distribution
    {
        double a, b;
        public beta_distribution(double alpha, double beta) { a = alpha; b = beta; d = new Beta(alpha, beta); }
        public override double kurtosis()
        {
            return 3 + 6 * ((a - b) * (a - b) * (a + b + 1) - a * b * (a + b + 2)) / (a * b * (a + b + 2) * (a + b + 3));
        }
        public override double antimode() { return beta_antimode(a, b, null); }
        public override double mode() { return a < 1 || b < 1 ? double.NaN : d.Mode; }
        public override double cdfc(double x) { return x <= 0 ? 1 : x >= 1 ? 0 : MathNet.Numerics.SpecialFunctions.BetaRegularized(b, a, 1 - x); }

        /// <summary>
        /// Where the density is lowest: inside (0, 1) for a U-shaped density (alpha, beta below 1),
        /// else at the end where it falls to its least.
        /// </summary>
        internal static double beta_antimode(double a, double b, Func<double, double> density)
        {
            if (a < 1 && b < 1)
                return density == null ? (a - 1) / (a + b - 2) : tools.maximise(x => -density(x), 0, 1);
            return a > 1 && b <= 1 ? 0 : a <= 1 && b > 1 ? 1 : a >= b ? 0 : 1;
        }
    }

    public class binomial_distribution : discrete_distribution
    {
        double n, p;
        public binomial_distribution(double n, double p) { this.n = n; this.p = p; d = new Binomial(p, (int)n); }
        public override double kurtosis() { return 3 + (1 - 6 * p * (1 - p)) / (n * p * (1 - p)); }
    }

    public class cauchy_distribution : continuous_distribution
    {
        public cauchy_distribution(double location, double scale) { d = new Cauchy(location, scale); }
        public override double mean() { return double.NaN; }
        public override double variance() { return double.NaN; }
        public override double skewness() { return double.NaN; }
        public override double kurtosis() { return double.NaN; }
        public override double median() { return d.Median; }
        public override double quantile(double p) { return p <= 0 || p >= 1 ? base.quantile(p) : ((Cauchy)d).InverseCumulativeDistribution(p); }
        public override double cdfc(double x) { return System.Math.Atan2(((Cauchy)d).Scale, x - d.Median) / System.Math.PI; }
        protected override double centre() { return d.Median; }
    }

    /// <summary>Chi-squared with k degrees of freedom is gamma with shape k/2 and scale 2.</summary>
    public class chisquared_distribution : gamma_distribution
    {
        public chisquared_distribution(double df) : base(df / 2, 2) { }
    }

    public class exponential_distribution : continuous_distribution
    {
        double rate;
        public exponential_distribution(double lambda) { rate = lambda; d = new Exponential(lambda); }
        public override double kurtosis() { return 9; }
        public override double median() { return System.Math.Log(2) / rate; }
        public override double cdfc(double x) { return x <= 0 ? 1 : System.Math.Exp(-rate * x); }
    }

    public class fisher_f_distribution : continuous_distribution
    {
        double m, n;
        public fisher_f_distribution(double d1, double d2) { m = d1; n = d2; d = new FisherSnedecor(d1, d2); }
        public override double pdf(double x) { return x == 0 ? (m < 2 ? double.PositiveInfinity : m == 2 ? 1 : 0) : base.pdf(x); }
        public override double cdfc(double x) { return x <= 0 ? 1 : MathNet.Numerics.SpecialFunctions.BetaRegularized(n / 2, m / 2, n / (n + m * x)); }
        public override double mean() { return n > 2 ? n / (n - 2) : double.NaN; }
        public override double mode() { return m > 2 ? (m - 2) / m * n / (n + 2) : double.NaN; }
        public override double variance() { return n > 4 ? 2 * n * n * (m + n - 2) / (m * (n - 2) * (n - 2) * (n - 4)) : double.NaN; }
        public override double skewness() { return n > 6 ? d.Skewness : double.NaN; }
        public override double kurtosis()
        {
            if (n <= 8) return double.NaN;
            return 3 + 12 * (m * (5 * n - 22) * (m + n - 2) + (n - 4) * (n - 2) * (n - 2)) / (m * (n - 6) * (n - 8) * (m + n - 2));
        }
    }

    public class gamma_distribution : continuous_distribution
    {
        double k, theta;
        public gamma_distribution(double shape, double scale) { k = shape; theta = scale; d = Gamma.WithShapeScale(shape, scale); }
        public override double kurtosis() { return 3 + 6 / k; }
        public override double mode() { return k < 1 ? double.NaN : d.Mode; }
        public override double cdfc(double x) { return x <= 0 ? 1 : MathNet.Numerics.SpecialFunctions.GammaUpperRegularized(k, x / theta); }
    }

    public class hypergeometric_distribution : discrete_distribution
    {
        double r, n, N;
        public hypergeometric_distribution(double r, double n, double N) { this.r = r; this.n = n; this.N = N; d = new Hypergeometric((int)N, (int)r, (int)n); }
        public override double kurtosis()
        {
            double K = r;
            return 3 + ((N - 1) * N * N * (N * (N + 1) - 6 * K * (N - K) - 6 * n * (N - n)) + 6 * n * K * (N - K) * (N - n) * (5 * N - 6))
                / (n * K * (N - K) * (N - n) * (N - 2) * (N - 3));
        }
    }

    public class inverse_gamma_distribution : continuous_distribution
    {
        double a, b;
        public inverse_gamma_distribution(double shape, double scale) { a = shape; b = scale; d = new InverseGamma(shape, scale); }
        public override bool inverted { get { return true; } }
        public override double mean() { return a > 1 ? b / (a - 1) : double.NaN; }
        public override double pdf(double x) { return x <= 0 ? 0 : d.Density(x); }
        public override double mode() { return b / (a + 1); }
        public override double variance() { return a > 2 ? b * b / ((a - 1) * (a - 1) * (a - 2)) : double.NaN; }
        public override double skewness() { return a > 3 ? 4 * System.Math.Sqrt(a - 2) / (a - 3) : double.NaN; }
        public override double kurtosis() { return a > 4 ? 3 + (30 * a - 66) / ((a - 3) * (a - 4)) : double.NaN; }
        public override double cdf(double x) { return x <= 0 ? 0 : MathNet.Numerics.SpecialFunctions.GammaUpperRegularized(a, b / x); }
        public override double cdfc(double x) { return x <= 0 ? 1 : MathNet.Numerics.SpecialFunctions.GammaLowerRegularized(a, b / x); }
        protected override double centre() { return mode(); }
    }

    public class laplace_distribution : continuous_distribution
    {
        double mu, s;
        public laplace_distribution(double location, double scale) { mu = location; s = scale; d = new Laplace(location, scale); }
        public override double kurtosis() { return 6; }
        public override double median() { return mu; }
        public override double cdfc(double x) { return x > mu ? System.Math.Exp((mu - x) / s) / 2 : 1 - System.Math.Exp((x - mu) / s) / 2; }
        public override double quantile(double p)
        {
            if (p <= 0 || p >= 1) return base.quantile(p);
            return p < 0.5 ? mu + s * System.Math.Log(2 * p) : mu - s * System.Math.Log(2 - 2 * p);
        }
    }

    public class lognormal_distribution : continuous_distribution
    {
        double s2;
        public lognormal_distribution(double location, double scale) { s2 = scale * scale; d = new LogNormal(location, scale); }
        public override double kurtosis() { return System.Math.Exp(4 * s2) + 2 * System.Math.Exp(3 * s2) + 3 * System.Math.Exp(2 * s2) - 3; }
        public override double median() { return d.Median; }
        public override double pdf(double x) { return x <= 0 ? 0 : d.Density(x); }
        public override double cdfc(double x)
        {
            LogNormal ln = (LogNormal)d;
            return x <= 0 ? 1 : MathNet.Numerics.SpecialFunctions.Erfc((System.Math.Log(x) - ln.Mu) / (ln.Sigma * System.Math.Sqrt(2))) / 2;
        }
    }

    public class logistic_distribution : continuous_distribution
    {
        double mu, s;
        public logistic_distribution(double location, double scale) { mu = location; s = scale; d = new Logistic(location, scale); }
        public override double kurtosis() { return 4.2; }
        public override double median() { return mu; }
        public override double quantile(double p) { return p <= 0 || p >= 1 ? base.quantile(p) : mu + s * System.Math.Log(p / (1 - p)); }
        public override double cdfc(double x) { return cdf(2 * mu - x); }
    }

    public class negative_binomial_distribution : discrete_distribution
    {
        double r, p;
        public negative_binomial_distribution(double r, double p) { this.r = r; this.p = p; d = new NegativeBinomial(r, p); }
        public override double kurtosis() { return 3 + 6 / r + p * p / (r * (1 - p)); }
    }

    public class pareto_distribution : continuous_distribution
    {
        double a, xm;
        public pareto_distribution(double shape, double scale) { a = shape; xm = scale; d = new Pareto(scale, shape); }
        public override double mode() { return xm; }
        public override double median() { return xm * System.Math.Pow(2, 1 / a); }
        public override double kurtosis() { return a > 4 ? 3 + 6 * (a * a * a + a * a - 6 * a - 2) / (a * (a - 3) * (a - 4)) : double.NaN; }
        public override double cdfc(double x) { return x <= xm ? 1 : System.Math.Pow(xm / x, a); }
        protected override double centre() { return xm; }
    }

    public class poisson_distribution : discrete_distribution
    {
        double lambda;
        public poisson_distribution(double lambda) { this.lambda = lambda; d = new Poisson(lambda); }
        public override double kurtosis() { return 3 + 1 / lambda; }
    }

    public class rayleigh_distribution : continuous_distribution
    {
        double sigma;
        public rayleigh_distribution(double sigma) { this.sigma = sigma; d = new Rayleigh(sigma); }
        public override double kurtosis() { return 3 - (6 * System.Math.PI * System.Math.PI - 24 * System.Math.PI + 16) / ((4 - System.Math.PI) * (4 - System.Math.PI)); }
        public override double median() { return sigma * System.Math.Sqrt(2 * System.Math.Log(2)); }
        public override double cdfc(double x) { return x <= 0 ? 1 : System.Math.Exp(-x * x / (2 * sigma * sigma)); }
    }

    public class Students_T_Distribution : continuous_distribution
    {
        double v;
        public Students_T_Distribution(double df) { v = df; d = new StudentT(0, 1, df); }
        public override double mean() { return v > 1 ? 0 : double.NaN; }
        public override double mode() { return 0; }
        public override double median() { return 0; }
        public override double variance() { return v > 2 ? v / (v - 2) : v > 1 ? double.PositiveInfinity : double.NaN; }
        public override double skewness() { return v > 3 ? 0 : double.NaN; }
        public override double kurtosis() { return v > 4 ? 3 + 6 / (v - 4) : v > 2 ? double.PositiveInfinity : double.NaN; }
        public override double cdfc(double x) { return cdf(-x); }
    }

    public class triangular_distribution : continuous_distribution
    {
        public triangular_distribution(double lower, double mode, double upper) { d = new Triangular(lower, upper, mode); }
        public override double kurtosis() { return 2.4; }
        public override double median() { return d.Median; }
    }

    public class uniform_distribution : continuous_distribution
    {
        double lower;
        public uniform_distribution(double lower, double upper) { this.lower = lower; d = new ContinuousUniform(lower, upper); }
        public override double mode() { return lower; }
        public override double kurtosis() { return 1.8; }
        public override double median() { return d.Median; }
    }

    public class weibull_distribution : continuous_distribution
    {
        double k, lambda;
        public weibull_distribution(double shape, double scale) { k = shape; lambda = scale; d = new Weibull(shape, scale); }
        public override double kurtosis()
        {
            double g1 = G(1), g2 = G(2), g3 = G(3), g4 = G(4);
            return (-6 * g1 * g1 * g1 * g1 + 12 * g1 * g1 * g2 - 3 * g2 * g2 - 4 * g1 * g3 + g4) / ((g2 - g1 * g1) * (g2 - g1 * g1)) + 3;
        }
        double G(int i) { return MathNet.Numerics.SpecialFunctions.Gamma(1 + i / k); }
        public override double median() { return lambda * System.Math.Pow(System.Math.Log(2), 1 / k); }
        public override double quantile(double p) { return p <= 0 || p >= 1 ? base.quantile(p) : lambda * System.Math.Pow(-System.Math.Log(1 - p), 1 / k); }
        public override double cdfc(double x) { return x <= 0 ? 1 : System.Math.Exp(-System.Math.Pow(x / lambda, k)); }
    }
}
