using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    /// <summary>
    /// The mean of logs is kept as a running sum, so partial results merge by simple addition.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct GeometricMean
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
            // All inputs to gmean must be > 0, or we can't take the log

            if (!value.IsNull)
            {
                // The log of zero or a negative number is undefined, so such a row stops the
                // query.
                if (value.Value <= 0.0) { throw new System.ArgumentException(string.Format("Geometric Mean: input values must all be > 0 (got {0:G}).", value.Value)); }

                total += Math.Log(value.Value);
                ++count;
            }
        }

        public void Merge(GeometricMean Group)
        {
            total += Group.total;
            count += Group.count;
        }

        public SqlDouble Terminate()
        {
            // Returns a null if there were no non-null values - we have to remember there might be >0 rows but these could all be null, in which case we return a null
            if (count == 0) { return SqlDouble.Null; }
            // For example, inputs 2 and 8 give exp((ln 2 + ln 8) / 2) = 4.
            return new SqlDouble(Math.Exp(total / count));
        }
    }
}
