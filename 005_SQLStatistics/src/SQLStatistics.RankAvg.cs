/*
 * Ranks one constant value among a column's values, giving tied values the mean of the ranks they
 * span. Each row supplies the value to rank, a column value and an ascending flag. Any null
 * throws, and the value and flag must stay the same. Accumulate and Merge only count column values
 * on either side of the value or equal to it, and Terminate turns those counts into a rank.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct RankAvg
{
    private Int64 above;
    private Int64 below;
    private Int64 same;
    private double rankee;
    private bool asc;

    public void Init()
    {
        above = 0;
        below = 0;
        same = 0;
        // NaN marks that no row has been seen yet. The empty-count checks in Accumulate and Merge
        // keep it from being compared, since NaN never equals itself.
        rankee = Double.NaN;
        asc = false;
    }

    public void Accumulate(tuple_3 DDValue)
    {
        SqlDouble x = Tuples.GetDouble(DDValue.v1);
        SqlDouble xi = Tuples.GetDouble(DDValue.v2);
        SqlBoolean z = Tuples.GetBoolean(DDValue.v3);

        if (x.IsNull || xi.IsNull || z.IsNull)
        {
            throw (new Exception("RankAvg: Null value encountered - all values must be non-null"));
        }
        else if (above + below + same == 0)
        {
            // first item
            rankee = x.Value;
            asc = z.Value;
        }
        // check it's as expected on subsequent records
        else if (rankee != x)
        {
            throw new ArgumentException(string.Format("RankAvg: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, x.Value));
        }
        else if (asc != z)
        {
            throw new ArgumentException(string.Format("RankAvg: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", asc, z.Value));
        }

        // accumulate
        if ((!asc && xi.Value > rankee) || (asc && xi < rankee))
        {
            // With asc false, this counts values greater than the rankee and the next branch
            // counts smaller ones. With asc true the two roles swap.
            below++;
        }
        else if ((asc && xi.Value > rankee) || (!asc && xi < rankee))
        {
            above++;
        }
        else
        {
            same++;
        }
    }

    public void Merge(RankAvg Group)
    {
        // A side with no rows takes the other side's value and flag. The consistency check
        // therefore runs only when both sides have counted rows.
        if (above + below + same == 0)
        {
            rankee = Group.rankee;
            asc = Group.asc;
        }
        else if (Group.above + Group.below + Group.same > 0)
        {
            // check they're consistent
            if (rankee != Group.rankee)
            {
                throw new ArgumentException(string.Format("RankAvg: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, Group.rankee));
            }
            else if (asc != Group.asc)
            {
                throw new ArgumentException(string.Format("RankAvg: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", asc, Group.asc));
            }
        }

        above += Group.above;
        below += Group.below;
        same += Group.same;
    }

    public SqlDouble Terminate()
    {
        if (above + below + same == 0)
        {
            return (SqlDouble.Null);
        }
        else if (same == 0)
        {
            // A rank exists only if the value to rank itself appears among the column values.
            throw new Exception(string.Format("RankAvg: the value to rank {0:G} was not found in the list of values supplied", rankee));
        }

        // Example: values 9, 7, 7, 5 ranking 7 descending give below 1 and same 2, so 1 + 1 + (2 - 1)/2
        // = 2.5. That is the mean of ranks 2 and 3; keep both
        // branches on the same tie rule.
        double r = (asc) ? above + 1 + (same - 1) / 2.0 : below + 1 + (same - 1) / 2.0;
        
        // Dividing by 2.0 keeps the half for an even number of ties. Dividing the Int64 by 2 would
        // truncate it.
        return (new SqlDouble(r));
    }

};

}
