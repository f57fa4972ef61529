using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// PRODUCT is the product of all non-null values.
	/// 
	/// Sums and products are additive when in log-space. Therefore we do all
	/// our product calculations as log-space sums, then come out of log-space at the end.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct Product {

		/// <summary>
		/// total holds the sum of log|x|, and sign flips once per negative value. Example: -2 and 3
		/// give ln 6 with sign -1, so the result is -6.
		/// </summary>
		private double total;
		private sbyte sign;
        private bool m_null;

        public void Init() {
			this.total = 0;
			this.sign = 1;
			this.m_null = true;
		}

		public void Accumulate(SqlDouble value) {
			if (!value.IsNull){
			    total += Math.Log(Math.Abs(value.Value));
				if (value.Value < 0){
					this.sign = (sbyte)(this.sign * -1);
				}
				m_null = false;
			}
		}

		/// <summary>
		/// Log sums add and signs multiply, so merged parts combine without the raw values.
		/// </summary>
		public void Merge(Product Group) {
			if (!Group.m_null){
				m_null = false;
			}
			total += Group.total;
			this.sign = (sbyte)(this.sign * Group.sign);
		}

		public SqlDouble Terminate() {
			if (this.m_null){
				return SqlDouble.Null;
			}
			return new SqlDouble(this.sign * Math.Exp(this.total));
		}
	}

}
