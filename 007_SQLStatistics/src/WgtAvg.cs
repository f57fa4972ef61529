using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// Computes sum(v·w) / sum(w). A null in either value or weight fails the whole aggregate
	/// rather than skipping the row.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct WgtAvg {

		private double total;
		private double weight;
		private bool m_null;

        public void Init() {
			this.total = 0;
			this.weight = 0;
			this.m_null = true;
		}

		public void Accumulate(SqlDouble Value, SqlDouble Weight) {
			if (Value.IsNull || Weight.IsNull) throw new Exception("WgtAvg: null value encountered - all weights and values must be non-null");

			double v = Value.Value;
			double w = Weight.Value;
			this.total += (v * w);
			this.weight += w;
            this.m_null = false;
		}

		public void Merge(WgtAvg Group) {
            if (!Group.m_null){
                this.m_null = false;
            }
			this.total += Group.total;
			this.weight += Group.weight;
		}

		public SqlDouble Terminate() {
            if (this.m_null){
                return SqlDouble.Null;
            }
			// A zero total returns 0 even when the weight is also 0. A zero weight with a nonzero
			// total returns the largest finite value of the total's sign.
			if (this.total == 0){
				return new SqlDouble(0);
			} else if (this.weight == 0){
				// Because we can't return NaN from a UDF
				if (this.total < 0){
					return SqlDouble.MinValue;
				} else {
					return SqlDouble.MaxValue;
				}
			} else {
				return new SqlDouble(this.total / this.weight);
			}
		}
	}
}
