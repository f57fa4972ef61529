/*
 * Returns the kth smallest non-null value of a column, with k given as the first argument of every
 * row. Up to k values are appended unsorted, then sorted into descending order once k are held.
 * After that, smaller values are inserted in order and index 0 is dropped, so a full list holds
 * the kth smallest at index 0. Merge replays another group through add, and Write/Read move k and
 * the list between calls.
 */
using System;
using Microsoft.SqlServer.Server; //for SqlFacet
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.IO;
			  
namespace SQLStatistics
{
	
[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(
    Microsoft.SqlServer.Server.Format.UserDefined,MaxByteSize=8000)
    ]
public struct Small : Microsoft.SqlServer.Server.IBinarySerialize
{		
	List<double> theNumbers;
	int k; // the kth number
	
	public void Init()
    {
		theNumbers = new List<double>(); // the numbers
		k = 0; //must always be > 0
	}
	
	public void Accumulate(tuple_2 DDValue)
	{
        SqlInt32 n = Tuples.GetInt(DDValue.v1);
        SqlDouble d = Tuples.GetDouble(DDValue.v2);	
		
		if (d.IsNull) 
		{
			return;
		}	
 		else if (n.IsNull)
		{
			throw new System.ArgumentException("Small: N must be non-null");
		} 
		else if (n.Value <= 0) 
		{
			throw new System.ArgumentException(string.Format("Small: N must be > 0 (got {0:G}).",n.Value));
		}
		
		if (theNumbers.Count > 0 && n.Value != k) 
		{		
			throw new System.ArgumentException(string.Format("Small: N must be constant (changed from {0:G} to {1:G}).",k,n.Value));
		}

		// The first kept value fixes k after checking it against Constants.maxterms. From then on,
		// the check above rejects any other k.
		if (theNumbers.Count == 0) 
		{
			if (n.Value > Constants.maxterms) 
			{	
				throw new System.Exception(string.Format("Small: maximum value of N as configured is {0:#,###} (got {1:#,###}).", Constants.maxterms, n.Value));		            
			}
			
			k = n.Value;			
		}
		
		add(d.Value);
		
		return;		
	}
	
	private void add(double d) 
	{
		if (theNumbers.Count < k) {
			theNumbers.Add(d);
			if (theNumbers.Count == k) 
			{
				theNumbers.Sort();
				// Sort is ascending, so reversing puts the largest kept value at index 0. Later
				// comparisons and Terminate read that position.
				theNumbers.Reverse(); // reverse order
				
			}
		} else if (d < theNumbers[0]) {
			// Example with k = 3 and list 9, 6, 4: 5 goes before 4, giving 9, 6, 5, 4. Dropping
			// index 0 leaves 6, 5, 4, so the third smallest is 6.
			int i = (theNumbers.Count == k-1) ? -1 : theNumbers.FindIndex(delegate(double p) {return (p < d);});
			if (i < 0) 
			{
				theNumbers.Add(d);
			} 
			else 
			{
				theNumbers.Insert(i, d);
			}
			theNumbers.RemoveAt(0);
		}
		
		return;
	}

	
	public void Merge(Small Group)
	{ 
		if (theNumbers.Count > 0 && Group.theNumbers.Count > 0 && k != Group.k)
		{
			throw new System.Exception(string.Format("Small: N must be constant (changed from {0:#,###} to {1:#,###}).", k, Group.k));		            
		}
		
		if (theNumbers.Count == 0)
		{
			k = Group.k;
		}
		
		foreach (double d in Group.theNumbers) {
			add(d);
		}
		return;
	}
	
    public SqlDouble Terminate()
    {
		if (theNumbers.Count == 0)
		{
			return SqlDouble.Null;
		}
		
		if (theNumbers.Count < k) 
		{
			throw new System.Exception(string.Format("Small: {0:#,###}{1:G} smallest value was requested but only {2:#,###} rows were supplied.", k, Constants.comparative(k), theNumbers.Count));		            
		}
		return((SqlDouble) theNumbers[0]);
	}	
	
	/// <summary>
	/// This writes 8 + 8 × Count bytes, which must fit within MaxByteSize. Read takes the same
	/// fields in this order.
	/// </summary>
	public void Write(System.IO.BinaryWriter w) {
		w.Write(k);
		w.Write(theNumbers.Count);
		foreach (double d in theNumbers) {
			w.Write(d);
		}
		return;
	}
	
	public void Read(System.IO.BinaryReader r) {
		theNumbers = new List<double>();
		k = r.ReadInt32();
		int c = r.ReadInt32();
		for (int i = 0; i < c; i++) {
			theNumbers.Add(r.ReadDouble());
		}
		
		return;
	}				
}

}
