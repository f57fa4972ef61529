/*
 * Returns the N-th largest non-null value in a group, with N passed on every row and required to
 * stay the same. The list keeps the k largest values seen so far: Accumulate checks N and calls
 * add, Merge replays the other side's list through add, and Terminate reads index 0. Write and
 * Read carry k and the list between partial aggregations, so their field order must match.
 */
using System;
using System.IO;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;

namespace SQLStatistics {

    [Serializable]
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize=-1)]
    public struct Large : IBinarySerialize {

        /// <summary>
        /// Holds at most k values. It is unordered until it first reaches k, then kept ascending,
        /// so index 0 is the smallest of the k largest.
        /// </summary>
        private List<double> theNumbers;
        private int k;

        public void Init() {
            this.theNumbers = new List<double>();
            this.k = 0;
        }

        public void Accumulate(SqlInt32 N, SqlDouble x) {

            // A null x returns before N is checked, so N is never validated on such rows.
            if (x.IsNull){
                return;
            }

            if (N.IsNull) {
                throw new ArgumentException("Large: N must be non-null");
            }

            if (N.Value <= 0) {
				throw new ArgumentException(String.Format("Large: N must be > 0 (got {0:G}).", N.Value));
			}
            if (this.theNumbers.Count > 0 && N.Value != this.k) {
				throw new ArgumentException(String.Format("Large: N must be constant (changed from {0:G} to {1:G}).", this.k, N.Value));
			}
			
			// k is taken only from the first non-null row; later rows are compared with it by the
			// check above.
			if (this.theNumbers.Count == 0){
            	if (N.Value > Constants.maxterms){
					throw new Exception(String.Format("Large: maximum value of N as configured is {0:#,###} (got {1:#,###}).", Constants.maxterms, N.Value));
				}
				this.k = N.Value;
			}

            add(x.Value);

        }

        private void add(double d) {

            bool last;
            int index;
            // Example, k = 3 with inputs 5, 1, 9, 7: the list goes [5], [5,1], then 9 fills it and
            // the sort gives [1,5,9]. 7 beats 1, is inserted before 9 to give [1,5,7,9], and
            // removing index 0 leaves [5,7,9], so Terminate returns 5.
            last = (theNumbers.Count == k - 1);
            if (theNumbers.Count < k) {
                theNumbers.Add(d);
                if (last) {
                    theNumbers.Sort();
                }
            } else {
                if (d > theNumbers[0]) {
                    // Inserting before the first strictly larger element keeps the list ascending.
                    index = theNumbers.FindIndex(delegate(double p) { return p > d; });
                    if (index < 0) {
                        theNumbers.Add(d);
                    } else {
                        theNumbers.Insert(index, d);
                    }
                    theNumbers.RemoveAt(0);
                }
            }

        }

        public void Merge(Large Group) {

            if (this.theNumbers.Count > 0 && Group.theNumbers.Count > 0 && this.k != Group.k) {
                throw new Exception(String.Format("Large: N must be constant (changed from {0:#,###} to {1:#,###}).", this.k, Group.k));
            }
            // An empty side takes k from the other.
            if (this.theNumbers.Count == 0) this.k = Group.k;

            foreach (double d in Group.theNumbers) {
                add(d);
            }

        }

        public SqlDouble Terminate() {

            // return null if no data provided
            if (this.theNumbers.Count == 0) return SqlDouble.Null;
            // With fewer than k values the list was never sorted, so index 0 would not be the
            // answer.
            if (this.theNumbers.Count < this.k) {
                throw new Exception(String.Format("Large: {0:#,###}{1:G} largest value was requested but only {2:#,###} rows were supplied.", this.k, Constants.comparative(this.k), this.theNumbers.Count));
            }

            return (SqlDouble)(double)this.theNumbers[0];
        }

        #region IBinarySerialize Members

        public void Write(BinaryWriter w) {
            w.Write(this.k);
            w.Write(this.theNumbers.Count);
            foreach (double d in this.theNumbers) {
                w.Write(d);
            }
        }

        /// <summary>
        /// Builds a new list and reads the fields in the order Write wrote them.
        /// </summary>
        public void Read(BinaryReader r) {
            this.theNumbers = new List<double>();
            this.k = r.ReadInt32();
            int n = r.ReadInt32();
            for (int i = 0; i < n; i = i + 1) {
                this.theNumbers.Add(r.ReadDouble());
            }
        }

        #endregion
    }
}
