/*
 * Root mean square of the non-null values: Accumulate and Merge add up squares and counts, and
 * Terminate returns the square root of their ratio. For example, 3 and 4 give a total of 25 and a
 * count of 2, so the result is sqrt(12.5), about 3.536.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// Calculate the quadratic mean (root mean square) of all non-null values.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct QuadraticMean {

		private double total;
		private long count;

        public void Init() {
			this.total = 0;
			this.count = 0;
		}

		public void Accumulate(SqlDouble value) {
			if (!value.IsNull){
			    total += value.Value * value.Value;
				count++;
			}
		}

		public void Merge(QuadraticMean Group) {
			total += Group.total;
			count += Group.count;
		}

		public SqlDouble Terminate() {
			// No non-null rows yields SQL NULL rather than dividing by zero.
			if (count == 0){
				return SqlDouble.Null;
			}
			if (total == 0){
				return new SqlDouble(0);
			} else {
				return new SqlDouble(Math.Sqrt(total / count));
			}
		}
	}

}
