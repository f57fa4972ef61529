using System;
using SQLMath;
using System.Collections;

	

	/// <summary>
	/// The Fibonacci numbers are the numbers in the following integer sequence: 0,1,1,2,3,5,8,13,21...
	/// </summary>
	public class fiboserieslist : IEnumerable
	{
	    #region devdoc
	    /*
	     * from wikipedia: 
	     * In mathematics, the Fibonacci numbers or Fibonacci series or Fibonacci sequence form an infinite sequence of natural numbers.
	     * The sequence commonly starts from 1, but some authors start it from 0. Starting with 0, the first few values in the sequence are: 
	     * 0,1,1,2,3,5,8,13,21,34,55,89,144,233,377,610,987,1597,2584,4181,...
 		 * Fibonacci numbers are denoted Fn , with n denoting the nth number in the sequence. Thus 
		 *      F_0=0,
		 *      F_1=1, and
		 *      F_{n}=F_{n-1}+F_{n-2} for n \ge 2.
		 *  * Closed form expression *
		 * The following formula, attributed to the French mathematician Binet who discovered it (although it appears to have been known by Moivre 
		 * more than 100 years earlier) defines F_n in terms of the golden ratio:
		 *      F_{n}=\frac{\varphi^n-(1-\varphi)^n}{\varphi-(1-\varphi)} = \frac{\varphi^{n}-(-\varphi)^{-{n}}}{2\varphi-1} = \frac{\varphi^{n} - (-1)^{n} 
		 *      	\varphi^{-{n}}}{\sqrt{5}}
		 * where: phi = (1 + root5)/2
 		 * *  Computation by rounding  *
		 * Since
		 *  \lim_{n\rightarrow\infty}\frac{\varphi^{n+1}}{\varphi^n}=\varphi ,
		 * and
		 *  \varphi^n-(1-\varphi)^n=(\varphi^n-\left|\varphi\right|^n)-((1-\varphi)^n-\left|1-\varphi\right|^n)=\varphi^n-((\varphi-1)^n-(1-\varphi)^n) , 
		 *  with |1-phi|=phi-1
		 * and
		 *  \lim_{n\rightarrow\infty}(\varphi-1)^n=\lim_{n\rightarrow\infty}|1-\varphi|^n=0 (since |1-phi| is less than 1), 
		 * we have:
		 *  F_{n}=\big[\frac{\varphi^n}{\sqrt{5}}\big]=\big[\frac{\varphi^n}{\left|-\varphi^{-1}\right|}\big]=-\Big[\frac{\left|-\varphi\right|^n} 
		 *  {\left|-\varphi^{-1}\right|} \Big].
		 */
	    #endregion

		int n, terms;
		

		public fiboserieslist(int nn, int t)
		{
		    // Keeps the last requested index, nn + t - 1, at or below 1476, the highest term the
		    // message allows. Example: start 1470 with 7 terms is accepted, and with 8 it is not.
		    if ( (nn + t) > 1477 )
		        throw new Exception (string.Format("Fibonacci series: highest representable term is no. 1,476 (terms requested up to {0:G}).", nn + t -1) );
		        
		    this.n = nn;    //start
		    this.terms = t;
		}

		public IEnumerator GetEnumerator() 
		{
		    
		    return new fiboserieslistenumerator(this.n, this.terms);
	    }
	 
	}

	
	/// <summary>
	/// Yields terms rows starting at F(n), each the sum of the previous two. Example: start 5,
	/// terms 3 gives 5, 8, 13. Values are doubles, so above 2^53 they are the nearest doubles
	/// rather than exact integers.
	/// </summary>
	public class fiboserieslistenumerator : IEnumerator
	{
		const double phi =  1.618033988749895;    //(1 + sqrt(5))/2, 
		const double rphi= -0.6180339887498949;   //(1 - sqrt(5))/2 , the other golden section, opposite of 1/phi
		const double root5 = 2.23606797749979;
        /* the max of terms+start must be 1477*/
        static readonly long[] ff = {0,1,1,2,3,5,8,13,21,34,55,89,144,233,377,610,987,1597,2584,4181,6765,10946,17711,28657,46368,75025,
                                    121393,196418,317811,514229,832040,1346269,2178309,3524578,5702887,9227465,14930352,24157817,39088169,
                                    63245986,102334155,165580141,267914296,433494437,701408733,1134903170,1836311903,2971215073,
                                    4807526976,7778742049,12586269025,20365011074,32951280099,53316291173,86267571272,
                                    139583862445,225851433717,365435296162,591286729879,956722026041,1548008755920,2504730781961,
                                    4052739537881,6557470319842,10610209857723,17167680177565,27777890035288,44945570212853,
                                    72723460248141,117669030460994,190392490709135,308061521170129,498454011879264,806515533049393,
                                    1304969544928657,2111485077978050,3416454622906707,5527939700884757,8944394323791464};

		int               n, terms;
		private long      count;
		double            value, vm1;
		double            v;
		bool              active;
 

		public fiboserieslistenumerator(int nn, int t)
		{
            this.n = nn;
            terms  = t;

            this.active = false;
		}
 
 
		 
		 
		public bool MoveNext() 
		{
		    
            if ( !active )
            {
                
                this.active = true;
                this.count  = 1;
                  
                if ( n < ff.Length )
                {
                    //taken from memory
                    value = ff[n];
                    // For n = 0 the predecessor is taken as 1, so the first addition gives F(1) =
                    // 0 + 1 = 1.
                    vm1   = (n > 0) ? ff[n -1] : 1; 
                }
                else
                {
                    
                    int gg = n;

                    // Clamping keeps Math.Pow(phi, n) within double range. The indices from 1474
                    // up to the requested start are then reached by addition in the loop below.
                    if ( n > 1474)
                        n = 1474;
                    
                    // Binet's formula rounded to the nearest whole number. value holds F(n) and
                    // vm1 holds F(n-1), the pair that the additions advance.
                    value = Math.Round((Math.Pow(phi, n) - Math.Pow(rphi, n)) /root5);
                    vm1   = Math.Round((Math.Pow(phi, (n - 1)) - Math.Pow(rphi, (n - 1)))/root5);
                    while (n++ < gg)
                    {
                        // The nested MoveNext takes the else branch and increments count. Lowering
                        // count first keeps it at 1 while catching up, so these steps yield no
                        // rows.
                        count --;
                        MoveNext();
                    }
                    
                }
                    
            }
            else
            {
                count ++;
                v = value;
                value = value + vm1;
                vm1   = v;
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
                if ( count <= terms && active )
					return value;
				else
					throw new InvalidOperationException();				
			}
		}
	}
