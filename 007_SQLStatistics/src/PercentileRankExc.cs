using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SQLStatistics
{
    /// <summary>
    /// Fixed-size counters and neighbours only, so Native format needs no custom serialization.
    /// </summary>
    [Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Format.Native)]
    public struct PercentileRankExc
    {
        // bins
        private long above;
        private long below;
        private long same;

        // Parameters
        private double rankee;
        private double inferior;
        private double superior;

        // Initialize the app
        public void Init()
        {
            above = 0;
            below = 0;
            same = 0;
            inferior = Double.MinValue;
            superior = Double.MaxValue;
        }

        // Accumulate the numbers
        public void Accumulate( SqlDouble data, SqlDouble x)
        {
            if (data.IsNull || x.IsNull)
            {
                throw new Exception("PercentileRankExc: Null value encountered - all values must be non-null");
            }

            // Record the comparison value into the aggregate variable if not already set
            if (above + below + same == 0)
            {
                rankee = x.Value;
            }
            // Check that the comparison value has not changed
            else if (rankee != x.Value)
            {
                throw new ArgumentException(string.Format("PercentileRankExc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, x.Value));
            }

            // Keep track of the ranking during the accumulation
            if (data < rankee)
            {
                below++;
                if (data > inferior)
                {
                    inferior = data.Value;
                }
            }
            else if (data > rankee)
            {
                above++;
                if (data < superior)
                {
                    superior = data.Value;
                }
            }
            else
            {
                same++;
            }
        }

        // Merge this group to another
        public void Merge(PercentileRankExc Group)
        {
            // Chack the merge values if need be
            if (above + below + same == 0)
            {
                rankee = Group.rankee;
            }
            else if (Group.above + Group.below + Group.same > 0 && rankee != Group.rankee)
            {
                throw new ArgumentException(string.Format("PercentileRank: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, Group.rankee));
            }

            // merge in the bins
            above += Group.above;
            below += Group.below;
            same += Group.same;

            // merge in the extremities
            if (Group.superior < superior)
            {
                superior = Group.superior;
            }
            if (Group.inferior > inferior)
            {
                inferior = Group.inferior;
            }
        }

        // Terminate() and return result
        public SqlDouble Terminate()
        {
            // return null if no data provided
            if (above + below + same == 0)
            {
                return SqlDouble.Null;
            }

            // A value in the data stands at position below + 1; one between two values is placed
            // from the position of its lower neighbour, below.
            double numerator = (same == 0) ? below : below + 1;
            // Exclusive rank divides by n+1. With data 1, 2, 4, 5 and rankee 3: (2 + 0.5)/5 = 0.5.
            double denominator = (above + below + same + 1);

            // Now correct for fractional placement
            if (same == 0 && below > 0)
            {
                // When rankee is below every value, inferior is still Double.MinValue and the rank
                // stays 0. When rankee is above every value, superior is Double.MaxValue and the
                // fraction is near zero.
                numerator += (rankee - inferior) / (superior - inferior);
            }

            // return the rank as a fraction
            return new SqlDouble(numerator / denominator);
        }
    }
}
