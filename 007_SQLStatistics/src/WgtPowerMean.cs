/*
 * Weighted power mean: Accumulate adds weight times value raised to the power, or weight times log
 * of the value when the power is 0, and it sums the weights. Terminate divides the two sums and
 * undoes the power or the log. The power is fixed by the first row, and Merge checks that both
 * sides agree. For example, values 1 and 4 with weight 1 each give 2 at power 0 (exp of ln4/2) and
 * sqrt(8.5), about 2.915, at power 2.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics {
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
    public struct WgtPowerMean {

        private double total;
        private double weight;
        private double power;
        private bool m_null;

        public void Init() {
            this.total = 0;
            this.weight = 0;
            // NaN marks that no row has set the power yet, so Accumulate and Merge can tell an
            // empty state from a real power.
            this.power = double.NaN;
            m_null = true;
        }

        public void Accumulate(SqlDouble Value, SqlDouble Weight, SqlDouble Power) {
            if (Value.IsNull || Weight.IsNull || Power.IsNull) throw new Exception("WgtPowerMean: null value encountered - all arguments must be non-null");

            if (double.IsNaN(this.power)) {
                this.power = Power.Value;
            } else {
                if (this.power != Power.Value) throw new ArgumentException(String.Format("WgtPowerMean: Power must be constant (got {0:G} and {1:G}).", this.power, Power.Value));
            }

            if (this.power == 0) {
                this.total += Math.Log(Value.Value) * Weight.Value;
            } else {
                this.total += Math.Pow(Value.Value, this.power) * Weight.Value;
            }

            this.weight += Weight.Value;
            this.m_null = false;
        }

        public void Merge(WgtPowerMean Group) {

            if (!Group.m_null){
                this.m_null = false;
            }

            if (double.IsNaN(this.power)) {
                this.power = Group.power;
            } else {
                // An empty partial still has the NaN power, so it is merged without a comparison.
                if (!double.IsNaN(Group.power)){
                    if (this.power != Group.power) throw new ArgumentException(String.Format("WgtPowerMean: Power must be constant (got {0:G} and {1:G}).", this.power, Group.power));
                }
            }

            this.total += Group.total;
            this.weight += Group.weight;

        }

        public SqlDouble Terminate() {
            if (this.m_null){
                return SqlDouble.Null;
            }
            // A zero total returns 0, except in log mode, where it stands for a mean of 1.
            if (this.total == 0 && this.power != 0) {
                return new SqlDouble(0);
            } else if (this.weight == 0) {
                // Because we can't return NaN from a UDF
                if (this.total < 0) {
                    return SqlDouble.MinValue;
                } else {
                    return SqlDouble.MaxValue;
                }
            } else {
                if (this.power == 0) {
                    return new SqlDouble(Math.Exp(this.total / this.weight));
                } else {
                    // Raising to 1 / power undoes the power applied to each value in Accumulate.
                    return new SqlDouble(Math.Pow(this.total / this.weight, 1 / this.power));
                }
            }
        }
    }
}
