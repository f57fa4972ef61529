using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics {
	/// <summary>
	/// Calculate the rank of an item in a list of values
	/// 
	/// The input can be sorted into the specified order, or not. If not, and in the case where the
	/// item is not found, the ranks are not calculated, and an error is thrown. Where the item is
	/// duplicated, the lower score is returned.
	/// 
	/// e.g. 
	/// 1st throw: select ScalarRankEq(total_cost, cost, 0) from sales
	/// 2nd throw: select ScalarRankEq(total_cost, cost, 1) from sales
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct RankEq {
		/// <summary>
		/// above, below and same count rows ranked ahead of, behind and equal to rankee; their sum
		/// is the number of rows seen, and zero marks a fresh state.
		/// </summary>
		private long above, below, same;
		private double rankee;
		private bool asc;

		public void Init (){
			this.above = 0; this.below = 0; this.same = 0; this.rankee = Double.NaN; this.asc = false;
		}

		public void Accumulate (SqlDouble x, SqlDouble data, SqlBoolean ascending){
			if (x.IsNull || data.IsNull || ascending.IsNull) throw new Exception("RankEq: Null value encountered - all values must be non-null");

			// The first row fixes the value to rank and the direction; later rows must repeat them
			// exactly or the call fails.
			if (this.above + this.below + this.same == 0){
				this.rankee = x.Value;
				this.asc = ascending.Value;
			} else {
				if ((SqlBoolean)(this.rankee != x.Value)) throw new ArgumentException(String.Format("RankEq: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", this.rankee, x.Value));
				if ((SqlBoolean)(this.asc != ascending.Value)) throw new ArgumentException(String.Format("RankEq: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", this.asc, ascending.Value));
			}

			// In descending order, larger values rank ahead; in ascending order, smaller ones do.
			// The SqlDouble comparison is negated so only true equality falls through to the same
			// count.
			if ((SqlBoolean)(
				(!asc) && (data.Value > this.rankee) 
				|| ((asc) && (!(data >= this.rankee)))
				)) {
				this.above++;
			} else if ((SqlBoolean)(
				(asc) && (data.Value > this.rankee) 
				|| ((!asc) && (!(data >= this.rankee)))
				)) {
				this.below++;
			} else {
				this.same++;
			}
		}

		/// <summary>
		/// An empty side takes the other side's rankee and direction; two non-empty sides must
		/// agree on both before the counts are added.
		/// </summary>
		public void Merge(RankEq Group){
			if (this.above + this.below + this.same == 0){
				this.rankee = Group.rankee;
				this.asc = Group.asc;
			} else {
				if (Group.above + Group.below + Group.same > 0){
					if ((SqlBoolean)(this.rankee != Group.rankee)) throw new ArgumentException(String.Format("RankEq: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", this.rankee, Group.rankee));
					if ((SqlBoolean)(this.asc != Group.asc)) throw new ArgumentException(String.Format("RankEq: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", this.asc, Group.asc));
				}
			}

			this.above = this.above + Group.above;
			this.below = this.below + Group.below;
			this.same = this.same + Group.same;
		}

		public SqlDouble Terminate(){
			if (above + below + same == 0) return SqlDouble.Null;
			// Zero matches means the value was not in the list, so no rank exists.
			if (this.same == 0) throw new Exception(String.Format("RankEq: the value to rank {0:G} was not found in the list of values supplied", this.rankee));

			// Ties take the best position. Example: ascending, 3 smaller values and 2 equal ones
			// gives rank 4.
			double rv = ((double)above) + 1;
			return new SqlDouble(rv);
		}


	}
}
