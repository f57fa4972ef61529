using System;
using SQLMath;
using System.Collections;

	/// <summary>
	/// In mathematics, the alternating harmonic series is the infinite series......
	/// </summary>
	public class altharmoserieslist : IEnumerable
	{
	    #region docdev
	    /*
	     * From Wikipedia:
	     * In mathematics, the alternating harmonic series is the infinite series:
	     * \sum_{k=1}^{\infty} {(-1)^{k+1} \over k} = 1 - {1 \over 2} + {1 \over 3} - {1 \over 4} + \cdots \,- from which we infer that:
	     * \sum_{k=1}^{\infty} {(-1)^{k+1} \over k} = \int_0^1  \frac {dx} {1 + x} = \ln 2.
	     * An immediate comparison of the integrals also shows:
         * \log(2) = \sum_{k=1}^{\infty}\frac{(-1)^{k+1}}{k} < \sum_{k=1}^{\infty}\frac{(-1)^{k+1}}{2k-1} = \frac{\pi}{4}
	     */
	    #endregion
	    private double a,b;
	    private long   terms;
 

	    public altharmoserieslist(double aa, double bb, long t)
		{
            a = aa;
            b = bb;
            terms = t;
		}
		
 
		public IEnumerator GetEnumerator() 
		{
            return new altharmoserieslistenumerator(a, b, terms);

	    }
	 
	}
	
	/// <summary>
	/// The terms are the harmonic ones with alternating signs from the second row on. Example: a 1,
	/// b 1, terms 4 gives 1, -1/2, 1/3, -1/4.
	/// </summary>
	public class altharmoserieslistenumerator : IEnumerator
	{
        double value;
	    private double a, b;
	    private long terms;
	    bool active;
	    long count; 
	    int sign;
 

		 
        public altharmoserieslistenumerator(double aa, double bb, long n )
		{
		    a    = aa;
		    b    = bb;
		    terms= n;
            value = b == 0 ? 1.0 : 1.0 / b;
            active = false;
            count = 0;
            sign  = 1;
		}
 
 
 

		 
		 
		public bool MoveNext() 
		{
            if ( !active )
            {
                // The first row ignores sign. Flipping sign after it is what makes the second row
                // negative.
                value = b == 0 ? 1.0 : 1.0 / b;
                active = true;
                count = 0;
            }
            else
            {
                // sign is an int but the denominator is double, so this is a floating division.
                value = sign / ( a * ++count + b);
            }
            sign = -sign;
		    return count < terms; 
		}

		 
		public void Reset() 
		{
		    active = false;
		}
		 
		 
		public object Current 
		{
			get 
			{
                if ( count < terms && active )
					return value;
				else
					throw new InvalidOperationException();				
			}
		}
		 
	}
