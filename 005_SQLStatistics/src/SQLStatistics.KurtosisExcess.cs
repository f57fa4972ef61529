/*
 * Returns the sample excess kurtosis of a column's non-null values without storing them.
 * Accumulate updates a running mean and the sums of squared, cubed and fourth-power deviations
 * (M2, M3, M4). Merge combines two partial results, and Terminate applies the small-sample
 * correction.
 */
using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct KurtosisExcess
{
	private double mu;
	private long n;
	private double M2;
	private double M3;
	private double M4;
	private bool m_null;
	
	// nice online algorithm (adapted from Mean)
    public void Init()
    {
		mu = 0;
		n = 0;
		M2 = 0;
		M3 = 0;
		M4 = 0;
		m_null = true;
	}

    public void Accumulate(SqlDouble value)
    {
		if (!value.IsNull)
		{  
			m_null = false;
			double x = value.Value;
			
			n++;
			double delta = x - mu;
			double delta_n = delta / n;
			mu += delta_n;
			// The order is M4, then M3, then M2, because each update needs the lower moments from
			// before this value. x - mu uses the mean that has just been updated.
			M4 += delta * (x - mu) * Math.Pow(delta_n,2) * (Math.Pow(n,2) - 3 * n + 3) 
				+ 6 * Math.Pow(delta_n,2) * M2 - 4 * delta_n * M3;
			M3 += delta * (x - mu) * delta_n * (n - 2) - 3 * delta_n * M2;
			M2 += delta * (x - mu);
		} 
	}

    public void Merge(KurtosisExcess Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		// An empty group adds nothing. Returning here also avoids a 0/0 in delta_n when both sides
		// are empty.
		if (Group.n == 0)
		{
			return;
		}
		double delta = Group.mu - mu;
		double delta_n = delta / (Group.n + n );
		mu += Group.n * delta_n;
		M4 += Group.M4 + Math.Pow(delta_n,3) * delta * n * Group.n * (Math.Pow(n,2) - n * Group.n + Math.Pow(Group.n,2))
		+6 * Math.Pow(delta_n,2) * (Math.Pow(n,2) * Group.M2 + Math.Pow(Group.n,2) * M2)
		+4 * delta_n * (n * Group.M3 - Group.n * M3);
		M3 += Group.M3 + Math.Pow(delta_n,2) * delta * n * Group.n * (n - Group.n) 
		+ 3 * delta_n * ( n * Group.M2 - Group.n * M2);
		M2 += Group.M2 + delta_n * delta * n * Group.n;
		// The count is added last because every formula above needs this side's count from before
		// the merge.
		n += Group.n;
    }

   public SqlDouble Terminate()
    {
		if (m_null || n < 4 || M2 == 0) 
		{
			return SqlDouble.Null;
		}
		
		// Kurtosis - adjusted redicting biased nature of large n approximation
		// Kurtosis
		double n0 = (n + 1d) * n * (n - 1d) / ((n - 2d) * (n - 3d));
		double n1 = 3 * Math.Pow((n - 1),2) / ((n - 2) * (n - 3)); 
		// Example: for 1, 2, 3, 4, M2 = 5, M4 = 10.25, n0 = 30 and n1 = 13.5, so 30 × 10.25 / 25 −
		// 13.5 = −1.2.
		double kurt = (n0 / M2) * (M4 / M2) - n1;
		
		//For kurtosis estimation using the unbiased estimator of Fisher's standard and excess G2 formula, please see: 
		// http://www.xycoon.com/errors_in_standard_error_estimation.htm
		
		return(new SqlDouble(kurt));
	}
};

}
