using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

/// <summary>
/// Weighted power mean (sum w*x^p / sum w)^(1/p). p = 0 is the weighted geometric mean, computed
/// from logarithms.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct WgtPowerMean
{
	private double total;
	private double weight;
	private double power;
	private bool m_null;
	
		
    public void Init()
    {
		total = 0;
		weight = 0;
		// NaN marks a power not yet fixed; the first row sets it, so a NaN power in the data would
		// never be checked.
		power = double.NaN;
		m_null = true;		
    }

    public void Accumulate(tuple_3 DDValue)
    {
        SqlDouble x = Tuples.GetDouble(DDValue.v1);
        SqlDouble w = Tuples.GetDouble(DDValue.v2);
		SqlDouble p = Tuples.GetDouble(DDValue.v3);	

		if (x.IsNull || w.IsNull || p.IsNull)
		{
			throw (new Exception("WgtPowerMean: null value encountered - all arguments must be non-null"));
		}	
		
		// special case for first item
		if (Double.IsNaN(power)) 
		{	
			power = p.Value;
		} 
		
		// check WgtPowerMean is the same for all NonNull values
		else if (power != p.Value) 
		{
			throw new ArgumentException(string.Format("WgtPowerMean: Power must be constant (got {0:G} and {1:G}).", power, p.Value));
		}
		
		if (power != 0) 
		{
			// Example: p = 2, x = 3, w = 2 adds 18.
			total += (Math.Pow(x.Value, power) * w.Value);
		}
		else 
		{
			// if power == 0 then do the geometric mean
			total += (Math.Log(x.Value) * w.Value);
		}
		
		weight += w.Value;
		m_null = false;
	}

    public void Merge(WgtPowerMean Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		// An empty side keeps NaN, so it takes the other's power and skips the constancy check.
		if (Double.IsNaN(power))
		{
			power = Group.power;
		} 
		else if (!Double.IsNaN(Group.power) && power != Group.power)
		{
			throw new ArgumentException(string.Format("WgtPowerMean: Power must be constant (got {0:G} and {1:G}).", power, Group.power));	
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
		// A zero total returns 0 before the power is undone, except with p = 0 and a nonzero weight,
		// where the log sum of zero goes on to exp and gives 1.
		if (total == 0 && (power != 0 || weight == 0)) 
		{
            // special case 0/0
            return(new SqlDouble(0));
		}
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
		
		// weighted mean
		if (power != 0)	
		{
			// Example: total 18 and weight 2 with p = 2 give sqrt(9) = 3.
			return new SqlDouble(Math.Pow(total / weight ,(1 / power)));
		}	
		else 
		{
			return new SqlDouble(Math.Exp(total / weight ));
		}
    }
};

}
