/*
 * Range of the non-null values: tracks the running maximum and minimum, and Merge keeps the wider
 * of the two bounds.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
	/// <summary>
	/// Calculate the range (largest minus smallest) of all non-null values.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
	public struct Range {

		private double upper;
		private double lower;
		private bool m_null;

        public void Init() {
			// Starting at the opposite infinities lets the first value replace both bounds. A
			// merged empty group changes nothing, because its infinite bounds never win a
			// comparison.
			this.upper = double.NegativeInfinity;
			this.lower = double.PositiveInfinity;
			this.m_null = true;
		}

		public void Accumulate(SqlDouble value) {
			if (!value.IsNull){
				if (value.Value > upper){
					this.upper = value.Value;
				}
				if (value.Value < lower){
					this.lower = value.Value;
				}
				this.m_null = false;
			}
		}

		public void Merge(Range Group) {
			if (!Group.m_null){
				m_null = false;
			}
			if (Group.upper > this.upper){
				this.upper = Group.upper;
			}
			if (Group.lower < this.lower){
				this.lower = Group.lower;
			}
		}

		public SqlDouble Terminate() {
			// Without this guard, an all-null group would return negative infinity minus positive
			// infinity, which is negative infinity.
			if (this.m_null){
				return SqlDouble.Null;
			}
			return new SqlDouble(this.upper - this.lower);
		}
	}

}
