using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

/// <summary>
/// Streaming central moments up to the fourth, with the same update scheme as Skewness.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct Kurtosis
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
			// Update order M4, then M3, then M2 matters, as each uses the lower moments from
			// before this row.
			M4 += delta * (x - mu) * Math.Pow(delta_n,2) * (Math.Pow(n,2) - 3 * n + 3) 
				+ 6 * Math.Pow(delta_n,2) * M2 - 4 * delta_n * M3;
			M3 += delta * (x - mu) * delta_n * (n - 2) - 3 * delta_n * M2;
			M2 += delta * (x - mu);


		} 
	}


    public void Merge(Kurtosis Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		if (Group.n == 0)
		{
			return;
		}
		
		double delta = Group.mu - mu;
		double delta_n = delta / (Group.n + n );
		mu += Group.n * delta_n;
		// Merge keeps the same order, since M4 uses both sides' M3 and M2 before they change.
		M4 += Group.M4 + Math.Pow(delta_n,3) * delta * n * Group.n * (Math.Pow(n,2) - n * Group.n + Math.Pow(Group.n,2))
		+6 * Math.Pow(delta_n,2) * (Math.Pow(n,2) * Group.M2 + Math.Pow(Group.n,2) * M2)
		+4 * delta_n * (n * Group.M3 - Group.n * M3);
		M3 += Group.M3 + Math.Pow(delta_n,2) * delta * n * Group.n * (n - Group.n) 
		+ 3 * delta_n * ( n * Group.M2 - Group.n * M2);
		M2 += Group.M2 + delta_n * delta * n * Group.n;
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
		// The small-sample correction divides by (n-2)(n-3), so it needs four values.
		double n1 = 3 * Math.Pow((n - 1),2) / ((n - 2) * (n - 3)); 
		// Adding 3 turns the excess estimate into plain kurtosis; KurtosisExcess omits it.
		double kurt = (n0 / M2) * (M4 / M2) - n1 + 3;
		
		//For kurtosis estimation using the unbiased estimator Fisher's G2 formula, please see: 
		// http://www.xycoon.com/errors_in_standard_error_estimation.htm

		
		return(new SqlDouble(kurt));
	}
};

}
