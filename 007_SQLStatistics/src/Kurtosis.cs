using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// Calculate the kurtosis of distribution of a set of sample
	/// 
	/// Formulae and algorithms taken from: http://www.elctech.com/wiki/Kurtosis and
	/// http://en.wikipedia.org/wiki/Kurtosis
	/// 
	/// Knowing the population mean μ: 
	/// Kurt[X] = E[(X - μ)**4] / (E[(X - μ)**2])**2
	/// 
	/// However, it is more usual to have to calculate kurtosis based on a sample. In that case,
	/// E[(X - μ)**4] ~ (sum((x - mean)**4)/n)
	/// V = sum((x - mean)**2)/(n - 1)   (the sample variance)
	/// 
	/// and the formula to be used is:
	/// {((n **2 - 1) / ((n - 2) * (n - 3))) * [(x - mean)**4 / V**2]} - {(3 * (n - 1)**2) / ((n - 2) * (n - 3))}
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct Kurtosis {

		/// <summary>
		/// mu is the running mean; M2, M3 and M4 are the sums of the 2nd, 3rd and 4th powers of
		/// deviations from it.
		/// </summary>
		private double mu;
		private long n;
		private double M2;
		private double M3;
		private double M4;
		private bool m_null;

        public void Init() {
			this.mu = 0;
			this.n = 0;
			this.M2 = 0;
			this.M3 = 0;
			this.M4 = 0;
			this.m_null = true;
		}

		public void Accumulate(SqlDouble value) {

			if (!value.IsNull){

                // Based on Pebay's paper Formulas for Robust, One-Pass Parallel Computation
				// of Covariances and Arbitrary-Order Statistical Moments, as consolidated on Wikipedia:
				// https://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#Higher-order_statistics

				this.m_null = false;
				double x = value.Value;

				n++;
				double delta0 = x - mu;
				double delta = delta0 / n;
				mu += delta;
				// The updates run from M4 down to M2 because each one uses the old values of the
				// lower moments.
				M4 += delta0 * (x - mu) * (delta) * (delta) * (n * n - 3 * n + 3) + 6 * delta * delta * M2 - 4 * delta * M3;
				M3 += delta0 * (x - mu) * delta * (n - 2) - 3 * delta * M2;
				M2 += delta0 * (x - mu);
				   
			}
		}

		public void Merge(Kurtosis Group) {
			if (!Group.m_null){
				m_null = false;
			}

            if (Group.n == 0){
                return;
            }
            // Combines two partial moment sets; M4 and M3 use the old M2 and M3, so M2 must be
            // updated last.
            double deltaMu = Group.mu - this.mu;
            double deltaMu_div_new_n = deltaMu / (Group.n + n);

            mu += Group.n * deltaMu_div_new_n;
            M4 += Group.M4 + (deltaMu_div_new_n * deltaMu_div_new_n * deltaMu_div_new_n * deltaMu * n * Group.n * (n * n - n * Group.n + Group.n * Group.n))
                    + 6 * deltaMu_div_new_n * deltaMu_div_new_n * (n * n * Group.M2 + Group.n * Group.n * M2)
                    + 4 * deltaMu_div_new_n * (n * Group.M3 - Group.n * M3);
            M3 += Group.M3 + (deltaMu_div_new_n * deltaMu_div_new_n * deltaMu * n * Group.n * (n - Group.n)) + 3 * deltaMu_div_new_n * (n * Group.M2 - Group.n * M2);
            M2 += Group.M2 + (deltaMu_div_new_n * deltaMu * n * Group.n);
            n += Group.n;			
		}

		public SqlDouble Terminate() {
			if (this.m_null || n < 4 || M2 == 0){
				return SqlDouble.Null;
			}
			// f1 = (n+1)n(n-1)/((n-2)(n-3)); f1·M4/M2² - f2 is the sample excess kurtosis.
			double f1 = ((n + 1d) * n * (n - 1d)) / ((n - 2d) * (n - 3d));
			double f2 = (3d * (n - 1d) * (n - 1d)) / ((n - 2d) * (n - 3d));
			double excess = (f1 / M2) * ((M4 / M2)) - f2;
			// Adding 3 turns excess kurtosis into plain kurtosis.
			return new SqlDouble(excess + 3);
		}
	}
}
