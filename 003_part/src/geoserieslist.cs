using System;
using System.Collections;

	

	/// <summary>
	/// The term geometric series is often used to describe certain types of constant ratio series, such as 
	/// the sequence 2, 4, 8, 16, ... (with constant ratio 2), or its reciprocal, 1, 1/2, 1/4, 1/8, ... (with constant ratio 1/2). 
	/// In this got also Geometric sequence, where each term is the product of the prior one with a constant number, called r
	/// </summary>
	public class geoserieslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * from Wikipedia: 
	     * A geometric series is the sum of a geometric progression. For example, the sum: 
	     * 1 + 2 + 4 + 8 + 16 = 31 
	     * is a geometric series because 1, 2, 4, 8, 16 is a geometric progression with common ratio 2.
		 * A typical geometric series: 1 + 3 + 9 + 27 + 81 + ... in which each term is multiplied by a constant factor (3)
		 * to get the next term. Note that the above series can be written as 
		 * * 3^0 + 3^1 + 3^2 + 3^3 + 3^4 + ...
		 * A geometric series will either diverge or converge. It will diverge if the constant factor is greater than 1 (see example above) 
		 * and converge if it is less than 1. The formula is:
		 *  s_n = {a(1-r^n)\over(1-r)}\,
		 * where a is the first term, r is the constant factor multiplier from term-to-term, and n is the number of terms.
		 * If n goes to infinity, then we end up with the following equation for infinite terms:
		 * For r less than 1 in absolute value:
		 *  s_n = {a\over(1-r)}\,
		 */
	    #endregion
		 
		private double start;
		private double factor;
		private long   terms;
 

		public geoserieslist(double s, double f, long t) 
		{
            this.start  = s;
            this.factor = f;
            this.terms  = t;
            
		}
 
 
		public IEnumerator GetEnumerator() 
		{
            return new geoserieslistenumerator(this.start, this.factor, this.terms);
	    }
	 
	}
	
	/// <summary>
	/// Each term is the previous one times factor, so rounding error grows over many terms and
	/// large values overflow to infinity. Example: start 2, factor 3, terms 4 gives 2, 6, 18, 54.
	/// Factor 0 gives start and then zeros.
	/// </summary>
	public class geoserieslistenumerator : IEnumerator
	{
	    private double start;
	    private double factor;
	    private long terms;
	    double value;
	    bool active;
	    long count; 
 

	    public geoserieslistenumerator(double s, double f, long n )
		{
		    this.start  = s;
		    this.factor = f;
		    this.terms  = n;
            value = start;
            active = false;
            count = 1;
		    
		}
 
 
 
		 
		public bool MoveNext() 
		{
            if ( !active )
            {
                value = start;
                active = true;
                // count is set here as well, so the first row is always term 1.
                count = 1;
            }
            else
            {
                value = value * factor;
                count ++;
            }
		    // The enumerator stops after term number terms; terms <= 0 gives no rows.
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
                // Throws before the first MoveNext and after the last term.
                if ( count <= terms && active )
					return value;
				else
					throw new InvalidOperationException();				
			}
		}
		 
	}
