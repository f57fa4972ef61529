using System;
using SQLMath;
using System.Collections;

	

	/// <summary>
	/// In mathematics, a harmonic series is the divergent infinite series......
	/// </summary>
	public class harmoserieslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * from wikipedia: 
	     * In mathematics, a harmonic series is the divergent infinite series:
	     * \sum^{\infty}_{k=1}{1/k} =  1 + {1 / 2} + {1 / 3} + {1 / 4} + \cdots \,
	     * its name derives from the concept of overtones or harmonics in music: the wavelengths of the overtones are 1/2, 1/3, 1/4, etc., of 
	     * the string's fundamental wavelength.
	     * It is said of an erroneous claim that is to the mathematical community what an off-key noise is to a musical one. 
	     * The harmonic series is a classic example of a series which diverges very slowly.
		 * Nevertheless, the passage to infinity is made naturally by the assumptions of mathematics;
		 * but an assertion that anything may be repeated millions and trillions and trillions of times is 
		 * not proof that it can be repeated in an infinite number of times. Nevertheless, I believe no elementary student ever supposed for an instant 
		 * * that the law 1 + 1/2 + 1/4 + 1/8 + .... = 2 was in any way a near approximation unless he took something like a million 
		 * * terms of the series before he stopped.
		 */
	    #endregion
		double    a, b;
		long      terms;
		 

		public harmoserieslist(double aa, double bb, long t)
		{
		    this.a = aa;
		    this.b = bb;
		    this.terms = t;
		}

		public IEnumerator GetEnumerator() 
		{
		    return new harmoserieslistenumerator(this.a, this.b, this.terms);
	    }
	 
	}
	
	/// <summary>
	/// Row k, counting from 0, is 1 / (a*k + b). Example: a 1, b 1, terms 3 gives 1, 1/2, 1/3. With
	/// a 2, b 1 only odd denominators appear: 1, 1/3, 1/5.
	/// </summary>
	public class harmoserieslistenumerator : IEnumerator
	{
        double value;
	    private double a,b;
	    private long terms;
	    bool active;
	    long count; 


        public harmoserieslistenumerator(double aa, double bb, long n )
		{
		    a = aa;
		    b = bb;
		    terms = n;
            value = b == 0 ? 1.0 : 1.0 / b;
            active = false;
            count = 0;
		}
 
 
		 
		 
		public bool MoveNext() 
		{
            if ( !active )
            {
                // When b is 0 the first row is 1 rather than 1/0. Later rows have no such guard,
                // and a zero denominator there gives infinity, not an exception.
                value = b == 0 ? 1.0 : 1.0 / b;
                active = true;
                count = 0;
            }
            else
            {
                value = 1.0 / ( a * ++count + b);
            }
		    // count is the zero-based index of the current row, hence < here where the other
		    // series use <=. terms <= 0 gives no rows.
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
