/*
 * Returns the kth largest non-null value of a column, where k comes as the first argument of every
 * row. Values are appended unsorted until k are held, then sorted ascending once. After that, each
 * larger value is inserted in order and index 0 is dropped, so a full list holds the kth largest
 * at index 0. Merge replays another group's values through add, and Write/Read carry k and the
 * list between calls.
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
public struct Large : Microsoft.SqlServer.Server.IBinarySerialize
{
	
	List<double> theNumbers;
	int k; // the kth number

    public void Init()
    {
		theNumbers = new List<double>(); // the numbers encountered so far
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
			throw new System.ArgumentException("Large: N must be non-null");
		} 
		else if (n.Value <= 0) 
		{
			throw new System.ArgumentException(string.Format("Large: N must be > 0 (got {0:G}).",n.Value));
		}
		
		if (theNumbers.Count > 0 && n.Value != k)
		{		
			throw new System.ArgumentException(string.Format("Large: N must be constant (changed from {0:G} to {1:G}).",k,n.Value));
		}

		if (theNumbers.Count == 0) 
		{
			// k is capped by Constants.maxterms and fixed by the first kept value. Later rows must
			// pass the same k.
			if (n.Value > Constants.maxterms) 
			{	
				throw new System.Exception(string.Format("Large: maximum value of N as configured is {0:#,###} (got {1:#,###}).", Constants.maxterms, n.Value));		            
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
			}
		} else if (d > theNumbers[0]) {
			// Example with k = 3 and list 4, 6, 9: 7 is inserted before 9, giving 4, 6, 7, 9.
			// Removing index 0 leaves 6, 7, 9, so the result is 6. Values not above index 0 are
			// ignored.
			int i = (theNumbers.Count == k-1) ? -1 : theNumbers.FindIndex(delegate(double p) {return (p > d);});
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
	public void Merge(Large Group)
	{
		if (theNumbers.Count > 0 && Group.theNumbers.Count > 0 && k != Group.k)
		{
			throw new System.Exception(string.Format("Large: N must be constant (changed from {0:#,###} to {1:#,###}).", k, Group.k));		            
		}
		
		if (theNumbers.Count == 0)
		{
			// An empty side adopts the other group's k before replaying that group's values.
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
			throw new System.Exception(string.Format("Large: {0:#,###}{1:G} largest value was requested but only {2:#,###} rows were supplied.", k, Constants.comparative(k), theNumbers.Count));		            
		}
		
		return((SqlDouble) theNumbers[0]);
	}
	
	/// <summary>
	/// This writes 8 + 8 × Count bytes, which must fit within MaxByteSize. Read takes the same
	/// fields in the same order.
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
};

}
