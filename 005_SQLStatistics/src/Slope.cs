using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Runtime.InteropServices;

namespace SQLStatistics
{
    /// <summary>
    /// Native format has the server copy these value fields directly between partial aggregations,
    /// so any field added here must be a blittable value type.
    /// </summary>
    [SqlUserDefinedAggregate(Format.Native)]
    [StructLayout(LayoutKind.Sequential)]
    public struct Slope
    {
        private double Ex, Ey, C, M2x;
        private Int64 N;

        public void Init()
        {
            Ex = 0.0;
            Ey = 0.0;
            C = 0.0;
            M2x = 0.0;
            N = 0L;
        }

        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble x = Tuples.GetDouble(DDValue.v1);
            SqlDouble y = Tuples.GetDouble(DDValue.v2);

            // All terms must be non-null
            if (x.IsNull || y.IsNull)
            {
                throw new System.Exception("Slope: Null value encountered - all terms must be non-null");
            }

            double xx = x.Value;
            double yy = y.Value;

            // N is raised before the divisions, so the first row sets each running mean exactly to
            // that row's value.
            ++N;

            double dx = yy - Ex;
            Ex += (dx / N);
            double dy = xx - Ey;
            Ey += (dy / N);
            C += ((xx - Ey) * dx);
            M2x += ((yy - Ex) * dx);
        }

        public void Merge(Slope Group)
        {
            // Skipping an empty group avoids a 0/0 in the cross terms below when both sides are
            // still empty.
            if (Group.N == 0L) { return; }

            double dx = Group.Ex - Ex;
            double dy = Group.Ey - Ey;

            // The cross terms use the counts and mean gaps from before the merge, so they must be
            // added before N and the means are updated.
            C += (Group.C + dx * dy * N * Group.N / (N + Group.N));
            M2x += (Group.M2x + dx * dx * N * Group.N / (N + Group.N));

            N += Group.N;
            Ex += dx * ((double)Group.N / N);
            Ey += dy * ((double)Group.N / N);
        }

        public SqlDouble Terminate()
        {
            // Returns a null If the slope is not computable - i.e. there are no rows,
            // or all input values for x are identical

            // Note that the computations are numerically stable regardless of the units
            // used for x and y

            if (N == 0 || M2x == 0.0) { return SqlDouble.Null; }

            // M2x is zero only when every value feeding it was the same, and that case already
            // returned null above.
            double slope = C / M2x;

            return new SqlDouble(slope);
        }
    }
}
