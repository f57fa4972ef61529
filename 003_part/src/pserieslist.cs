using System;
using SQLMath;
using System.Collections;

	/// <summary>
	/// Pseries - the p-series or Dirichlet series
	/// </summary>
	public class pserieslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * From Wikipedia:
	     * A p-series or Dirichlet series is a series with terms plain fractions. 
	     * s = \sum_{n=1}^\infty \frac{1}{x^p} = \sum_{n=1}^\infty \frac{1}{n^p} = \frac{1}{1^p} + \frac{1}{2^p} + \frac{1}{3^p} + \cdots
	     * where p is any real number.
	     * When p=1, the p-series is the harmonic series, which diverges. 
		 * For p > 1 the series "converges", but very slowly. 
		 * When p = 2, the series is equal to half the Basel problem, p = 4 half Basel problem #2, and for any other positive 
		 * number p the p-series is a Riemann Zeta function.
		 * Note that its convergence can be proven with integrals or with the Cauchy Condensation Test.
	     */
	    #endregion 
	    private double p;
	    private long terms;

 

		public pserieslist(double pp, long t) 
		{
            this.p     = pp;
            this.terms = t;
		}
 
 
		public IEnumerator GetEnumerator() 
		{
            return new pserieslistenumerator(this.p, this.terms);
 	    }
	 
	}
	
	/// <summary>
	/// Row k, counting from 1, is k^-p. The first row is always 1, since 1^-p = 1 for every p.
	/// Example: p 2, terms 3 gives 1, 0.25, 0.111... p 0 gives all ones.
	/// </summary>
	public class pserieslistenumerator : IEnumerator
	{
	    private double p;
	    private long terms;
	    double value;
	    bool active; 
	    long count;
 

	    public pserieslistenumerator(double pp, long n)
		{
            p = pp;
            terms = n;
            value = 1.0;
            active = false;
            count = 1;
		}
 

		public bool MoveNext() 
		{
            if ( !active )
            {
                value = 1.0;
                active = true;
                count = 1;
            }
            else
                value = Math.Pow(++count, -p);
		    // The ++count inside the power call makes count the index of the row just computed,
		    // which this check relies on.
		    return count <= terms; 
		}

		 
		public void Reset() 
		{
		    active = false;
		}

		 
		public object Current 
		{
			get 
			{
                if ( count <= terms && active )
					return value;
				else
					throw new InvalidOperationException();				
			}
		}
		 
	}
