using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// Calculate the skewness of distribution of a set of sample
	/// 
	/// Formulae and algorithms taken from: http://en.wikipedia.org/wiki/Skewness
	/// 
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct Skewness {

		/// <summary>
		/// mu is the running mean; M2 and M3 are the sums of the 2nd and 3rd powers of deviations
		/// from it.
		/// </summary>
		private double mu;
		private long n;
		private double M2;
		private double M3;
		private bool m_null;

        public void Init() {
			this.mu = 0;
			this.n = 0;
			this.M2 = 0;
			this.M3 = 0;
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
				// M3 must be updated before M2 because it uses the old M2.
				M3 += delta0 * (x - mu) * delta * (n - 2) - 3 * delta * M2;
				M2 += delta0 * (x - mu);
				   
			}
		}

		public void Merge(Skewness Group) {
			if (!Group.m_null){
				m_null = false;
			}

			if (Group.n == 0){
				return;
			}

            // Combines two partial moment sets by their mean gap, weighted by both counts.
            double deltaMu = Group.mu - this.mu;
            double deltaMu_div_new_n = deltaMu / (Group.n + n);

            mu += Group.n * deltaMu_div_new_n;
            M3 += Group.M3 + (deltaMu_div_new_n * deltaMu_div_new_n * deltaMu * n * Group.n * (n - Group.n)) + 3 * deltaMu_div_new_n * (n * Group.M2 - Group.n * M2);
            M2 += Group.M2 + (deltaMu_div_new_n * deltaMu * n * Group.n);
            n += Group.n;
		}

		public SqlDouble Terminate() {
			if (this.m_null || n < 3 || M2 == 0){
				return SqlDouble.Null;
			}
			double SD = Math.Sqrt(M2);
			// Gives the sample-adjusted skew sqrt(n(n-1))/(n-2) * g1, where g1 =
			// sqrt(n)·M3/M2^1.5.
			double skew = (Math.Sqrt(n) * M3) / Math.Pow(SD, 3);
			skew *= Math.Sqrt(n * (n - 1)) / (n-2);
			return new SqlDouble(skew);
		}
	}
}
