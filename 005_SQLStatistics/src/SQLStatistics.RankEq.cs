/*
 * Ranks one constant value among a column's values in competition style, so tied values all share
 * the lowest rank of their group. Rows carry the value to rank, a column value and an ascending
 * flag. Nulls throw, and the value and flag must not change between rows or merged groups. Only
 * three counts are kept, so memory stays fixed however many rows arrive.
 */
using System;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct RankEq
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
        // NaN means no row yet. The first row or Merge overwrites it, and the empty checks stop it
        // from being compared.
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
            throw (new Exception("RankEq: Null value encountered - all values must be non-null"));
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
            throw new ArgumentException(string.Format("RankEq: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, x.Value));
        }
        else if (asc != z)
        {
           throw new ArgumentException(string.Format("RankEq: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", asc, z.Value));
        }

        // accumulate
        if ((!asc && xi.Value > rankee) || (asc && xi < rankee))
        {
            // This branch is reached for values greater than the rankee when asc is false, or
            // smaller when asc is true. The next branch counts the opposite side, and equal values
            // fall to same.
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

    public void Merge(RankEq Group)
    {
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
                throw new ArgumentException(string.Format("RankEq: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.", rankee, Group.rankee));
            }
            else if (asc != Group.asc)
            {
                throw new ArgumentException(string.Format("RankEq: the 'ascending' flag has changed from {0:G} to {1:G}. It should be constant.", asc, Group.asc));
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
            // The value to rank has to occur among the column values for a rank to exist.
            throw new Exception(string.Format("RankEq: the value to rank {0:G} was not found in the list of values supplied", rankee));
        }

        // Example: 9, 7, 7, 5 ranking 7 with asc false give below 1, so both sevens get 2. Ranking
        // 5 the same way would give 4.
        double r = (asc) ? above + 1 : below + 1;
        
        return (new SqlDouble(r));
    }

};

}
