using System;
using System.Collections;

	

	/// <summary>
	/// Arithmetic (equal-difference) series
	/// </summary>
	public class sumserieslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * from Wikipedia: 
	     * An arithmetic series is the sum of an arithmetic progression. For example, the sum: 1 + 2 + 3 + 4 + 5 = 15. 
	     * is an arithmetic series because 1, 2, 3, 4, 5 is an arithmetic progression with common difference of 1.
	     * If the initial term of an arithmetic progression is a1 and the common difference of successive members is d, then the n-th term of the series is:
	     * a_n = a_1 + (n - 1) d,\,
	     * and the sum of the series to n terms is given by:
	     * s_n = n/2[2a_1 + (n-1)d]\,
	     */
	    #endregion
	    private double start;
	    private long   terms;
	    private double interval;
 

		public sumserieslist(double s, double i, long t) 
		{
            this.start = s;
            this.terms = t;
            this.interval = i;
		}
 
 
		public IEnumerator GetEnumerator() 
		{
            return new sumserieslistenumerator(this.start, this.interval, this.terms);
 	    }
	 
	}
	
	/// <summary>
	/// Term k, counting from 0, is start + interval * k. It is computed directly each time rather
	/// than by repeated addition, so rounding does not build up. Example: start 1, interval 2,
	/// terms 3 gives 1, 3, 5.
	/// </summary>
	public class sumserieslistenumerator : IEnumerator
	{
	    private double start;
	    private double interval;
	    private long terms;
	    double value;
	    bool active; 
	    long count;
 

	    public sumserieslistenumerator(double s, double i, long t)
		{
            start = s;
            terms = t;
            interval = i;
            value = start;
            active = false;
            count = 1;
		}
 

		public bool MoveNext() 
		{
            // The first call yields start and leaves count at 1. Each later call computes the term
            // before bumping count, so exactly terms rows come out, and none when terms <= 0.
            if ( !active )
            {
                value = start;
                active = true;
            }
            else
                value = start + interval * count++;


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
