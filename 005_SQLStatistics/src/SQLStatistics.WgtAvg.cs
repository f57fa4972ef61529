/*
 * Computes the weighted mean sum(x × w) / sum(w) over value–weight pairs, and a null in either
 * argument throws. Merge adds the partial sums of other groups. For example, 10 with weight 1 and
 * 20 with weight 3 give 70 / 4 = 17.5.
 */
using System;
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics

{
/* 
Reference: http://www.xycoon.com/weighted_average_w_aggregat.htm (Dec 11, 2006)
Notice that Excel's SUMPRODUCT function is similar.
 */
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct WgtAvg
{
	private double total;
	private double weight;
	private bool m_null;
	
    public void Init()
    {
		total = 0;
		weight = 0;
		m_null = true;
    }

    public void Accumulate(tuple_2 DDValue)
    {
        SqlDouble x = Tuples.GetDouble(DDValue.v1);
        SqlDouble w = Tuples.GetDouble(DDValue.v2);
	
		if (x.IsNull || w.IsNull) 
		{
			throw (new Exception("WgtAvg: null value encountered - all weights and values must be non-null"));
		}
		
		double ax = (double) x;
		double aw = (double) w;
		
		total += ax * aw;
		weight += aw;
		m_null = false;
	}

    public void Merge(WgtAvg Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		total += Group.total;
		weight += Group.weight;
    }

     public SqlDouble Terminate()
    {
		if (m_null) 
		{
			return(SqlDouble.Null);
		}
		// A zero total returns 0 whatever the weight is, which also covers 0/0.
		if (total == 0) 
		{
            // special case 0/0
            return(new SqlDouble(0));
		}
		// A nonzero total over zero weight returns the largest finite value signed like the total.
		if (weight == 0) 
		{
            if (total < 0) 
			{
                return(SqlDouble.MinValue);
            }
			else 
			{
                return(SqlDouble.MaxValue);
            }
		}
		
		return new SqlDouble(total / weight);
    }
};

}
