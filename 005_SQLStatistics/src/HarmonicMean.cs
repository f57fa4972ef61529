using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    /// <summary>
    /// The sum of reciprocals is kept, so partial results merge by simple addition.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct HarmonicMean
    {
        private double total;
        private Int64 count;

        public void Init()
        {
            total = 0.0;
            count = 0L;
        }

        public void Accumulate(SqlDouble value)
        {
            // Accumulator semantics: ignore nulls

            if (!value.IsNull)
            {
                // Zero would make the reciprocal infinite, and negative values are rejected the
                // same way.
                if (value.Value <= 0.0) { throw new System.ArgumentException(string.Format("Harmonic Mean: input values must all be > 0 (got {0:G}).", value.Value)); }

                total += (1.0 / value.Value);
                ++count;
            }
        }

        public void Merge(HarmonicMean Group)
        {
            total += Group.total;
            count += Group.count;
        }

        public SqlDouble Terminate()
        {
            // Returns a null if there were no non-null values - we have to remember there might be >0 rows but these could all be null, in which case we return a null
            if (count == 0) { return SqlDouble.Null; }
            // For example, inputs 1 and 3 give 2 / (1 + 1/3) = 1.5.
            return new SqlDouble((double)count / total);
        }
    }
}
