/*
 * Multiplies the non-null values by summing the logs of their absolute values and flipping a sign
 * for each negative one. Terminate applies exp, so 2 and −3 give −6, up to rounding.
 */
using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct Product
{
	private double total;
	private sbyte sign;
	private bool m_null;
	
    public void Init()
    {
        total = 0;
		sign = 1;
		m_null = true;
    }

    public void Accumulate(SqlDouble value)
    {
		if (!value.IsNull) 
		{
			// A zero adds negative infinity here, which exp turns into a product of 0.
			total += Math.Log(Math.Abs(value.Value));
			if (value < 0) 
			{
				sign *= Convert.ToSByte(-1);
			}
			m_null = false;			
		} 
	}

    public void Merge(Product Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		total += Group.total;
		sign *= Group.sign;
    }

   public SqlDouble Terminate()
    {
		if (m_null) 
		{
			return SqlDouble.Null;
		}

		return new SqlDouble(sign * Math.Exp(total));
	}
};

}
