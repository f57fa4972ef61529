/*
 * Computes weighted variance as SQL Server user-defined aggregates, using the same one-pass update
 * as the standard deviation aggregates but returning the variance itself. WgtVarP returns S
 * divided by the total weight. WgtVar also sums squared weights and scales S by a sample
 * correction. Per-row work happens in Accumulate, and partial groups are combined in Merge with
 * the same cross-term formula, so results do not depend on how rows are split.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
namespace SQLStatistics
{
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
      Microsoft.SqlServer.Server.Format.Native)]
    public struct WgtVarP
    {
        private double mean;
        private double sumweight;
        /// <summary>
        /// Weighted sum of squared deviations from the running mean, the numerator of the variance.
        /// </summary>
        private double S;
        /// <summary>
        /// Number of rows accumulated or merged; zero means Terminate returns SQL NULL.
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
        /// Each row shifts the mean by diff times weight over the new total. For value 2 with
        /// weight 1 and then value 6 with weight 3, the first row sets mean 2 and total 1; the
        /// second has diff 4 and shift 4*3/4=3, so S becomes 1*4*3=12 and the mean becomes 5.
        /// </summary>
        public void Accumulate(SqlPair DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.FirstValue);
            SqlDouble weight = Tuples.GetDouble(DDValue.SecondValue);
            if (value.IsNull || weight.IsNull)
            {
                throw new Exception("WgtVar: null value encountered - all weights and values must be non-null");
            }
            double temp_sumweight = this.sumweight + weight.Value; // counts
            double diff = value.Value - this.mean;
            double R = weight.Value == 0 ? 0 : diff*weight.Value/temp_sumweight;
            // Uses sumweight before the update below; swapping the order would weight the term by
            // the new total.
            S = S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            count++;
        }
        /// <summary>
        /// Combining {mean 2, total 1, S 0} with {mean 6, total 3, S 0} gives diff 4, shift 3, S 12
        /// and mean 5, the same as accumulating both rows in turn.
        /// </summary>
        public void Merge(WgtVarP Group)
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
            // This comes before the zero-weight check, so rows with no spread give 0 rather than the
            // largest finite value.
            if (S == 0) { return new SqlDouble(0.0); } // note: if mean is -1,1 and S is zero, we don't catch that here.
            if (sumweight == 0)
            {
                if (S < 0)
                {
                    return SqlDouble.MinValue;
                }
                else
                {
                    return SqlDouble.MaxValue;
                }
            }
            // For the 2,6 example this is 12/4 = 3.
            return new SqlDouble(S / sumweight);
        }
    }
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
      Microsoft.SqlServer.Server.Format.Native)]
    public struct WgtVar
    {
        private double mean;
        private double sumweight;
        private double V2;
        private double S;
        /// <summary>
        /// True until any row is accumulated or a non-empty state is merged.
        /// </summary>
        private bool m_null;

        public void Init()
        {
            mean = 0;
            sumweight = 0;
            S = 0;
            V2 = 0;
            m_null = true;
        }
        public void Accumulate(SqlPair DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.FirstValue);
            SqlDouble weight = Tuples.GetDouble(DDValue.SecondValue);
            if (value.IsNull || weight.IsNull)
            {
                throw new Exception("WgtVarP: null value encountered - all weights and values must be non-null");
            }
            double temp_sumweight = this.sumweight + weight.Value; // counts
            double diff = value.Value - this.mean;
            double R = weight.Value == 0 ? 0 : diff*weight.Value/temp_sumweight;
            S = S + sumweight*diff*R;
            mean = mean + R;
            sumweight = temp_sumweight;
            m_null = false;
            // For the 2,6 example V2 ends as 1+9 = 10.
            V2 = V2 + weight.Value*weight.Value;
        }
        public void Merge(WgtVar Group)
        {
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
            // An instance that never received a row yields SQL NULL.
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
            // Sample correction: total over total squared minus the sum of squared weights. For
            // the 2,6 example c = 4/(16-10) = 2/3, so the variance is 12*2/3 = 8; with all weights
            // 1 the factor reduces to 1/(n-1).
            double c = sumweight / (sumweight*sumweight-V2);
            return new SqlDouble(c*S);
        }
    }
}
