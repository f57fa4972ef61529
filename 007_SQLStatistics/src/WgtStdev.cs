/*
 * Weighted sample standard deviation. Accumulate updates a running weighted mean and S, the
 * weighted sum of squared deviations, in one pass, and V2 sums the squared weights. Terminate
 * scales S by V1 / (V1² − V2), where V1 is the weight sum, and takes the square root.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics {
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct WgtStdev {

        private double mean;
        private double sumweight;
		private double V2;
		private double S;
		private bool m_null;

        public void Init() {
            this.mean = 0;
            this.sumweight = 0;
            this.S = 0;
			this.V2 = 0;
            this.m_null = true;
		}

		public void Accumulate(SqlDouble Value, SqlDouble Weight) {

			// sample = pop - 1

			if (Value.IsNull || Weight.IsNull) throw new Exception("WgtStdev: null value encountered - all weights and values must be non-null");

			double new_sumweight = this.sumweight + Weight.Value;
			double delta = Value.Value - this.mean;
			// A zero weight leaves the mean unchanged instead of risking 0/0 when the weight sum
			// is still 0.
			double R = Weight.Value == 0 ? 0 : delta * Weight.Value / new_sumweight;

			// The old weight sum is used here, before it is replaced below, which is what the
			// update needs.
			this.S = this.S + this.sumweight * delta * R;
			this.mean = this.mean + R;

			this.sumweight = new_sumweight;
			this.m_null = false;
			this.V2 += Weight.Value * Weight.Value;

		}

		/// <summary>
		/// Same update as Accumulate with the whole group treated as one value at its mean.
		/// </summary>
		public void Merge(WgtStdev Group) {
			if (!Group.m_null){
				this.m_null = false;
			}
			double new_sumweight = this.sumweight + Group.sumweight;
			double delta = Group.mean - this.mean;
			double R = Group.sumweight == 0 ? 0 : delta * Group.sumweight / new_sumweight;

			this.S = this.S + Group.S + this.sumweight * delta * R;
			this.mean = this.mean + R;

			this.sumweight = new_sumweight;
			this.V2 += Group.V2;
		}

		public SqlDouble Terminate() {
			if (this.m_null){
				return SqlDouble.Null;
			}
			double stdev;
			// Example, values 1 and 3 with weight 1 each: S = 2, V1 = 2 and V2 = 2, so 2/(4−2) × 2
			// = 2 and the result is sqrt(2). A single unit-weight row leaves S at 0 and returns 0
			// here, before V1² − V2 = 0 is used as a divisor.
			if (this.S == 0){
				stdev = 0;
			} else {
				// Because we can't return NaN from a UDF
				if (this.sumweight == 0){
					if (this.S < 0){
						stdev = double.MinValue;
					} else {
						stdev = double.MaxValue;
					}
				} else {
					double V2_div_V1_2 = this.sumweight / ((this.sumweight * this.sumweight) - (this.V2));
					stdev = Math.Sqrt(V2_div_V1_2 * this.S);
				}
			}
			return new SqlDouble(stdev);
		}
	}
}
