/*
 * Produces a lazy sequence of primes for PrimeSeries. primeslist only stores the start and the
 * count, and each GetEnumerator call builds a fresh primeslistenumerator. The enumerator's first
 * value is start itself if XMath.isprime accepts it, otherwise XMath.nextprime(start). Later
 * values come from XMath.nextprime applied to the previous value.
 */
using System;
using SQLMath;
using System.Collections;
using CSBoost;

	

	/// <summary>
	/// Primes are the numbers that are divisible only by themselves and 1
	/// </summary>
	public class primeslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * That means I should decide what is a prime in a series and count them
	     */
	    #endregion

		ulong start;
		ulong terms;
		

		public primeslist(ulong s, ulong t)
		{
		    this.start  = s;  
		    this.terms  = t;
		}

		public IEnumerator GetEnumerator() 
		{
		    
		    return new primeslistenumerator(this.start, this.terms);
	    }
	 
	}

	
	public class primeslistenumerator : IEnumerator
	{

		ulong             start;
		ulong             terms;
		ulong             count;
		ulong             value;
        bool              active;
 

		public primeslistenumerator(ulong s, ulong t)
		{
		    this.start = s;
		    this.terms = t;
		    
            this.active = false;
		}
 
 
		 
		public bool MoveNext() 
		{
		    
            if ( !active )
            {
                
                if  (XMath.isprime(start)) 
                    value = start;
                else
                    value = XMath.nextprime(start);

                this.active = true;
                // count is 1-based, so MoveNext returns true while count <= terms. With terms 0,
                // the first call already returns false and no row is produced.
                this.count  = 1;
            }
            else
            {
                value = XMath.nextprime(value);
                count ++;
            }
            
            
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
                // The value is boxed as long to match the unboxing in ParseDataRowLong.
                if ( count <= terms && active )
					return (long)value;
				else
					throw new InvalidOperationException();				
			}
		}
		

	}
