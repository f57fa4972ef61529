/*
 * Gives the exclusive percentile rank of one constant value among a column's values. The second
 * argument is the value to rank, the first is each column value, and any null throws. Rows are
 * tallied as below, above or equal to the value, and the nearest value on each side is kept.
 * Terminate divides a rank by the count plus one, interpolating between the neighbours when no
 * value is equal.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct PercentileRankExc
{
    private Int64 above;
    private Int64 below;
    private Int64 same;
    private double rankee;
    private double inferior;
    private double superior;

    public void Init()
    {
        above = 0;
        below = 0;
        same = 0;
        // These sentinels let the first value found below or above replace them. They also let
        // Merge take the max and min without a special case for an empty group.
        inferior = double.MinValue;
        superior = double.MaxValue;
    }

    public void Accumulate(tuple_2 DDValue)
    {
        SqlDouble xi = Tuples.GetDouble(DDValue.v1);
        SqlDouble x = Tuples.GetDouble(DDValue.v2);

        if (xi.IsNull || x.IsNull)
        {
            throw (new Exception("PercentileRankExc: Null value encountered - all values must be non-null"));
        }
        else if (above + below + same == 0)
        {
            // first item
            rankee = x.Value;
        }
        // check it's as expected on subsequent records
        else if (rankee != x)
        {
            throw new ArgumentException(string.Format("PercentileRankExc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, x.Value));
        }

        // accumulate
        if (xi < rankee)
        {
            below++;
            if (xi > inferior)
            {
                inferior = xi.Value;
            }
        }
        else if (xi > rankee)
        {
            above++;
            if (xi < superior)
            {
                superior = xi.Value;
            }
        }
        else
        {
            same++;
        }
    }

    public void Merge(PercentileRankExc Group)
    {
        // An empty side takes the other side's rankee, so the check below compares only two groups
        // that each counted rows.
        if (above + below + same == 0)
        {
            rankee = Group.rankee;
        }
        else if (Group.above + Group.below + Group.same > 0)
        {
            // check they're consistent
            if (rankee != Group.rankee)
            {
                throw new ArgumentException(string.Format("PercentileRank: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, Group.rankee));
            }
        }

        above += Group.above;
        below += Group.below;
        same += Group.same;
        if (Group.superior < superior)
        {
            superior = Group.superior;
        }
        if (Group.inferior > inferior)
        {
            inferior = Group.inferior;
        }
    }

    public SqlDouble Terminate()
    {
        if (above + below + same == 0)
        {
            return (SqlDouble.Null);
        }

        double r = below;
        double n = above + below + same + 1;
        if (same == 0 && below > 0)
        {
            // Example: 10, 20, 30, 40 ranking 25 give below 2, inferior 20 and superior 30, so r =
            // 2.5, n = 5 and the result is 0.5. Ranking 20 among 10, 20, 30 gives 1 / 4 = 0.25.
            r += (rankee - inferior) / (superior - inferior);
        }

        return (new SqlDouble(r / n));
    }

};

}
