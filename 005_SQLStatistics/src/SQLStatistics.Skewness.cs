using System;		  
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;

namespace SQLStatistics
{

/// <summary>
/// Streaming central moments: mu is the running mean and M2, M3 are the sums of squared and cubed
/// deviations, updated per row without storing the rows.
/// </summary>
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.Native)
    ]
public struct Skewness
{
	private double mu;
	private long n;
	private double M2;
	private double M3;
	private bool m_null;
	
	//For skewness estimation using the adjusted Fisher-Pearson formula, please see: 
	// http://en.wikipedia.org/wiki/Skewness
	
	// nice online algorithm (adapted from Mean - see description in above link)
    public void Init()
    {
		mu = 0;
		n = 0;
		M2 = 0;
		M3 = 0;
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
			// M3 must be updated before M2 because its formula uses the previous M2.
			M3 += delta * (x - mu) * delta_n * (n - 2) - 3 * delta_n * M2;
			M2 += delta * (x - mu);
		} 
	}

    public void Merge(Skewness Group)
    {
		if (!Group.m_null) 
		{
            m_null = false;
        }
		
		// Pairwise merge of moments; M3 again uses both sides' M2 before it is changed. With an
		// empty side delta_n is 0, so the other side passes through unchanged.
		if (Group.n == 0)
		{
			return;
		}
		double delta = Group.mu - mu;
		double delta_n = delta / (Group.n + n );
		mu += Group.n * delta_n;
		M3 += Group.M3 + Math.Pow(delta_n,2) * delta * n * Group.n * (n - Group.n) + 3 * delta_n * ( n * Group.M2 - Group.n * M2);
		M2 += Group.M2 + delta_n * delta * n * Group.n;
		
		n += Group.n;
    }

   public SqlDouble Terminate()
    {
		if (m_null || n < 3 || M2 == 0) 
		{
			return SqlDouble.Null;
		}
		
		double sigma = Math.Sqrt(M2);
		// Gives the sample skewness g1, then multiplies by sqrt(n(n-1))/(n-2) for the adjusted
		// form, which needs three values.
		double skew = Math.Sqrt(n) * M3 / Math.Pow(sigma,3);
		skew *= Math.Sqrt(n * (n - 1)) / (n - 2);
		
		return(new SqlDouble(skew));
	}
};

}
