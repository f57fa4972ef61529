/*
 * Implements SQL Server CLR user-defined aggregates for hypothesis tests. FTest, TTest and ZTest
 * return p-values, while FStat, TStat and ZStat return the matching raw F, t or z statistic. Each
 * struct keeps running counts, means and sums of squared deviations (M2), which Accumulate updates
 * one row at a time by Welford's method, so no row values are stored. SQL Server calls Init, then
 * Accumulate per row, may combine partial states through Merge (which delegates to
 * Constants.merge_variance), and finally calls Terminate, which turns the moments into variances
 * and the statistic. Parameters such as tails, test type, test value and sigma are fixed by the
 * first row that supplies them, and a later different value throws.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Data.Sql;
using CSBoost.Distributions;

namespace SQLStatistics
{
#pragma warning disable 660,661

    /// <summary>
    /// F-test p-value for the ratio of the sample variances of two columns. Nulls in either column
    /// are skipped independently, so the two samples may have different sizes.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct FTest
    {
        /// <summary>
        /// Per-sample count, running mean and M2 (sum of squared deviations from the current mean);
        /// the x fields track the first argument and the y fields the second.
        /// </summary>
        private Int64 Nx;
        private Int64 Ny;
        private double Ex;
        private double Ey;
        private double M2x;
        private double M2y;

        public void Init()
        {
            Nx = Ny= 0;
            Ex = Ey = M2x = M2y = 0;
        }

        public void Accumulate(SqlDouble x1,SqlDouble x2)
        {
            if (!x1.IsNull)
            {
                Nx++;
                // Welford update. For values 2 then 4: after 2, Ex = 2 and M2x = 0; after 4, delta
                // = 2, Ex = 3 and M2x += 2 * (4 - 3) = 2, giving sample variance 2 / (2 - 1) = 2.
                double delta = (double)x1 - Ex; Ex += delta / Nx; M2x += delta*((double)x1 - Ex);
            }
            if (!x2.IsNull)
            {
                Ny++;
                double delta = (double)x2 - Ey; Ey += delta / Ny; M2y += delta * ((double)x2 - Ey);
            }
        }

        public void Merge(FTest Group)
        {
            // Combining is delegated to Constants.merge_variance, which receives this instance's
            // count, mean and M2 by ref and the other group's by value.
            Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x);
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            // A sample variance needs at least two values per sample, so fewer values yield SQL
            // NULL instead of a division by zero.
            if (Nx<2 || Ny<2) return SqlDouble.Null;

            // Despite the SD names, these are sample variances (M2 / (n - 1)), not standard
            // deviations.
            double SDx=M2x/(Nx-1);
            double SDy = M2y / (Ny - 1);
            // A zero denominator variance is raised to Double.Epsilon, so the ratio becomes very
            // large instead of dividing by zero.
            if (Math.Abs(SDy) < Double.Epsilon) SDy = Double.Epsilon;
            double Fvalue = SDx / SDy;
            // Degrees of freedom are n - 1 for each sample, with the numerator sample first.
            fisher_f_distribution Fdist = new fisher_f_distribution(Nx-1,Ny-1);
            double Probability=Fdist.cdf(Fvalue);
            // Two-tailed p-value: the smaller tail is doubled, so a cdf of 0.9 becomes 2 * 0.1 =
            // 0.2, keeping the result within 0..1.
            if (Probability > 0.5) Probability = 1.0 - Probability;
            return new SqlDouble(2 * Probability);
        }
    }

    /// <summary>
    /// t-test p-value. The test field selects paired (1), pooled equal variance (2) or Welch
    /// unequal variance (3), and ntails selects a one- or two-tailed result.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct TTest
    {
        private Int64 Nx;
        private Int64 Ny;
        private double Ex;
        private double Ey;
        private double M2x;
        private double M2y;
        /// <summary>
        /// Both start at 0, meaning not yet set; the first accumulated row or merged group fixes
        /// them.
        /// </summary>
        private byte test;
        private byte ntails;
        /* type field values
         * 1	Paired-Paired (two-sample for means)	Y contains second measure in paired differences. Note x is not used so no data or alternate set allowed
         * 2	Two-sample equal variance (homoscedastic)	two independent samples; full data and variances expected to be equal
         * 3	Two-sample unequal variance (heteroscedastic)	two independent samples; full data but variances may not be equal
         */

        public void Init()
        {
            Nx = Ny = 0;
            Ex = Ey = M2x = M2y = 0;
            test = 0;
            ntails = 0;
        }

        public void Accumulate(SqlDouble x1, SqlDouble x2, SqlInt32 tails, SqlInt32 type)
        {
            // tails and type are validated on every row, even rows whose data are null, and any
            // change across rows throws.
            if (tails.IsNull || tails.Value<1 || tails.Value>2) throw new ArgumentException("TTest: The tails argument must be supplied and must be 1 or 2");
            if (ntails == 0) ntails = (byte)tails.Value;
            else if (ntails != tails.Value) throw new ArgumentException(String.Format("TTest: The tails argument must be constant (got {0:G} and {1:G}).", ntails,tails.Value));
            if (type.IsNull || type.Value < 1 || type.Value > 3) throw new ArgumentException("TTest: The type argument must be supplied and must be 1, 2 or 3");
            if (test == 0) test = (byte)type.Value;
            else if (test != type.Value) throw new ArgumentException(String.Format("TTest: The type argument must be constant (got {0:G} and {1:G}).", test, type.Value));

            if (test == 1)
            {
                // Paired rows need both values because the difference x2 - x1 is the sample.
                if (x1.IsNull || x2.IsNull) throw new ArgumentException("TTest: null values for x and y are not allowed for paired difference tests (type = 1)");
            }

            double x;
            if (!x1.IsNull)
            {
                x = (double)x1;
                // The paired test uses only the y moments, so x1 is not accumulated into Nx, Ex
                // and M2x.
                if (test != 1)
                {
                    Nx++;
                    double delta = x - Ex; Ex += delta / Nx; M2x += delta * (x - Ex);
                }
            }
            else {
                // x is 0 only when x1 is null, which the paired check above already rejects, so a
                // paired difference always uses a real x1.
                x = 0;
            }
            if (!x2.IsNull)
            {
                // For the paired test y is the difference x2 - x1; for types 2 and 3 it is x2
                // itself.
                double y = (test == 1) ? ((double)x2 - x) : (double)x2;
                Ny++;
                double delta = y - Ey; Ey += delta / Ny; M2y += delta * (y - Ey);
            }
        }

        public void Merge(TTest Group)
        {
            // A group whose ntails or test is still 0 (it saw no rows) does not conflict;
            // otherwise mismatched settings throw, as in Accumulate.
            if (ntails == 0) ntails = Group.ntails;
            else if (Group.ntails != 0 && ntails != Group.ntails) throw new ArgumentException(String.Format("TTest: tails parameter must be constant (got both {0:G} and {1:G})", ntails, Group.ntails));
            if (test == 0) test = Group.test;
            else if (Group.test != 0 && test != Group.test) throw new ArgumentException(String.Format("TTest: test type parameter must be constant (got both {0:G} and {1:G})", test, Group.test));
            // Paired states hold no x moments, so for type 1 only the y moments are merged.
            if (test != 1) Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x);
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            // All three tests need at least two y values; types 2 and 3 also check Nx below.
            if (Ny<2) return SqlDouble.Null ;
            
            double tvalue=0;
            double q = 0;
            switch (test)
            {
                case 1: //============ PAIRED DIFFERENCE TEST
                    // q first holds the variance of the differences and is then reused for the
                    // degrees of freedom. Example: differences with mean 1, variance 4 and Ny = 16
                    // give t = 1 / (2 / 4) = 2 with 15 degrees of freedom.
                    q = M2y / (Ny - 1);
                    if (Math.Abs(q) < Double.Epsilon) q = Double.Epsilon;
                    tvalue = Ey / (Math.Sqrt(q) / Math.Sqrt(Ny));
                    q = (Ny-1);
                    break;

                case 2: //============= TWO SAMPLE EQUAL VARIANCE
                    if (Nx<2) return SqlDouble.Null;
                    // Pooled standard deviation sqrt((M2x + M2y) / (Nx + Ny - 2)); the t
                    // denominator also multiplies it by sqrt(1/Nx + 1/Ny).
                    double SD = Math.Sqrt((M2x + M2y) / (Nx + Ny - 2));
                    if (Math.Abs(SD) < Double.Epsilon) SD = Double.Epsilon;
                    double sdober = Math.Sqrt(1.0 / Nx + 1.0 / Ny);
                    tvalue = (Ex - Ey) / (SD * sdober);
                    q = Nx + Ny - 2;
                    break;

                case 3: //=================== TWO SAMPLE UNEQUAL VARIANCE
                    if (Nx<2) return SqlDouble.Null;
                    double SDx=M2x/(Nx-1);
                    double SDy=M2y/(Ny-1);
                    double VarDivNx=SDx/Nx;
                    double VarDivNy=SDy/Ny;
                    SD=Math.Sqrt(VarDivNx+VarDivNy);
                    // Zero spread in both samples leaves t undefined, so SQL NULL is returned.
                    if (SD == 0) return SqlDouble.Null;
                    tvalue = (Ex - Ey) / SD;
                    // Welch–Satterthwaite degrees of freedom, usually fractional. With VarDivNx =
                    // VarDivNy = v and Nx = Ny = 10 this is (2v)^2 / (2v^2 / 9) = 18.
                    q=(VarDivNx+VarDivNy)*(VarDivNx+VarDivNy)/(VarDivNx*VarDivNx/(Nx-1)+VarDivNy*VarDivNy/(Ny-1));
                    break;
            }
            Students_T_Distribution tdistn = new Students_T_Distribution(q);
            double Probability = tdistn.cdf(tvalue);
            // With one tail, the paired test returns the upper tail 1 - cdf and the two-sample
            // tests return the lower tail cdf of (Ex - Ey). With two tails, the smaller tail is
            // doubled as in FTest.
            if (ntails == 1)
            {
                return new SqlDouble(test == 1 ? 1.0 - Probability : Probability);
            }
            else {
                if (Probability > 0.5) Probability = 1.0 - Probability;
                return new SqlDouble(2 * Probability);
            }
        }
    }

    /// <summary>
    /// z-test p-value of one column's mean against a fixed test value x. It uses a supplied sigma
    /// or, when none is given, the sample standard deviation.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct ZTest
    {
        private Int64 N;
        private double Ex;
        private double M2;
        /// <summary>
        /// xt is the test value. _sigma stays 0 until a positive sigma is supplied, so 0 means
        /// estimate sigma from the data.
        /// </summary>
        private double xt;
        private double _sigma;
        private byte ntails;

        public void Init()
        {
            N = 0;
            Ex = M2 = 0;
            xt = _sigma = 0;
            ntails = 0;
        }

        public void Accumulate(SqlDouble data, SqlDouble x, SqlDouble sigma, SqlInt32 tails)
        {
            if (tails.IsNull || tails.Value < 1 || tails.Value > 2) throw new ArgumentException("ZTest: The tails argument must be supplied and must be 1 or 2");
            if (ntails == 0) ntails = (byte)tails.Value;
            else if (ntails != tails.Value) throw new ArgumentException(String.Format("ZTest: The tails argument must be constant (got {0:G} and {1:G}).", ntails, tails.Value));
            
            if (x.IsNull) throw new ArgumentException("ZTest: test value cannot be null");
            // The test value is recorded while N is still 0, so rows before the first non-null
            // data each overwrite it; after that, any different value throws.
            if (N == 0) xt = (double)x;
            else if (xt!=(double)x) throw new ArgumentException(String.Format("ZTest: test value must be constant (got both {0:G} and {1:G}).", xt, (double)x)); 
            
            // A supplied sigma must be positive, which lets 0 act as the not-supplied marker; rows
            // with a null sigma are accepted alongside rows that supply one.
            if (!sigma.IsNull && sigma.Value <= 0) throw new ArgumentException(String.Format("ZTest: sigma - if supplied - must be > 0 (got {0:G}).", sigma.Value));
            if (_sigma == 0 && !sigma.IsNull) _sigma = (double)sigma;
            else if (!sigma.IsNull && _sigma != (double)sigma) throw new ArgumentException(String.Format("ZTest: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma , (double)sigma));
            // Parameters of a null-data row were still validated above, but the row adds nothing
            // to the moments.
            if (data.IsNull) return;

            N++;
            double delta = (double)data - Ex; Ex += delta / N; M2 += delta * ((double)data - Ex);
        }

        public void Merge(ZTest Group)
        {
            if (ntails == 0) ntails = Group.ntails;
            else if (Group.ntails != 0 && ntails != Group.ntails) throw new ArgumentException(String.Format("ZTest: tails parameter must be constant (got both {0:G} and {1:G})", ntails, Group.ntails));           
            // An empty state adopts the other group's test value and sigma; a non-empty one only
            // checks that a non-empty group agrees on the test value.
            if (N == 0)
            {
                xt = Group.xt;
                _sigma = Group._sigma;
            }
            else if (Group.N>0 && xt != Group.xt) throw new ArgumentException(String.Format("ZTest: test value must be constant (got both {0:G} and {1:G}).", xt, Group.xt));
            // Sigma is compared only when the other group supplied one.
            if (Group._sigma != 0 && _sigma != Group._sigma) throw new ArgumentException(String.Format("ZTest: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, Group._sigma));
            Constants.merge_variance(ref N, ref Ex, ref M2, Group.N, Group.Ex, Group.M2);
        }

        public SqlDouble Terminate()
        {
            if (N < 2) return SqlDouble.Null;

            // the ztest tstatistic is (sampleaverage using nsample) / (sigma / sqrt(nsample)) where sigma is parameter supplied or samplesd if not
            if (_sigma == 0)
            {
                // SD here is the sample variance; its square root becomes sigma.
                double SD = M2 / (N - 1);
                _sigma = Math.Sqrt(SD);
            }
            // Example: sigma 2, N 4, mean 11 and xt 10 give sdover = 2 / 2 = 1 and z = 1.
            double sdover = _sigma/ Math.Sqrt(N);
            double xtx = (Ex - xt) / sdover;
            normal_distribution Ndist = new normal_distribution(0, 1);
            // cdfc is the upper-tail probability P(Z > z), so a one-tailed result is small when
            // the mean lies well above xt.
            double Probability = Ndist.cdfc(xtx);
            if (ntails == 1)
            {
                return new SqlDouble(Probability);
            }
            else
            {
                if (Probability > 0.5) Probability = 1.0 - Probability;
                return new SqlDouble(2 * Probability);
            }
        }
    }

    /// <summary>
    /// Raw F ratio of the two sample variances, computed as in FTest but without the distribution
    /// step.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct FStat
    {
        private Int64 Nx;
        private Int64 Ny;
        private double Ex;
        private double Ey;
        private double M2x;
        private double M2y;

        public void Init()
        {
            Nx = Ny = 0;
            Ex = Ey = M2x = M2y = 0;
        }

        public void Accumulate(SqlDouble x1, SqlDouble x2)
        {
            if (!x1.IsNull)
            {
                Nx++;
                double delta = (double)x1 - Ex; Ex += delta / Nx; M2x += delta * ((double)x1 - Ex);
            }
            if (!x2.IsNull)
            {
                Ny++;
                double delta = (double)x2 - Ey; Ey += delta / Ny; M2y += delta * ((double)x2 - Ey);
            }
        }

        public void Merge(FStat Group)
        {
            Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x);
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            if (Nx < 2 || Ny < 2) return SqlDouble.Null;

            double SDx = M2x / (Nx - 1);
            double SDy = M2y / (Ny - 1);
            if (Math.Abs(SDy) < Double.Epsilon) SDy = Double.Epsilon;
            double Fvalue = SDx / SDy;
            return new SqlDouble(Fvalue);
        }
    }

    /// <summary>
    /// Raw t statistic for the same three test types as TStat's type argument, without tails or a
    /// p-value.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct TStat
    {
        private Int64 Nx;
        private Int64 Ny;
        private double Ex;
        private double Ey;
        private double M2x;
        private double M2y;
        private byte test;
        /* test field values
         * 1	Paired-Paired (two-sample for means)	Y contains second measure in paired differences. Note x is not used so no data or alternate set allowed
         * 2	Two-sample equal variance (homoscedastic)	two independent samples; full data and variances expected to be equal
         * 3	Two-sample unequal variance (heteroscedastic)	two independent samples; full data but variances may not be equal
         */

        public void Init()
        {
            Nx = Ny = 0;
            Ex = Ey = M2x = M2y = 0;
            test = 0;
        }

        public void Accumulate(SqlDouble x1, SqlDouble x2, SqlInt32 type)
        {
            if (type.IsNull || type.Value < 1 || type.Value > 3) throw new ArgumentException("TStat: The type argument must be supplied and must be 1, 2 or 3");
            if (test == 0) test = (byte)type.Value;
            else if (test != type.Value) throw new ArgumentException(String.Format("TStat: The type argument must be constant (got {0:G} and {1:G}).", test, type.Value));

            if (test == 1)
            {
                if (x1.IsNull || x2.IsNull) throw new ArgumentException("TStat: null values for x and y are not allowed for paired difference tests (type = 1)");
            }

            double x;
            if (!x1.IsNull)
            {
                x = (double)x1;
                if (test != 1)
                {
                    Nx++;
                    double delta = x - Ex; Ex += delta / Nx; M2x += delta * (x - Ex);
                }
            }
            else
            {
                x = 0;
            }
            if (!x2.IsNull)
            {
                double y = (test == 1) ? ((double)x2 - x) : (double)x2;
                Ny++;
                double delta = y - Ey; Ey += delta / Ny; M2y += delta * (y - Ey);
            }
        }

        public void Merge(TStat Group)
        {
            if (test == 0) test = Group.test;
            else if (Group.test != 0 && test != Group.test) throw new ArgumentException(String.Format("TStat: test type parameter must be constant (got both {0:G} and {1:G})", test, Group.test));
            if (test != 1) Constants.merge_variance(ref Nx, ref Ex, ref M2x, Group.Nx, Group.Ex, Group.M2x);
            Constants.merge_variance(ref Ny, ref Ey, ref M2y, Group.Ny, Group.Ey, Group.M2y);
        }

        public SqlDouble Terminate()
        {
            if (Ny < 2) return SqlDouble.Null;

            double tvalue = 0;
            double q;
            switch (test)
            {
                case 1: //============ PAIRED DIFFERENCE TEST
                    q = M2y / (Ny - 1);
                    if (Math.Abs(q) < Double.Epsilon) q = Double.Epsilon;
                    tvalue = Ey / (Math.Sqrt(q) / Math.Sqrt(Ny));
                    break;

                case 2: //============= TWO SAMPLE EQUAL VARIANCE
                    if (Nx < 2) return SqlDouble.Null;
                    double SD = Math.Sqrt((M2x + M2y) / (Nx + Ny - 2));
                    if (Math.Abs(SD) < Double.Epsilon) SD = Double.Epsilon;
                    double sdober = Math.Sqrt(1.0 / Nx + 1.0 / Ny);
                    tvalue = (Ex - Ey) / (SD * sdober);
                    break;

                case 3: //=================== TWO SAMPLE UNEQUAL VARIANCE
                    if (Nx < 2) return SqlDouble.Null;
                    double SDx = M2x / (Nx - 1);
                    double SDy = M2y / (Ny - 1);
                    double VarDivNx = SDx / Nx;
                    double VarDivNy = SDy / Ny;
                    SD = Math.Sqrt(VarDivNx + VarDivNy);
                    tvalue = (Ex - Ey) / SD;
                    q = (VarDivNx + VarDivNy) * (VarDivNx + VarDivNy) / (VarDivNx * VarDivNx / (Nx - 1) + VarDivNy * VarDivNy / (Ny - 1));
                    break;
            }
            // A Welch denominator of zero, or other degenerate input, produces NaN or infinity,
            // which is returned as SQL NULL.
            if (double.IsNaN(tvalue) || double.IsInfinity(tvalue)) return SqlDouble.Null;
            return new SqlDouble(tvalue);
        }
    }

    /// <summary>
    /// Raw z statistic with the same test-value and sigma rules as ZTest, but without tails.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    public struct ZStat
    {
        private Int64 N;
        private double Ex;
        private double M2;
        private double xt;
        private double _sigma;

        public void Init()
        {
            N = 0;
            Ex = M2 = 0;
            xt = _sigma = 0;
        }

        public void Accumulate(SqlDouble data, SqlDouble x, SqlDouble sigma)
        {
            if (x.IsNull) throw new ArgumentException("ZStat: test value cannot be null");
            if (N == 0) xt = (double)x;
            else if (xt != (double)x) throw new ArgumentException(String.Format("ZStat: test value must be constant (got both {0:G} and {1:G}).", xt, (double)x));

            if (!sigma.IsNull && sigma.Value <= 0) throw new ArgumentException(String.Format("ZStat: sigma - if supplied - must be > 0 (got {0:G}).", sigma.Value));
            if (_sigma == 0 && !sigma.IsNull) _sigma = (double)sigma;
            else if (!sigma.IsNull && _sigma != (double)sigma) throw new ArgumentException(String.Format("ZStat: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, (double)sigma));
            if (data.IsNull) return;

            N++;
            double delta = (double)data - Ex; Ex += delta / N; M2 += delta * ((double)data - Ex);
        }

        public void Merge(ZStat Group)
        {
            if (N == 0)
            {
                xt = Group.xt;
                _sigma = Group._sigma;
            }
            else if (Group.N > 0 && xt != Group.xt) throw new ArgumentException(String.Format("ZStat: test value must be constant (got both {0:G} and {1:G}).", xt, Group.xt));
            if (Group._sigma != 0 && _sigma != Group._sigma) throw new ArgumentException(String.Format("ZStat: sigma - if supplied - must be constant (got both {0:G} and {1:G}).", _sigma, Group._sigma));
            Constants.merge_variance(ref N, ref Ex, ref M2, Group.N, Group.Ex, Group.M2);
        }

        public SqlDouble Terminate()
        {
            if (N < 2) return SqlDouble.Null;

            // the ztest tstatistic is (sampleaverage using nsample) / (sigma / sqrt(nsample)) where sigma is parameter supplied or samplesd if not
            if (_sigma == 0)
            {
                double SD = M2 / (N - 1);
                _sigma = Math.Sqrt(SD);
            }
            double sdover = _sigma / Math.Sqrt(N);
            double xtx = (Ex - xt) / sdover;
            // Unlike TStat, this result is returned even when it is infinite or NaN, for example
            // for a sample with zero spread and no supplied sigma.
            return new SqlDouble(xtx);
        }
    }
#pragma warning restore 660,661

}
