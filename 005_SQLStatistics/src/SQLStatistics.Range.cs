/*
 * Returns the largest minus the smallest non-null value, or null if there is none. For 3, 8, 5 it
 * gives 5.
 */
using System;
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct Range
{		  
	private double upper;
	private double lower;
	private bool m_null;

    public void Init()
    {
        // Infinite start bounds let the first value replace both, and they keep an empty group
        // from winning in Merge.
        upper = double.NegativeInfinity;
		lower = double.PositiveInfinity;
		m_null = true;
    }

    public void Accumulate(SqlDouble value)
    {
		if (!value.IsNull) 
		{
			if (value.Value > upper)
			{
				upper = value.Value;
			}
			
			if (value < lower)
			{
				lower = value.Value;
			}
			m_null = false;
		} 
	}



    public void Merge(Range Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		if (Group.upper > upper)
		{
			upper = Group.upper;
		}
		
		if (Group.lower < lower)
		{
			lower = Group.lower;
		}
    }

   public SqlDouble Terminate()
    {
		if (m_null) 
		{
			return SqlDouble.Null;
		}
		
		return new SqlDouble(upper - lower);
	}
};

}
