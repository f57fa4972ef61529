/*
 * Weighted population standard deviation: uses the same one-pass update of the weighted mean and S
 * as the sample version, but Terminate returns sqrt(S / weight sum). count tracks rows so that an
 * empty group returns NULL.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics {
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct WgtStdevP {

        private double mean;
        private double sumweight;
		private double S;
		private long count;

        public void Init() {
            this.mean = 0;
            this.sumweight = 0;
            this.S = 0;
            this.count = 0;
		}

		public void Accumulate(SqlDouble Value, SqlDouble Weight) {

			// sample = pop - 1

			if (Value.IsNull || Weight.IsNull) throw new Exception("WgtStdevP: null value encountered - all weights and values must be non-null");

			double new_sumweight = this.sumweight + Weight.Value;
			double delta = Value.Value - this.mean;
			// A zero weight adds nothing to the mean and avoids 0/0 when the weight sum is still
			// 0.
			double R = Weight.Value == 0 ? 0 : delta * Weight.Value / new_sumweight;

			this.S = this.S + this.sumweight * delta * R;
			this.mean = this.mean + R;

			this.sumweight = new_sumweight;
			this.count++;

		}

		/// <summary>
		/// Same update as Accumulate with the whole group treated as one value at its mean.
		/// </summary>
		public void Merge(WgtStdevP Group) {
			double new_sumweight = this.sumweight + Group.sumweight;
			double delta = Group.mean - this.mean;
			double R = Group.sumweight == 0 ? 0 : delta * Group.sumweight / new_sumweight;

			this.S = this.S + Group.S + this.sumweight * delta * R;
			this.mean = this.mean + R;

			this.sumweight = new_sumweight;
			this.count = this.count + Group.count;
		}

		public SqlDouble Terminate() {
			if (this.count == 0){
				return SqlDouble.Null;
			}
			double stdev;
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
					// Example, values 1 and 3 with weight 1 each: S = 2 and the weight sum is 2,
					// so the result is sqrt(1) = 1.
					stdev = Math.Sqrt(this.S / this.sumweight);
				}
			}
			return new SqlDouble(stdev);
		}
	}
}
