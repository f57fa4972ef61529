/*
 * Implements SQL Server CLR user-defined aggregates that compute order statistics and related
 * summaries over double values: trimean, truncated mean, inclusive and exclusive quartiles,
 * median, mid-range, binned mode, inclusive percentile and inclusive percentile rank. SQL Server
 * drives each struct through Init, then Accumulate per row, Merge to combine partial groups, and
 * Terminate to produce the result. The seven user-defined-format aggregates buffer their values in
 * memory up to Constants.maxterms and sort them in Terminate. Their serialization writes only a
 * Guid and a few scalars, while the buffer itself is parked in a per-type static dictionary until
 * Read claims it. Extra arguments such as a percentage or quartile number arrive with every row
 * through tuple_2 or tuple_3 and must stay constant across rows and merged groups. MidRange and
 * PercentileRankInc keep only running scalars and use native serialization.
 */
namespace SQLStatistics
{
	using System;
	using System.Collections.Generic;
	using System.Data.SqlTypes;
	using Microsoft.SqlServer.Server;
    using SQLCore;

	/// <summary>
	/// Trimean over the non-null inputs, computed as (Q1 + 2 × median + Q3) / 4 from a fully
	/// buffered, sorted list; MaxByteSize 16 is exactly the serialized Guid.
	/// </summary>
	[SqlUserDefinedAggregate(
		Format.UserDefined,
        MaxByteSize = 16
    )]
	public struct TriMean : IBinarySerialize
	{
		/// <summary>
		/// Hands the value list across serialization: Write parks the list here under a fresh Guid
		/// and Read takes it back out, so the list never has to fit in MaxByteSize.
		/// </summary>
		private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

		public void Init()
		{
			this.theNumbers = new List<double>();
		}

		public void Accumulate(SqlDouble value)
		{
			// Null inputs are skipped here, whereas most of the other aggregates below reject them
			// with an exception.
			if (!value.IsNull)
			{
			    // The cap is checked before the add, so a group never holds more than
			    // Constants.maxterms values.
			    if (this.theNumbers.Count >= Constants.maxterms)
			        throw new Exception(string.Format("TriMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
				this.theNumbers.Add(value.Value);
			}
		}


		public void Merge(TriMean Group)
		{
		    // Merge enforces the same cap on the combined count; Group's list is appended as is
		    // and sorted only later, in Terminate.
		    if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("TriMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
            this.theNumbers.AddRange(Group.theNumbers);
		}

		public SqlDouble Terminate()
		{
			// With two values, dInd1 would be 0.75 and l1 would be 0, so q1 would read index -1;
			// returning Null avoids that for any count below three.
			if (this.theNumbers.Count < 3)
				return SqlDouble.Null;

			this.theNumbers.Sort();

			int nOb = this.theNumbers.Count;
			// These are 1-based quartile positions (n + 1) / 4 and 3(n + 1) / 4, split into an
			// integer index and a fractional weight; for n = 7 they are 2.0 and 6.0, so l1 = 2 and
			// l2 = 6 with zero fractions.
			double dInd1 = 0.25*(nOb + 1);
			double dInd2 = 0.75*(nOb + 1);
			int l1 = (int) dInd1;
			int l2 = (int) dInd2;
			dInd1 -= l1;
			dInd2 -= l2;
			// Linear interpolation between the l1-th and (l1+1)-th sorted values; theNumbers[l1]
			// is read even when its weight is zero, which stays in range because l1 < n for n ≥ 3.
			// For 1..7 this gives q1 = 2.
			double q1 = this.theNumbers[l1 - 1]*(1 - dInd1) + this.theNumbers[l1]*dInd1;
			// The zero-fraction branch matters at n = 3, where dInd2 is 3.0 and theNumbers[3]
			// would be past the end; for 1..7 it yields q3 = 6.
			double q3 = dInd2 == 0 ? this.theNumbers[l2 - 1] : this.theNumbers[l2 - 1]*(1 - dInd2) + this.theNumbers[l2]*dInd2;
			double med;
			// Odd counts take the middle element and even counts average the two middle ones; for
			// 1..7 med = 4, giving a trimean of (2 + 6 + 8) / 4 = 4.
			if ((nOb & 1) == 1)
			{
				med = this.theNumbers[nOb/2];
			}
			else
			{
				med = (this.theNumbers[nOb/2 - 1] + this.theNumbers[nOb/2])/2;
			}
			double TrMn = (q1 + q3 + 2*med)/4;
			return new SqlDouble(TrMn);
		}

		public void Write(System.IO.BinaryWriter w)
		{
		    // Each Write uses a new Guid as the dictionary key; only the 16 Guid bytes go into the
		    // stream, and the matching Read must run in the same process to find the list.
		    Guid theGuid = System.Guid.NewGuid();
		    try
		    {
                theLists.Add(theGuid, this.theNumbers);
                w.Write(theGuid.ToByteArray());
		    }
		    catch (Exception ex)
		    {
		        // If adding or writing fails, the parked entry is removed so a failed Write leaves
		        // nothing behind in the static dictionary.
		        if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
		        // The original exception's full text, including its stack trace, becomes the
		        // message of the new exception.
		        throw new Exception(ex.ToString());
		    }
		}

		public void Read(System.IO.BinaryReader r)
		{
			// Reads back the 16 Guid bytes written by Write and uses them to claim the parked
			// list.
			Guid gd = new Guid(r.ReadBytes(16));
		    try
		    {
		        this.theNumbers = theLists[gd];
		    }
		    finally
		    {
                // The entry is removed whether or not the lookup succeeded, so each parked list
                // can be claimed at most once.
                theLists.Remove(gd);
		    }
		}
	}

	/// <summary>
	/// Mean after discarding a fixed percentage of values from each end of the sorted list; the
	/// serialized form is the Guid plus the percentage as a double, 16 + 8 = 24 bytes.
	/// </summary>
	[SqlUserDefinedAggregate(
		Format.UserDefined,
        MaxByteSize = 24
    )]
	public struct TruncatedMean : IBinarySerialize
	{
		private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

	    /// <summary>
	    /// Discard percentage per side; -1 marks "not yet set", a value the range check on real
	    /// inputs can never produce.
	    /// </summary>
	    double discardpc;
		public void Init()
		{
			this.theNumbers = new List<double>();
			this.discardpc = -1;
		}

		public void Accumulate(tuple_2 DDValue)
		{
			SqlDouble value = Tuples.GetDouble(DDValue.v1);
			SqlDouble pcof = Tuples.GetDouble(DDValue.v2);
            // Unlike TriMean, a null value or a null percentage aborts the whole aggregate.
            if (value.IsNull || pcof.IsNull)
                throw new Exception("TruncatedMean: null value encountered - all values must be non-null");
            if (this.theNumbers.Count >= Constants.maxterms)
                throw new Exception(string.Format("TruncatedMean: too many rows - the maximum permitted rowcount as configured is {0:#,###}.", Constants.maxterms));
			// The first row fixes the percentage after checking 0 ≤ pc < 50; every later row must
			// repeat exactly the same value.
			if (this.discardpc == -1)
			{
				if (pcof < 0 || pcof >= 50)
					throw new ArgumentException(
						string.Format ("TruncatedMean: the requested discard percentage per side of {0:#}% is outside the supported range. It should be >= 0% and < 50%.",
						               pcof));
				this.discardpc = pcof.Value;
			    
			}
			else if (this.discardpc != pcof)
				throw new ArgumentException(
					string.Format ("Truncated Mean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.",
					               this.discardpc, pcof));
			this.theNumbers.Add(value.Value);
		}

		public void Merge(TruncatedMean Group)
		{
		    if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("TruncatedMean: too many rows - the maximum permitted rowcount is {0:#,###}.", Constants.maxterms));
		    // An empty side carries -1, so Merge adopts the other side's percentage and compares
		    // only when both sides have one set.
		    if (this.discardpc == -1)
		    {
		        this.discardpc = Group.discardpc;
		    }
		    else if (Group.discardpc != -1 && this.discardpc != Group.discardpc)
				throw new ArgumentException(
					string.Format ("TruncatedMean: the requested truncation per side has changed from {0:#}% to {1:#}%. It should be constant.",
					               this.discardpc, Group.discardpc));

		    this.theNumbers.AddRange(Group.theNumbers);
		}

		public SqlDouble Terminate()
		{
		    // No rows yields Null; for any non-empty list nRet is at least one, so the division
		    // below is never by zero.
		    if (this.theNumbers.Count == 0)
                return SqlDouble.Null;

			this.theNumbers.Sort();

			int nOb = this.theNumbers.Count;
			// discardpc is a percentage per side, so each side drops floor(n * pc /
			// 100) values. For n = 10 and pc = 20 that is 2 from each end, leaving 6. This follows
			// the parameter as the code uses it; since pc is below 50, nDisc is below n/2 and nRet
			// stays positive.
			int nDisc = (int)Math.Floor(nOb * this.discardpc / 100);
			double TrMn = 0;
			int nRet = 0;
		    for (int i = nDisc; i < nOb - nDisc; i ++)
			{
				TrMn += this.theNumbers[i];
				nRet ++;
			}
			TrMn /= nRet;
			return new SqlDouble(TrMn);
		}

		public void Write(System.IO.BinaryWriter w)
		{
            Guid theGuid = System.Guid.NewGuid();
            try
            {
                theLists.Add(theGuid, this.theNumbers);
                // The stream layout is Guid bytes followed by discardpc, and Read consumes them in
                // the same order.
                w.Write(theGuid.ToByteArray());
                {
                    w.Write(this.discardpc);
                }
            }
            catch (Exception ex)
            {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
                throw new Exception(ex.ToString());
            }
		}

		public void Read(System.IO.BinaryReader r)
		{
			Guid gd = new Guid(r.ReadBytes(16));
		    try
		    {
		        // The percentage is read right after the Guid, matching the order in which Write
		        // emitted them.
		        this.discardpc = r.ReadDouble();
		        this.theNumbers = theLists[gd];
		    }
		    finally
		    {
                theLists.Remove(gd);
		    }
		}
	}

	/// <summary>
	/// Inclusive quartile, where quartile 0 is the minimum, 2 the median and 4 the maximum, with Q1
	/// and Q3 interpolated at 1-based position 1 + (n − 1)·q/4; serialized as the Guid plus one
	/// byte.
	/// </summary>
	[SqlUserDefinedAggregate(
		Format.UserDefined,
        MaxByteSize = 18
    )]
	public struct QuartileInc : IBinarySerialize
	{
		private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

	    /// <summary>
	    /// Requested quartile 0–4; 0xFF means "not yet set".
	    /// </summary>
	    byte quartile;

		public void Init()
		{
		    this.theNumbers = new List<double>();
		    this.quartile = 0xFF;
		}

		public void Accumulate(tuple_2 DDValue)
		{
			SqlDouble value = Tuples.GetDouble(DDValue.v1);
			SqlInt32 quart = Tuples.GetInt(DDValue.v2);
			if (quart.IsNull || value.IsNull)
				throw new ArgumentException("QuartileInc: null value encountered - all values must be non-null");
            if (this.theNumbers.Count >= Constants.maxterms)
                throw new Exception(string.Format("QuartileInc: too many rows - maximum permitted row count as configured is {0:#,###}.", Constants.maxterms));
			this.theNumbers.Add(value.Value);
			// The first valid row fixes the quartile; later rows fall through to the range check
			// and then to the equality check, so a matching value passes silently and anything
			// else throws.
			if (this.quartile == 0xFF && quart.Value >= 0 && quart.Value <= 4)
				this.quartile = (byte)quart.Value;
			else if (quart.Value < 0 || quart.Value > 4)
				throw new ArgumentOutOfRangeException("QuartileInc: specified quartile must be between 0 and 4");
			else if (quart.Value != this.quartile)
				throw new ArgumentException(
					string.Format ("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).",
					               this.quartile, quart.Value));
		}

		public void Merge(QuartileInc Group)
		{
            if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("QuartileInc: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
            // A group that never received a row still has 0xFF and is skipped; otherwise its
            // quartile is adopted or must match.
            if (Group.quartile != 0xFF)
            {
                if (this.quartile == 0xFF)
                    this.quartile = Group.quartile;
                else if (this.quartile != Group.quartile)
                    throw new ArgumentException(
                        string.Format("QuartileInc: specified quartile must be constant between rows (got {0:G} and {1:G}).",
                                      this.quartile, Group.quartile));
                
            }
            this.theNumbers.AddRange(Group.theNumbers);
		}

		public SqlDouble Terminate()
		{
			if (this.theNumbers.Count == 0)
				return SqlDouble.Null;
			// A single value is returned directly: the interpolating branches would read
			// theNumbers[1], which does not exist when n = 1.
			if (this.theNumbers.Count == 1)
				return this.theNumbers[0];

			this.theNumbers.Sort();

		    int nOb = this.theNumbers.Count;
			double q = 0;
			int Ind;
		    double dInd;
		    switch (this.quartile)
		    {
			case 0:
				q = this.theNumbers[0];
				break;
			case 4:
				q = this.theNumbers[nOb - 1];
				break;
			case 2:
				if ((nOb & 1) == 0)
					q = (this.theNumbers[nOb / 2] + this.theNumbers[nOb / 2 - 1]) / 2;
				else
					q = this.theNumbers[nOb / 2];
				break;
			case 1:
				// The 1-based position (n + 3) / 4 is split into integer and fractional parts; for
				// n = 5 it is exactly 2, so q = theNumbers[1], and for n = 2 it is 1.25, giving
				// 0.75·x0 + 0.25·x1.
				Ind = (nOb + 3) / 4;
				dInd = (nOb + 3.0) / 4.0 - Ind;
				q = this.theNumbers[Ind - 1] * (1 - dInd) + this.theNumbers[Ind] * dInd;
				break;
			case 3:
				// Position (3n + 1) / 4; for n = 5 it is 4, so q = theNumbers[3]. theNumbers[Ind]
				// is read with zero weight in that case and stays in range for every n ≥ 2.
				Ind = (3 * nOb + 1) / 4;
				dInd = (3.0 * nOb + 1.0) / 4.0 - Ind;
				q = this.theNumbers[Ind - 1] * (1 - dInd) + this.theNumbers[Ind] * dInd;
				break;
			}
			return new SqlDouble(q);
		}

		public void Write(System.IO.BinaryWriter w)
		{
            Guid theGuid = System.Guid.NewGuid();
		    try
		    {
                theLists.Add(theGuid, this.theNumbers);
                w.Write(theGuid.ToByteArray());
                // One quartile byte after the 16 Guid bytes, within MaxByteSize 18.
                w.Write(this.quartile);
		    }
		    catch (Exception ex)
		    {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
		        throw new Exception(ex.ToString());
		    }
		}

		public void Read(System.IO.BinaryReader r)
		{
			Guid gd = new Guid(r.ReadBytes(16));
		    try
		    {
		        this.quartile = r.ReadByte();
		        this.theNumbers = theLists[gd];
		    }
		    finally
		    {
		        theLists.Remove(gd);
		    }
		}
	}

	/// <summary>
	/// Exclusive quartile 1–3 using 1-based position (n + 1)·q/4, the same interpolation TriMean
	/// uses for its quartiles; needs at least three values.
	/// </summary>
	[SqlUserDefinedAggregate(
		Format.UserDefined,
        MaxByteSize = 18
    )]
	public struct QuartileExc : IBinarySerialize
	{
		private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

	    byte quartile;

		public void Init()
		{
		    this.theNumbers = new List<double>();
		    this.quartile = 0xFF;
		}

		public void Accumulate(tuple_2 DDValue)
		{
			SqlDouble value = Tuples.GetDouble(DDValue.v1);
			SqlInt32 quart = Tuples.GetInt(DDValue.v2);
            if (quart.IsNull || value.IsNull)
                throw new ArgumentException("QuartileExc: null value encountered - all values must be non-null");
            if (this.theNumbers.Count >= Constants.maxterms)
                throw new Exception(string.Format("QuartileExc: too many rows - maximum permitted row count as configured is {0:#,###}.", Constants.maxterms));
			this.theNumbers.Add(value.Value);
			// Same validation chain as QuartileInc, but with 1–3 as the accepted range, so the
			// minimum and maximum cannot be requested.
			if (this.quartile == 0xFF && quart.Value >= 1 && quart.Value <= 3)
				this.quartile = (byte)quart.Value;
			else if (quart.Value < 1 || quart.Value > 3)
				throw new ArgumentOutOfRangeException("QuartileExc: specified quartile must be between 1 and 3");
			else if (quart.Value != this.quartile)
				throw new ArgumentException(
					string.Format ("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).",
					               this.quartile, quart.Value));
		}

		public void Merge(QuartileExc Group)
		{
            if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("QuartileExc: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
            if (Group.quartile != 0xFF)
            {
                if (this.quartile == 0xFF)
                    this.quartile = Group.quartile;
                else if (this.quartile != Group.quartile)
                    throw new ArgumentException(
                        string.Format("QuartileExc: specified quartile must be constant between rows (got {0:G} and {1:G}).",
                                      this.quartile, Group.quartile));

		    }
		    this.theNumbers.AddRange(Group.theNumbers);
		}

	    public SqlDouble Terminate()
	    {
	        // Below three values the Q1 position 0.25(n + 1) is under 1 and would index -1, so
	        // Null is returned for every quartile, including the median.
	        if (this.theNumbers.Count < 3)
				return SqlDouble.Null;

			this.theNumbers.Sort();

	        int nOb = this.theNumbers.Count;
	        double q = 0;
	        int Ind;
	        double Frac;
	        switch (this.quartile)
	        {
	            case 2:
	                if ((nOb & 1) == 0)
	                {
	                    q = (this.theNumbers[nOb/2] + this.theNumbers[nOb/2 - 1])/2;
	                }
	                else
	                {
	                    q = this.theNumbers[nOb/2];
	                }
	                break;
	            case 1:
	                // For n = 4 the position is 1.25, so Ind = 1 and Frac = 0.25, giving 0.75·x0 +
	                // 0.25·x1; for n = 3 it is exactly 1, giving x0.
	                Frac = 0.25*(nOb + 1);
	                Ind = (int) Frac;
	                Frac -= Ind;
	                q = this.theNumbers[Ind - 1]*(1 - Frac) + this.theNumbers[Ind]*Frac;
	                break;
	            case 3:
	                Frac = 0.75*(nOb + 1);
	                Ind = (int) Frac;
	                Frac -= Ind;
	                // At n = 3 the Q3 position is exactly 3, and the zero-fraction branch avoids
	                // reading theNumbers[3], which would be past the end.
	                if (Frac == 0)
	                {
	                    q = this.theNumbers[Ind - 1];
	                }
	                else
	                {
	                    q = this.theNumbers[Ind - 1]*(1 - Frac) + this.theNumbers[Ind]*Frac;
	                }
	                break;
	        }
	        return new SqlDouble(q);
	    }

	    public void Write(System.IO.BinaryWriter w)
		{
            Guid theGuid = System.Guid.NewGuid();
		    try
		    {
                theLists.Add(theGuid, this.theNumbers);
                w.Write(theGuid.ToByteArray());
                w.Write(this.quartile);
		    }
		    catch (Exception ex)
		    {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
		        throw new Exception(ex.ToString());
		    }
		}

		public void Read(System.IO.BinaryReader r)
		{
			Guid gd = new Guid(r.ReadBytes(16));
		    try
		    {
		        this.quartile = r.ReadByte();
		        this.theNumbers = theLists[gd];
		    }
		    finally
		    {
		        theLists.Remove(gd);
		    }
		}
	}

    /// <summary>
    /// Plain median of the buffered values, with the same Guid-only serialization as TriMean.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined,
        MaxByteSize = 16
    )]
	public struct Median : IBinarySerialize
	{
		private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

		public void Init()
		{
		    this.theNumbers = new List<double>();
		}

		public void Accumulate(SqlDouble value)
		{
            // Null inputs throw here, while TriMean simply skips them.
            if (value.IsNull)
                throw new ArgumentException("Median: null value encountered - all values must be non-null");
            if (this.theNumbers.Count >= Constants.maxterms)
                throw new Exception(string.Format("Median: too many rows - maximum permitted row count as configured is {0:#,###}.", Constants.maxterms));
            this.theNumbers.Add(value.Value); 
		}

		public void Merge(Median Group)
		{
            if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("Median: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));
            this.theNumbers.AddRange(Group.theNumbers);
		}

		public SqlDouble Terminate()
		{
            if (this.theNumbers.Count == 0)
                return SqlDouble.Null;
            if (this.theNumbers.Count == 1)
                return this.theNumbers[0];

			this.theNumbers.Sort();
            int nOb = this.theNumbers.Count;
            double ret;
            // Even counts average the two middle elements; for 4 values 1, 2, 3, 9 that is (2 + 3)
            // / 2 = 2.5, and for 5 values the result is theNumbers[2].
            if ((nOb & 1) == 0)
            {
                ret = (this.theNumbers[nOb / 2] + this.theNumbers[nOb / 2 - 1]) / 2;
            }
            else
            {
                ret = this.theNumbers[nOb / 2];
            }
			return new SqlDouble(ret);
		}

		public void Write(System.IO.BinaryWriter w)
		{
            Guid theGuid = System.Guid.NewGuid();
            try
            {
                theLists.Add(theGuid, this.theNumbers);
                w.Write(theGuid.ToByteArray());
            }
            catch (Exception ex)
            {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
                throw new Exception(ex.ToString());
            }
		}

		public void Read(System.IO.BinaryReader r)
		{
			Guid gd = new Guid(r.ReadBytes(16));
		    try
		    {
		        this.theNumbers = theLists[gd];
		    }
		    finally
		    {
		        theLists.Remove(gd);
		    }
		}
	}

    /// <summary>
    /// Midpoint of the smallest and largest non-null values, kept as three blittable fields so
    /// native serialization applies and no buffer is needed.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.Native
    )]
    public struct MidRange
    {
        double upper;
        double lower;
        bool m_null;

        public void Init()
        {
            // The infinities act as neutral starting values, so the first real value replaces both
            // bounds, and an empty group never wins in Merge.
            upper = double.NegativeInfinity;
            lower = double.PositiveInfinity;
            m_null = true;
        }

        public void Accumulate(SqlDouble value)
        {
            if (!value.IsNull)
            {
                if (value.Value > upper) upper = value.Value;
                if (value.Value < lower) lower = value.Value;
                m_null = false;
            }
        }

        public void Merge(MidRange Group)
        {
            if (!Group.m_null) m_null = false; // We will return Null if there were no non-null numbers added
            if (Group.upper > upper)
                upper = Group.upper;
            if (Group.lower < lower)
                lower = Group.lower;
        }

        public SqlDouble Terminate()
        {
            if (m_null) { return SqlDouble.Null; }
            // For inputs 3, 7 and 9 this returns (9 + 3) / 2 = 6.
            return new SqlDouble((upper + lower) / 2);
        }
    }

    /// <summary>
    /// Most frequent value, or the most frequent bin when a bar width is given; counts per bin are
    /// kept in a dictionary that is handed across serialization like the lists.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined,
        MaxByteSize = 34
    )]
    public struct Mode : IBinarySerialize
    {
        private static readonly ThreadSafeDictionary<Guid, Dictionary<double, long>> theLists = new ThreadSafeDictionary<Guid, Dictionary<double, long>>();

	    Dictionary<double, long> theModals;

	    /// <summary>
	    /// Bar width and offset for binning; m_null is true only until the first row arrives, and
	    /// it is serialized so Merge can tell an empty group apart from a filled one.
	    /// </summary>
	    double bar;
        double offset;
        bool m_null;

        public void Init()
        {
            this.theModals = new Dictionary<double, long>();
            this.m_null = true;
        }

        public void Accumulate(tuple_3 DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.v1);
            SqlDouble bw = Tuples.GetDouble(DDValue.v2);
            SqlDouble offs = Tuples.GetDouble(DDValue.v3);

            if (value.IsNull || bw.IsNull || offs.IsNull)
                throw new Exception("Mode: null value encountered - all values must be non-null");

            // The first row fixes bar and offset, and later rows must supply identical values.
            if (this.m_null)
            {
                this.bar = bw.Value;
                this.offset = offs.Value;
                this.m_null = false;
            }
            else
            {
                if (this.bar != bw.Value)
                    throw new ArgumentException(
                        string.Format(
                            "Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.",
                            this.bar, bw.Value));
                if (this.offset != offs.Value)
                    throw new ArgumentException(
                        string.Format(
                            "Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.",
                            this.offset, offs.Value));
            }

            double local;
            if (this.bar == 0) // Exact matching
            {
                local = value.Value;
            }
            else
            {
                // Each value maps to the lower edge of its bin; for bar 5, offset 1 and value 13,
                // floor(12 / 5) = 2, so the bin key is 2·5 + 1 = 11.
                local = (Math.Floor((value.Value - this.offset)/this.bar)*this.bar) + this.offset;
            }

            if (this.theModals.ContainsKey(local))
                this.theModals[local]++;
            else
                this.theModals.Add(local, 1);
            // The limit applies to distinct bins, at half of Constants.maxterms, and is checked
            // after the insert, so the row that reaches the limit already throws.
            if (this.theModals.Count >= Constants.maxterms / 2)
                throw new Exception(string.Format("Mode: too many distinct values encountered: the maximum number of distinct values as configured is {0:#,###}.", Constants.maxterms / 2)); 
        }

        public void Merge(Mode Group)
        {
            // An empty group is ignored entirely, so its unset bar and offset are never compared.
            if (Group.m_null)
                return;

            if (this.m_null)
            {
                this.m_null = false;
                this.bar = Group.bar;
                this.offset = Group.offset;
            }
            else
            {
                if (this.bar != Group.bar)
                    throw new ArgumentException(
                        string.Format(
                            "Mode: the requested bar width has changed from {0:G} to {1:G}. It should be constant.",
                            this.bar, Group.bar));
                if (this.offset != Group.offset)
                    throw new ArgumentException(
                        string.Format(
                            "Mode: the requested offset has changed from {0:G} to {1:G}. It should be constant.",
                            this.offset, Group.offset));
            }

            // Counts for shared bins are summed; only new bins count toward the distinct-bin
            // limit.
            foreach (var pair in Group.theModals)
            {
                if (this.theModals.ContainsKey(pair.Key))
                    this.theModals[pair.Key] += pair.Value;
                else
                {
                    if (this.theModals.Count >= Constants.maxterms/2)
                        throw new Exception(string.Format("Mode: too many distinct values encountered: the maximum number of distinct values is {0:#,###}.", Constants.maxterms/2));
                    this.theModals.Add(pair.Key, pair.Value);
                }
            }
        }

        public SqlDouble Terminate()
        {
            if (this.m_null) return SqlDouble.Null;
            long modeCount = 0;
            double mode = 0;
           // choose the mode with the lowest key
            foreach (KeyValuePair<double, long> pair in this.theModals)
            {
                // Starting with a count of 0 lets the first bin win, and because ties are resolved
                // by comparing keys, the dictionary's iteration order does not change the result.
                if (pair.Value > modeCount || (pair.Value == modeCount && pair.Key < mode))
                {
                    modeCount = pair.Value;
                    mode = pair.Key;
                }
            }
            return new SqlDouble(mode);
        }

        public void Write(System.IO.BinaryWriter w)
        {
            Guid theGuid = System.Guid.NewGuid();
            try
            {
                // After the Guid come bar, offset and m_null: 16 + 8 + 8 + 1 = 33 bytes, within
                // MaxByteSize 34.
                theLists.Add(theGuid, this.theModals);
                w.Write(theGuid.ToByteArray());
                w.Write(this.bar);
                w.Write(this.offset);
                w.Write(this.m_null);

            }
            catch (Exception ex)
            {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
                throw new Exception(ex.ToString());
            }
        }

        public void Read(System.IO.BinaryReader r)
        {
            Guid gd = new Guid(r.ReadBytes(16));
            try
            {
                this.bar = r.ReadDouble();
                this.offset = r.ReadDouble();
                this.m_null = r.ReadBoolean();
                this.theModals = theLists[gd];
            }
            finally
            {
                theLists.Remove(gd);
            }
        }
    }

    /// <summary>
    /// Inclusive percentile at 1-based position 1 + p(n − 1)/100, interpolated between neighbours;
    /// serialized as the Guid plus the percentile double.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.UserDefined,
        MaxByteSize = 24
    )]
    public struct PercentileInc : IBinarySerialize
    {
        private static readonly ThreadSafeDictionary<Guid, List<double>> theLists = new ThreadSafeDictionary<Guid, List<double>>();

	    List<double> theNumbers;

	    /// <summary>
	    /// Requested percentile 0–100; -1 means "not yet set".
	    /// </summary>
	    double percentile;

        public void Init()
        {
            this.theNumbers = new List<double>();
            this.percentile = -1;
        }

        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.v1);
            SqlDouble pcnt = Tuples.GetDouble(DDValue.v2);

            if (pcnt.IsNull || value.IsNull)
                throw new ArgumentException("PercentileInc: null value encountered - all values must be non-null");

            if (this.theNumbers.Count >= Constants.maxterms)
                throw new Exception(string.Format("PercentileInc: too many rows - maximum permitted row count as configured is {0:#,###}.", Constants.maxterms)); 

            this.theNumbers.Add(value.Value);
            // The first valid row fixes the percentile, out-of-range values throw, and any later
            // row with a different percentile throws.
            if (this.percentile == -1 && pcnt.Value >= 0 && pcnt.Value <= 100)
                this.percentile = pcnt.Value;
            else if (pcnt < 0 || pcnt > 100)
                throw new ArgumentOutOfRangeException("PercentileInc: specified percentile must be between 0 and 100, inclusive");
            else if (pcnt != this.percentile)
                throw new ArgumentException(
                    string.Format("PercentileInc: specified percentile must be constant between rows (got {0:G} and {1:G}).", this.percentile, pcnt.Value));
        }

        public void Merge(PercentileInc Group)
        {
            if (this.theNumbers.Count + Group.theNumbers.Count > Constants.maxterms)
                throw new Exception(string.Format("PercentileInc: too many rows - maximum permitted row count is {0:#,###}.", Constants.maxterms));

            // As in the quartile aggregates, the sentinel lets an empty group merge without a
            // mismatch.
            if (Group.percentile != -1)
            {
                if (this.percentile == -1)
                    this.percentile = Group.percentile;
                else if (this.percentile != Group.percentile)
                    throw new ArgumentException(
                        string.Format("PercentileInc: specified percentile must be constant between rows (got {0:G} and {1:G}).", this.percentile, Group.percentile));
            }

            this.theNumbers.AddRange(Group.theNumbers);
        }

        public SqlDouble Terminate()
        {
            if (this.theNumbers.Count == 0) 
                return SqlDouble.Null;
            if (this.theNumbers.Count == 1)
                return this.theNumbers[0];
            this.theNumbers.Sort();
            int nOb = this.theNumbers.Count;
            // For n = 5 and p = 30 the position is 0.3·4 + 1 = 2.2, so ind = 2 and frac = 0.2, and
            // the result is 0.8·x1 + 0.2·x2.
            double frac = (this.percentile*(nOb - 1)/100) + 1;
            int ind = (int) frac;
            frac -= ind;
            double d;
            // At p = 100 the position is exactly n, and this branch returns the last element
            // instead of reading theNumbers[n].
            if (frac == 0)
                d = this.theNumbers[ind - 1];
            else
                d = this.theNumbers[ind - 1]*(1 - frac) + this.theNumbers[ind]*frac;
            return new SqlDouble(d);
        }

        public void Write(System.IO.BinaryWriter w)
        {
            Guid theGuid = System.Guid.NewGuid();
            try
            {
                theLists.Add(theGuid, this.theNumbers);
                w.Write(theGuid.ToByteArray());
                w.Write(this.percentile);
            }
            catch (Exception ex)
            {
                if (theLists.ContainsKey(theGuid)) theLists.Remove(theGuid);
                throw new Exception(ex.ToString());
            }
        }

        public void Read(System.IO.BinaryReader r)
        {
            Guid gd = new Guid(r.ReadBytes(16));
            try
            {
                this.percentile = r.ReadDouble();
                this.theNumbers = theLists[gd];
            }
            finally
            {
                theLists.Remove(gd);
            }
        }
    }

    /// <summary>
    /// Inclusive percentile rank of a fixed comparison value within the column, found by counting
    /// values below, equal to and above it and interpolating between the nearest neighbours when no
    /// value equals it.
    /// </summary>
    [SqlUserDefinedAggregate(
        Format.Native
    )]
    public struct PercentileRankInc
    {
        /// <summary>
        /// The counts are below, equal to and above rankee; inferior is the largest value below it
        /// and superior the smallest value above it.
        /// </summary>
        long above;
        long below;
        long same;
        double rankee;
        double inferior;
        double superior;

        public void Init()
        {
            this.above = 0;
            this.below = 0;
            this.same = 0;
            // double.MinValue and double.MaxValue are the most negative and most positive finite
            // doubles, so any real neighbour replaces them.
            this.inferior = double.MinValue;
            this.superior = double.MaxValue;
        }

        public void Accumulate(tuple_2 DDValue)
        {
            SqlDouble value = Tuples.GetDouble(DDValue.v1);
            SqlDouble value2 = Tuples.GetDouble(DDValue.v2);
            if (value.IsNull || value2.IsNull)
                throw new Exception("PercentileRankInc: Null value encountered - all values must be non-null");
            // Zero total count means no row has been seen yet, so this row's comparison value
            // becomes the fixed rankee.
            if (this.above + this.below + this.same == 0)
            {
                this.rankee = value2.Value;
            }
            else if (this.rankee != value2)
                throw new ArgumentException(
                    string.Format(
                        "PercentileRankInc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.",
                        this.rankee, value2.Value));

            // Each value lands in exactly one of the three counts, and the nearest neighbours on
            // each side are tracked as it goes.
            if (value < this.rankee)
            {
                below++;
                if (value > this.inferior) this.inferior = value.Value;
            }
            else if (value > this.rankee)
            {
                above++;
                if (value < this.superior) this.superior = value.Value;
            }
            else
                same++;
        }

        public void Merge(PercentileRankInc Group)
        {
            // An empty side adopts the other side's rankee; a mismatch throws only when both sides
            // have counted rows.
            if (this.above + this.below + this.same == 0)
            {
                this.rankee = Group.rankee;
            }
            else if ((Group.above + Group.below + Group.same > 0) && (this.rankee != Group.rankee))
                throw new ArgumentException(
                    string.Format(
                        "PercentileRankInc: the supplied comparison value has changed from {0:G} to {1:G}. It should be constant.",
                        this.rankee, Group.rankee));

            this.above += Group.above;
            this.below += Group.below;
            this.same += Group.same;
            if (Group.superior < this.superior) this.superior = Group.superior;
            if (Group.inferior > this.inferior) this.inferior = Group.inferior;
        }

        public SqlDouble Terminate()
        {
            // Null unless at least one value is at or above rankee and at least one is at or below
            // it, so rankee must fall within the data's range.
            if (this.above + this.same == 0 || this.below + this.same == 0)
                return SqlDouble.Null;

            // For values 1, 2, 4, 5 and rankee 3: same = 0, so rank = 2 − 1 + (3 − 2)/(4 − 2) =
            // 1.5 over rankden 3, giving 0.5; with an exact match the rank is simply the count
            // below, divided by n − 1.
            double rank = this.same == 0 ? this.below - 1 : this.below;
            double rankden = this.above + this.below + this.same - 1;
            if (this.same == 0)
            {
                rank += (this.rankee - this.inferior)/(this.superior - this.inferior);
            }
            return new SqlDouble(rank/rankden);
        }
    }
}
