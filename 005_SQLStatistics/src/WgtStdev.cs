/*
 * Computes weighted standard deviation as SQL Server user-defined aggregates: WgtStdevP divides by
 * the total weight and WgtStdev applies a sample correction. SQL Server calls Init, then
 * Accumulate once per row with a value and its weight, Merge to fold in partial results, and
 * finally Terminate. Both structs keep a running weighted mean, the total weight and S, the
 * weighted sum of squared deviations from that mean, updated in one pass without storing rows.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
namespace SQLStatistics
{
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
      Microsoft.SqlServer.Server.Format.Native)]
    public struct WgtStdevP
    {
        private double mean;
        private double sumweight;
        private double S;
        /// <summary>
        /// Counts rows, including zero-weight ones, and is used only to tell an empty group apart.
        /// </summary>
        private Int64 count;

        public void Init()
        {
            mean = 0;
            sumweight = 0;
            S = 0;
            count = 0;
        }
        /// <summary>
        /// Moves the mean toward the row by the row weight's share of the new total, and grows S by
        /// the old total times diff times that move. For values 1 and 3 with weight 1 each, the
        /// first row gives mean 1 and S 0; the second has diff 2 and move 2*1/2=1, so S becomes
        /// 1*2*1=2 and the mean becomes 2.
        /// </summary>
        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.v1);
            SqlDouble weight = Tuples.GetDouble(DDValue.v2);
            if (value.IsNull || weight.IsNull)
            {
                // A null in either part fails the whole aggregate instead of skipping the row.
                throw new Exception("WgtStdev: null value encountered - all weights and values must be non-null");
            }
            double temp_sumweight = this.sumweight + weight.Value; // counts
            double diff = value.Value - this.mean;
            // A zero weight leaves the mean and S unchanged but still counts as a row.
            double R = weight.Value == 0 ? 0 : diff*weight.Value/temp_sumweight;
            S = S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            count++;
        }
        /// <summary>
        /// Folds in another partial state as if its rows had come here; the cross term equals own
        /// weight times Group weight times diff squared over their sum. Merging {1, weight 1} with
        /// {3, weight 1} gives mean 2 and S 2, matching the sequential result.
        /// </summary>
        public void Merge(WgtStdevP Group)
        {
            double temp_sumweight = sumweight + Group.sumweight;
            double diff = Group.mean - mean;
            double R = Group.sumweight == 0 ? 0 : diff*Group.sumweight/temp_sumweight;
            S = S + Group.S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            count = count + Group.count;
        }
        public SqlDouble Terminate()
        {
            if (count == 0) { return SqlDouble.Null; }
            if (S == 0) { return new SqlDouble(0.0); } // note: if mean is -1,1 and S is zero, we don't catch that here.
            if (sumweight == 0)
            {
                // Weights of mixed sign can leave S negative, and its sign picks the largest finite value.
                if (S < 0)
                {
                    return SqlDouble.MinValue;
                }
                else
                {
                    return SqlDouble.MaxValue;
                }
            }
            // For the 1,3 example this gives sqrt(2/2) = 1.
            return new SqlDouble(Math.Sqrt(S / sumweight));
        }
    }
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
      Microsoft.SqlServer.Server.Format.Native)]
    public struct WgtStdev
    {
        private double mean;
        private double sumweight;
        private double V2;
        private double S;
        private bool m_null;

        public void Init()
        {
            mean = 0;
            sumweight = 0;
            S = 0;
            V2 = 0;
            m_null = true;
        }
        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.v1);
            SqlDouble weight = Tuples.GetDouble(DDValue.v2);
            if (value.IsNull || weight.IsNull)
            {
                throw new Exception("WgtStdevP: null value encountered - all weights and values must be non-null");
            }
            double temp_sumweight = this.sumweight + weight.Value; // counts
            double diff = value.Value - this.mean;
            double R = weight.Value == 0 ? 0 : diff*weight.Value/temp_sumweight;
            S = S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            m_null = false;
            // Sum of squared weights, used only by the correction in Terminate.
            V2 = V2 + weight.Value*weight.Value;
        }
        public void Merge(WgtStdev Group)
        {
            // The result stays null only if neither side has seen a row.
            if (!Group.m_null)
            {
                m_null = false;
            }
            double temp_sumweight = sumweight + Group.sumweight;
            double diff = Group.mean - mean;
            double R = Group.sumweight == 0 ? 0 : diff*Group.sumweight/temp_sumweight;
            S = S + Group.S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            V2 = V2 + Group.V2;
        }
        public SqlDouble Terminate()
        {
            if (m_null) { return SqlDouble.Null; }
            if (S == 0)
            {
                return new SqlDouble(0.0); // note: if mean is -1,1 and S is zero, we don't catch that here.
            }
            else if (sumweight == 0)
            {
                if (S<0)
                {
                    return SqlDouble.MinValue;
                }
                else
                {
                    return SqlDouble.MaxValue;
                }
            }
            // With all weights 1 this factor equals 1/(n-1), the usual sample divisor. For the 1,3
            // example c = 2/(4-2) = 1, so the result is sqrt(2), about 1.414.
            double c = sumweight / (sumweight*sumweight-V2);
            return new SqlDouble(Math.Sqrt(c * S));
        }
    }
}
