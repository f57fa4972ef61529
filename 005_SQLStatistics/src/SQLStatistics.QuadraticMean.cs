/*
 * Returns the root mean square of the non-null values, the square root of summed squares over
 * their count. For example, 3 and 4 give √12.5 ≈ 3.54, and no values give null.
 */
using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct QuadraticMean
{		  
	private double total;
	private long count;
	
    public void Init()
    {
        total = 0;
		count = 0;
    }

    public void Accumulate(SqlDouble value)
    {
		if (!value.IsNull) 
		{
			total += (value.Value * value.Value);
			count++;
		} 
	}

    public void Merge(QuadraticMean Group)
    {
		total += Group.total;
		count += Group.count;
    }

   public SqlDouble Terminate()
    {
		if (count == 0) 
		{
			return SqlDouble.Null;
		}
		
		if (total == 0)
		{
			return new SqlDouble(0);
		}
		
		return new SqlDouble(Math.Sqrt(total / count));
	}
};

}
