#region Using Directives
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.IO;
#endregion

namespace SQLStatistics
{
	/// <summary>
	/// Contains the Chi2IndTest aggregate
	/// </summary>

	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = -1)]
	public struct Chi2IndTest : IBinarySerialize
	{
		/// <summary>
		/// Number of cells accepted so far. Accumulate and Merge keep it equal to cells.Count, and
		/// Read relies on that to know how many cells follow in the stream.
		/// </summary>
		int count;
		int maxrow;
		int maxcol;
		/// <summary>
		/// One observed value at a 1-based (row, col) position in the contingency table.
		/// </summary>
		struct cell { public int row, col; public double value; public cell(int r, int c, double v) { row = r; col = c; value = v; } };
		/// <summary>
		/// A List of structs cannot be stored in Native format, so this aggregate uses UserDefined
		/// serialization with MaxByteSize -1, which allows state larger than 8000 bytes.
		/// </summary>
		List<cell> cells;

		public void Init()
		{
			count = 0;
			maxrow = 0;
			maxcol = 0;
			this.cells = new List<cell>();
		}

		public void Accumulate
		(
			SqlInt32 row,
			SqlInt32 column,
			SqlDouble actual
		)
		{
			// Nulls are rejected rather than skipped, because a skipped cell would later fail the
			// completeness check in Terminate.
			if (row.IsNull || column.IsNull || actual.IsNull)
				throw new Exception("Chi2IndTest: Null value encountered - all terms must be non-null");

			// Indices must be 1-based. Terminate walks rows and columns from 1 up to the maximum,
			// so a row or column of 0 or below would never be visited.
			if (row.Value <= 0 || column.Value <= 0)
				throw new Exception("Chi2IndTest: Row and column numbers must be > 0");

			// The count is raised before the duplicate check, but a duplicate throws and ends the
			// query, so the extra increment is never kept.
			if (++count > Constants.maxterms/2-1)
				throw new Exception(string.Format("AvgDev: Too many rows to process - maximum for this function as configured is {0:###,#}", Constants.maxterms/2-1));

			// store max row and column
			if (row.Value > maxrow) maxrow = row.Value;
			if (column.Value > maxcol) maxcol = column.Value;

			// look for a current cell with the new cell's location
			if (this.cells.Exists(p => p.row == row.Value && p.col == column.Value))
				throw new Exception(string.Format("Chi2IndTest: Duplicate cell encountered at ({0:G}, {1:G})", row.Value, column.Value));
			else
				this.cells.Add(new cell(row.Value, column.Value, actual.Value)); // store cell	
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Chi2IndTest Group)
		{
			// Rows may be split across partial aggregates. Merging sums the counts and takes the
			// larger of each maximum, so the combined state describes the whole table.
			count += Group.count;
			
			// store max row and column
			if (Group.maxrow > maxrow) maxrow = Group.maxrow;
			if (Group.maxcol > maxcol) maxcol = Group.maxcol;

			// A duplicate can also appear across groups, so each incoming cell is checked against
			// the cells already held.
			foreach (cell c in Group.cells)
			{
				// look for a current cell with the new cell's location
				if (this.cells.Exists(p => p.row == c.row && p.col == c.col))
					throw new Exception(string.Format("Chi2IndTest: Duplicate cell encountered at ({0:G}, {1:G})", c.row, c.col));
				else
					this.cells.Add(c); // store cell
			}
		}

		public SqlDouble Terminate()
		{
			double chi2, Ei, sum_col, sum_row;

			chi2 = 0.0;

			// Duplicates are rejected and every index lies between 1 and its maximum. So count
			// equal to maxrow*maxcol means every cell of the grid is present. For example, a 3x4
			// table needs exactly 12 rows.
			if (maxcol*maxrow != count)
				throw new Exception(string.Format("Chi2IndTest: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));

			// The expected counts share out the grand total by row and column.
			double total = 0.0;
			foreach (cell c in cells) total += c.value;

			// iterate over rows
			for (int i = 1; i <= maxrow; i++)
			{
				// calculate row sum
				sum_row = 0.0;
				// The row sum is recomputed for every i. Each Find is a linear scan, so Terminate
				// costs roughly the cube of the cell count.
				for (int k = 1; k <= maxcol; k++)
					sum_row += cells.Find(p => p.row == i && p.col == k).value;

				// iterate over columns
				for (int j = 1; j <= maxcol; j++)
				{
					if (!cells.Exists(p => p.row == i && p.col == j))
						throw new Exception(string.Format("Chi2IndTest: data missing for cell ({0:G}, {1:G})", i, j));

					// calculate column sum
					sum_col = 0.0;
					// The column sum is recomputed for every (i, j) pair, not cached per column.
					for (int k = 1; k <= maxrow; k++)
						sum_col += cells.Find(p => p.row == k && p.col == j).value;

					// calculate expected and test stat
					Ei = sum_row * sum_col / total;
					double Oi = cells.Find(p => p.row == i && p.col == j).value - Ei;
					// An Ei of zero gives an infinite or NaN term, which then carries into chi2.
					chi2 += Oi * Oi / Ei;
				}
			}

			// calculate degrees of freedom and probability, and report
			int df;
			// Degrees of freedom for an r x c table are (r-1)(c-1). A single row or column
			// degenerates to a goodness-of-fit test with k-1. For example, 3x4 gives 6 and 1x5
			// gives 4. A 1x1 table has no degrees of freedom and is rejected.
			if (maxrow > 1 && maxcol > 1) df = (maxrow-1) * (maxcol-1);
			else if (maxcol > 1 && maxrow == 1) df = maxcol - 1;
			else if (maxrow > 1 && maxcol == 1) df = maxrow - 1;
			else throw new Exception("Chi2IndTest: number of rows and/or number of columns must be > 1");
			
			CSBoost.Distributions.chisquared_distribution cd = new CSBoost.Distributions.chisquared_distribution(df);
			// cdfc is the upper tail P(X > chi2), so the result is the p-value and not the
			// statistic.
			double probability = cd.cdfc(chi2);	
			
			return new SqlDouble(probability);
		}

		/// <summary>
		/// The layout is count, maxrow, maxcol, then row, col and value per cell. Read must consume
		/// the fields in exactly this order.
		/// </summary>
		public void Write(BinaryWriter w)
		{
			w.Write(this.count);
			w.Write(this.maxrow);
			w.Write(this.maxcol);
			foreach (cell c in this.cells)
			{
				w.Write(c.row);
				w.Write(c.col);
				w.Write(c.value);
			}
		}

		public void Read(BinaryReader r)
		{
			// The list is rebuilt here because Read may be called on an instance whose Init was
			// never run.
			this.cells = new List<cell>();
			this.count = r.ReadInt32();
			this.maxrow = r.ReadInt32();
			this.maxcol = r.ReadInt32();
			// This assumes count matches the number of cells written by Write.
			for (int n = 0; n < this.count; n++)
				this.cells.Add(new cell(r.ReadInt32(), r.ReadInt32(), r.ReadDouble()));
		}
	}

	/// <summary>
	/// Same accumulation as Chi2IndTest, but Terminate returns the chi-squared statistic itself
	/// instead of its p-value.
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.UserDefined, MaxByteSize = -1)]
	public struct Chi2IndStat : IBinarySerialize
	{
		int count;
		int maxrow;
		int maxcol;
		struct cell { public int row, col; public double value; public cell(int r, int c, double v) { row = r; col = c; value = v; } };
		List<cell> cells;

		public void Init()
		{
			count = 0;
			maxrow = 0;
			maxcol = 0;
			this.cells = new List<cell>();
		}

		public void Accumulate
		(
			SqlInt32 row,
			SqlInt32 column,
			SqlDouble actual
		)
		{
			if (row.IsNull || column.IsNull || actual.IsNull)
				throw new Exception("Chi2IndStat: Null value encountered - all terms must be non-null");

			if (row.Value <= 0 || column.Value <= 0)
				throw new Exception("Chi2IndStat: Row and column numbers must be > 0");

			if (++count > Constants.maxterms/2-1)
				throw new Exception(string.Format("AvgDev: Too many rows to process - maximum for this function as configured is {0:###,#}", Constants.maxterms/2-1));

			// store max row and column
			if (row.Value > maxrow) maxrow = row.Value;
			if (column.Value > maxcol) maxcol = column.Value;

			// look for a current cell with the new cell's location
			if (this.cells.Exists(p => p.row == row.Value && p.col == column.Value))
				throw new Exception(string.Format("Chi2IndStat: Duplicate cell encountered at ({0:G}, {1:G})", row.Value, column.Value));
			else
				this.cells.Add(new cell(row.Value, column.Value, actual.Value)); // store cell	
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Chi2IndStat Group)
		{
			count += Group.count;
			
			// store max row and column
			if (Group.maxrow > maxrow) maxrow = Group.maxrow;
			if (Group.maxcol > maxcol) maxcol = Group.maxcol;

			foreach (cell c in Group.cells)
			{
				// look for a current cell with the new cell's location
				if (this.cells.Exists(p => p.row == c.row && p.col == c.col))
					throw new Exception(string.Format("Chi2IndStat: Duplicate cell encountered at ({0:G}, {1:G})", c.row, c.col));
				else
					this.cells.Add(c); // store cell
			}
		}

		public SqlDouble Terminate()
		{
			double chi2, Ei, sum_col, sum_row;

			chi2 = 0.0;

			// A missing or extra cell makes the grid incomplete, so no statistic is returned for
			// it.
			if (maxcol*maxrow != count)
				throw new Exception(string.Format("Chi2IndStat: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));

			// The expected counts share out the grand total by row and column.
			double total = 0.0;
			foreach (cell c in cells) total += c.value;

			// iterate over rows
			for (int i = 1; i <= maxrow; i++)
			{
				// calculate row sum
				sum_row = 0.0;
				for (int k = 1; k <= maxcol; k++)
					sum_row += cells.Find(p => p.row == i && p.col == k).value;

				// iterate over columns
				for (int j = 1; j <= maxcol; j++)
				{
					if (!cells.Exists(p => p.row == i && p.col == j))
						throw new Exception(string.Format("Chi2IndStat: data missing for cell ({0:G}, {1:G})", i, j));

					// calculate column sum
					sum_col = 0.0;
					for (int k = 1; k <= maxrow; k++)
						sum_col += cells.Find(p => p.row == k && p.col == j).value;

					// calculate expected and test stat
					Ei = sum_row * sum_col / total;
					double Oi = cells.Find(p => p.row == i && p.col == j).value - Ei;
					chi2 += Oi * Oi / Ei;
				}
			}

			// return chi2 test statistic
			return new SqlDouble(chi2);
		}

		public void Write(BinaryWriter w)
		{
			w.Write(this.count);
			w.Write(this.maxrow);
			w.Write(this.maxcol);
			foreach (cell c in this.cells)
			{
				w.Write(c.row);
				w.Write(c.col);
				w.Write(c.value);
			}
		}

		public void Read(BinaryReader r)
		{
			this.cells = new List<cell>();
			this.count = r.ReadInt32();
			this.maxrow = r.ReadInt32();
			this.maxcol = r.ReadInt32();
			for (int n = 0; n < this.count; n++)
				this.cells.Add(new cell(r.ReadInt32(), r.ReadInt32(), r.ReadDouble()));
		}
	}

	/// <summary>
	/// Contains the Chi2 aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Chi2Stat
	{
		/// <summary>
		/// Running sum of (A-E)^2/E over all rows. Only sums and maxima are kept, so the state fits
		/// Native format.
		/// </summary>
		double total;
		int count;
		int maxrow;
		int maxcol;

		public void Init()
		{
			this.total = 0.0;
			this.count = 0;
			maxrow = 0;
			maxcol = 0;
		}

		public void Accumulate
		(
			SqlInt32 row,
			SqlInt32 column,
			SqlDouble actual,
			SqlDouble expected
		)
		{
			if (row.IsNull || column.IsNull || actual.IsNull || expected.IsNull)
				throw new Exception("Chi2Stat: Null value encountered - all terms must be non-null");

			// Row and column only size the grid for the completeness check in Terminate. The
			// statistic itself does not depend on them.
			if (row.Value <= 0 || column.Value <= 0)
				throw new Exception("Chi2Stat: Row and column numbers must be > 0");

			if (row.Value > maxrow) maxrow = row.Value;
			if (column.Value > maxcol) maxcol = column.Value;

			this.count++;
			// get parameters into doubles for reuse
			double A = actual.Value;
			double E = expected.Value;
			double d = A - E;
			// An expected value of zero makes this term infinite or NaN. For example, A=8 and E=10
			// adds 4/10 = 0.4.
			this.total += d*d/E;
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Chi2Stat Group)
		{
			this.total += Group.total;
			this.count += Group.count;

			// maintain maxrow and maxcol across all data points
			if (Group.maxrow > maxrow) maxrow = Group.maxrow;
			if (Group.maxcol > maxcol) maxcol = Group.maxcol;
		}

		/// <summary>
		/// Duplicate positions are not tracked here. The check only compares the number of rows
		/// with the grid size.
		/// </summary>
		public SqlDouble Terminate()
		{
			// check to make sure we have all the information we expected
			if (maxcol*maxrow != count)
				throw new Exception(string.Format("Chi2Stat: data missing - for {0:G} rows and {1:G} columns {2:G} data points are required, but only {3:G} were received", maxrow, maxcol, maxcol * maxrow, count));

			// otherwise, everything is as expected, so return the test stat
			return new SqlDouble(this.total);
		}
	}

	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Pearson
	{
		/// <summary>
		/// These are raw power sums, so the correlation is computed from sums in one pass. For
		/// example, points (1,2) and (3,6) give Sx=4, Sy=8, Sxy=20, Sx2=10 and Sy2=40.
		/// </summary>
		double Sxy;
		double Sx;
		double Sy;
		double Sx2;
		double Sy2;
		long N;

		public void Init()
		{
			this.Sxy = this.Sx = this.Sy = this.Sx2 = this.Sy2 = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble KnownY, SqlDouble KnownX)
		{
			if (KnownX.IsNull || KnownY.IsNull)
				throw new Exception("Pearson: Null value encountered - all terms must be non-null");

			this.Sx += KnownX.Value;
			this.Sy += KnownY.Value;
			this.Sxy += KnownX.Value * KnownY.Value;
			this.Sx2 += KnownX.Value * KnownX.Value;
			this.Sy2 += KnownY.Value * KnownY.Value;
			this.N++;
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Pearson Group)
		{
			this.Sx += Group.Sx;
			this.Sy += Group.Sy;
			this.Sxy += Group.Sxy;
			this.Sx2 += Group.Sx2;
			this.Sy2 += Group.Sy2;
			this.N += Group.N;
		}

		public SqlDouble Terminate()
		{
			// An empty input returns NULL. One point, or a constant x or y, gives a zero
			// denominator and therefore NaN.
			if (N == 0)
				return SqlDouble.Null;

			// The numerator and denominator are the centred sums. For the example above, num =
			// 20-4*8/2 = 4 and denom = sqrt((10-8)*(40-32)) = 4, so r = 1.
			double denom = Math.Sqrt((Sx2-Sx*Sx/N) * (Sy2-Sy*Sy/N));
			double num = Sxy - Sx*Sy/N;
			return new SqlDouble(num/denom);
		}
	}

	/// <summary>
	/// Contains the RSQ aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct RSQ
	{
		/// <summary>
		/// RSQ delegates to Pearson. A nested struct is stored inline, so it still fits Native
		/// format.
		/// </summary>
		Pearson p;

		public void Init()
		{
			this.p = new Pearson();
			p.Init();
		}

		public void Accumulate(SqlDouble KnownY, SqlDouble KnownX)
		{
			// all the hard work done in Pearson structure
			if (KnownX.IsNull || KnownY.IsNull)
				throw new Exception("RSQ: Null value encountered - all terms must be non-null");

			p.Accumulate(KnownY, KnownX);
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(RSQ Group)
		{
			// all the hard work done in Pearson structure
			this.p.Merge(Group.p);
		}

		public SqlDouble Terminate()
		{
			// all the hard work done in Pearson structure
			SqlDouble pearson = p.Terminate();
			// A NULL from Pearson is passed through unchanged.
			if (pearson.IsNull)
				return pearson;

			// which equates to this
			return new SqlDouble(pearson.Value * pearson.Value);
		}
	}

	/// <summary>
	/// Contains the CoVariance aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct CoVar
	{
		/// <summary>
		/// Ex and Ey are running means, and C is the running sum of (x-meanX)(y-meanY).
		/// </summary>
		double Ex;
		double Ey;
		double C;
		long N;

		public void Init()
		{
			this.Ex = this.Ey = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble x, SqlDouble y)
		{
			if (x.IsNull || y.IsNull)
				throw new Exception("CoVar: Null value encountered - all terms must be non-null");

			// dx is taken against the old mean of x, and C then multiplies it by y's deviation
			// from the new mean. This is Welford's single-pass form. For example, (1,2) then
			// (3,6): the first point adds 0, the second adds (6-4)*2 = 4, giving C = 4.
			this.N++;
			double dx = x.Value - this.Ex;
			this.Ex += dx/this.N;
			double dy = y.Value - this.Ey;
			this.Ey += dy/this.N;

			// Solution: Kahan's and Chan's algorithm
			this.C += (y.Value-this.Ey) * dx;
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(CoVar Group)
		{
			if (Group.N == 0) return;
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively
			double dx = Group.Ex - this.Ex;
			// The order matters: C must be updated with the N values from before the merge, and
			// the means are shifted only after N has been combined.
			double dy = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + dx*dy * this.N * Group.N / (this.N + Group.N);

			// recalculate mean and number process
			this.N += Group.N;
			// The divisor is the new combined N, so each mean moves by the share of rows the
			// incoming group contributes.
			this.Ex += dx * (Group.N / (double)this.N);
			this.Ey += dy * (Group.N / (double)this.N);
		}

		public SqlDouble Terminate()
		{
			// handle special cases of 0 and 1 items
			if (N < 2)
				return SqlDouble.Null;

			// sample covariance
			return new SqlDouble(this.C / (N-1));
		}
	}

	/// <summary>
	/// Contains the Covariance aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct CoVarP
	{
		double Ex;
		double Ey;
		double C;
		/// <summary>
		/// Same state as CoVar. Only the divisor in Terminate differs.
		/// </summary>
		long N;

		public void Init()
		{
			this.Ex = this.Ey = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble x, SqlDouble y)
		{
			if (x.IsNull || y.IsNull)
				throw new Exception("CoVarP: Null value encountered - all terms must be non-null");

			this.N++;
			double dx = x.Value - this.Ex;
			this.Ex += dx/this.N;
			double dy = y.Value - this.Ey;
			this.Ey += dy/this.N;

			// Solution: Kahan's and Chan's algorithm
			this.C += (y.Value-this.Ey) * dx;
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(CoVarP Group)
		{
			if (Group.N == 0) return;
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively
			double dx = Group.Ex - this.Ex;
			double dy = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + dx*dy * this.N * Group.N / (this.N + Group.N);

			// recalculate mean and number process
			this.N += Group.N;
			this.Ex += dx * (Group.N / (double)this.N);
			this.Ey += dy * (Group.N / (double)this.N);
		}

		public SqlDouble Terminate()
		{
			// handle special case of 0 items
			if (N == 0)
				return SqlDouble.Null;

			// population covariance
			return new SqlDouble(this.C / N);
		}
	}

	/// <summary>
	/// Contains the DevSq aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct DevSq
	{
		// Most of this copied from variance, see that for comments explaining why this works, this is just variance without division by n-1
		/// <summary>
		/// mean is the mean of the rows
		/// M2 is the devsq so far
		/// </summary>
		double mean;
		double M2;
		long N;

		public void Init()
		{
			this.mean = this.M2 = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble value)
		{
			// Check if value is NULL
			if (value.IsNull)
				return;
			this.N++;
			double delta = value.Value - this.mean;
			// M2 uses delta against the old mean times the deviation from the new mean. For
			// example, 2 then 4 gives M2 = 0 + 2*1 = 2.
			this.mean += delta / this.N;
			// accumulate sum of square of the difference from the mean
			this.M2 += delta * (value.Value - mean);
		}

		public void Merge(DevSq Group)
		{
			Constants.merge_variance(ref N, ref mean, ref M2, Group.N, Group.mean, Group.M2);
		}

		public SqlDouble Terminate()
		{
			// Null if no rows
			if (N == 0)
				return SqlDouble.Null;
			// return the sum of squared deviations
			else
				return new SqlDouble(M2);
		}
	}

	/// <summary>
	/// Contains the Forecast aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Forecast
	{
		// SameAsVAR
		double Ex;
		double Ey;
		double C;
		/// <summary>
		/// M2 x = sum of (x-XBar)^2
		/// </summary>
		double M2x;
		/// <summary>
		/// the value of x to calculate at - must be consistent for all rows
		/// </summary>
		double NewX;
		/// <summary>
		/// counter of how many items we've been through
		/// </summary>
		long N;

		public void Init()
		{
			// Sameasvar 
			this.Ex = this.Ey = this.M2x = this.NewX = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble X, SqlDouble KnownY, SqlDouble KnownX)
		{
			if (X.IsNull || KnownY.IsNull || KnownX.IsNull)
				throw new ArgumentException("Forecast: null value encountered - all terms must be non-null");

			// check that First Arg is constant for this operation
			if (this.N > 0 && X.Value != NewX)
				throw new Exception(string.Format("Forecast: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, X.Value));
			// NewX is taken from the first row. Every later row must pass the same value, which is
			// compared exactly as a double.
			if (N==0) NewX = X.Value;

			// SameAsVAR
			N++;
			double y = KnownY.Value;
			double x = KnownX.Value;
			double dx = x - this.Ex;
			this.Ex += dx/this.N;
			double dy = y - this.Ey;					
			this.Ey += dy/this.N;										
			// Solution: Kahan's and Chan's algorithm			
			this.C += (y-this.Ey) * dx;			
			// M2x is updated with the same old-mean times new-mean trick used for C.
			this.M2x += (x-this.Ex) * dx;										
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Forecast Group)
		{
			// check that First Arg is constant across all input data
			if (this.N > 0 && Group.N > 0 && this.NewX != Group.NewX)
				throw new Exception(string.Format("Forecast: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, Group.NewX));
			// An empty partial state takes NewX from the group being merged, so the constant
			// survives when merging into a state that has no rows.
			if (this.N == 0 && Group.N > 0) this.NewX = Group.NewX;
			if (Group.N == 0) return;

			
			// SameAsVAR
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively).
			double delta_x = Group.Ex - this.Ex;			
			double delta_y = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + delta_x*delta_y * this.N * Group.N / ((double)this.N + Group.N);			
			this.M2x += Group.M2x + delta_x*delta_x * this.N * Group.N / ((double)this.N + Group.N);						

			// recalculate mean and number process
			this.N += Group.N;
			this.Ex += delta_x * (Group.N / (double)this.N);
			this.Ey += delta_y * (Group.N / (double)this.N);										
		}

		public SqlDouble Terminate()
		{
			// handle special case of 0 items
			if (this.N == 0)
				return SqlDouble.Null;

			// The slope is C over M2x, and the intercept is meanY - m*meanX. For example, (1,2)
			// and (3,6) give m = 4/2 = 2 and K = 4-2*2 = 0, so NewX = 5 predicts 10. A constant x
			// makes M2x zero and the division non-finite.
			double m = this.C / this.M2x;
			double K = this.Ey - (m * this.Ex);
			double T = K + (m * this.NewX);
			return new SqlDouble(T);
		}
	}

	/// <summary>
	/// Contains the STEYX aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Steyx
	{
		double Ex;
		double Ey;
		double C;
		double M2x;
		double M2y;
		long N;

		public void Init()
		{
			// The extra M2y holds the sum of squared y deviations, which the residual formula
			// needs.
			this.Ex = this.Ey = this.M2x = M2y = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble KnownY, SqlDouble KnownX)
		{
			if (KnownY.IsNull || KnownX.IsNull)
				throw new Exception("Steyx: Null value encountered - all terms must be non-null");

			// Mostly SameAsVar
			this.N++;
			double y = KnownY.Value;
			double x = KnownX.Value;
			double dx = x - this.Ex;
			this.Ex += dx/this.N;
			double dy = y - this.Ey;					
			this.Ey += dy/this.N;										
			// Solution: Kahan's and Chan's algorithm			
			this.C += (y-this.Ey) * dx;			
			this.M2x += (x-this.Ex) * dx;
			this.M2y += (y-this.Ey) * dy;					
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Steyx Group)
		{
			if (Group.N == 0) return;
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively).
			double delta_x = Group.Ex - this.Ex;			
			double delta_y = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + delta_x*delta_y * this.N * Group.N / ((double)this.N + Group.N);			
			this.M2x += Group.M2x + delta_x*delta_x * this.N * Group.N / ((double)this.N + Group.N);
			this.M2y += Group.M2y + delta_y*delta_y * this.N * Group.N / ((double)this.N + Group.N);

			// recalculate mean and number process
			this.N += Group.N;
			this.Ex += delta_x * (Group.N / (double)this.N);
			this.Ey += delta_y * (Group.N / (double)this.N);										
		}

		public SqlDouble Terminate()
		{
			// handle special case of 0 items
			if (N == 0)
				return SqlDouble.Null;

			// return standard error of the predicted y
			double rt = Math.Sqrt((this.M2y - (this.C * this.C) / this.M2x) / (this.N - 2));
			return new SqlDouble(rt);
		}
	}

	/// <summary>
	/// Contains the Growth aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct  Growth
	{
		// Also based on SameAsVAR
		double Ex;
		double Ey;
		double C;
		double M2x;
		/// <summary>
		/// the value of x to calculate at - must be consistent for all rows
		/// </summary>
		double NewX;
		/// <summary>
		/// counter of how many items we've been through
		/// </summary>
		long N;

		public void Init()
		{
			// SameasVar
			this.Ex = this.Ey = this.M2x = this.NewX = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble X, SqlDouble KnownY, SqlDouble KnownX)
		{
			if (X.IsNull || KnownY.IsNull || KnownX.IsNull)
				throw new ArgumentException("Forecast: null value encountered - all terms must be non-null");

			// check that First Arg is constant for this operation
			if (this.N > 0 && X.Value != NewX)
				throw new Exception(string.Format("Growth: value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, X.Value));
			if (N==0) NewX = X.Value;

			// SameAsVar is used to get XBar and YBar
			this.N++;			
			// The fit runs on ln(y), so KnownY must be positive. Math.Log returns negative
			// infinity for 0 and NaN for negative values.
			double y = Math.Log(KnownY.Value);
			double x = KnownX.Value;
			double dx = x - this.Ex;
			this.Ex += dx/this.N;
			double dy = y - this.Ey;					
			this.Ey += dy/this.N;										
			// Solution: Kahan's and Chan's algorithm, here I'm using C to find sum of (x-XBar * y-Ybar)
			// and M2x to get sum of (x-XBar)^2
			this.C += (y-this.Ey) * dx;			
			this.M2x += (x-this.Ex) * dx;										
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Growth Group)
		{
			// check that First Arg is constant across all input data
			if (this.N > 0 && Group.N > 0 && this.NewX != Group.NewX)
				throw new Exception(string.Format("Value of first argument must be constant - it has changed from {0:G} to {1:G}", NewX, Group.NewX));
			if (this.N == 0 && Group.N > 0) this.NewX = Group.NewX;
			if (Group.N == 0) return;

			
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively.
			// This is a simple equi-weighed addition (add current and new group together, divide by number)
			double delta_x = Group.Ex - this.Ex;			
			double delta_y = Group.Ey - this.Ey;


			// Calculation from Chan's paper, number refering to eqn from Chan's paper and the part of the
			// paper used to derive it. M2x = sumxx, C = sumxy
			// N12 = N1 + N2, this is used as a simple way of
			// saying Variance_a + Variance_b + 
			// (Number of rows of input a * number of rows of input b/ total number of rows) * (mean_a - mean_b)
			this.M2x += Group.M2x + delta_x*delta_x * this.N * Group.N / ((double)this.N + Group.N);						
			// (eqn 2.3) sumxy_12 = sumxy_1 + sumxy_2 + N1 * N2/(N1 + N2) * (xBar1 - xBar2)(yBar1 - yBar2)
			this.C += Group.C + delta_x*delta_y * this.N * Group.N / ((double)this.N + Group.N);			

			// recalculate mean and number process
			// (eqn 1.2) xBar_12 = xBar_1 + (xBar_2 - xBar_1) * N_2/N_12
			// (eqn 1.3) yBar_12 = yBar_1 + (yBar_2 - yBar_1) * N_2/N_12
			this.N += Group.N;
			this.Ex += delta_x * (Group.N / (double)this.N);
			this.Ey += delta_y * (Group.N / (double)this.N);										
		}

		public SqlDouble Terminate()
		{
			// handle special case of 0 items
			if (N == 0)
				return SqlDouble.Null;

			// The line is fitted in log space, and its prediction is exponentiated back. For
			// example, y values 2 and 8 at x = 1 and 3 give ln-slope ln(2), and NewX = 5 predicts
			// 32.
			double m = this.C / this.M2x;
			double B = this.Ey - (m * this.Ex);
			double A = Math.Exp(B + m * NewX);
			return new SqlDouble(A);
		}
	}

	/// <summary>
	/// Contains the Intercept aggregate
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Intercept
	{
		double Ex;
		double Ey;
		double C;
		double M2x;
		long N;

		public void Init()
		{
			this.Ex = this.Ey = M2x = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble KnownY, SqlDouble KnownX)
		{
			if (KnownY.IsNull || KnownX.IsNull)
				throw new Exception("Intercept: Null value encountered - all terms must be non-null");

			double y = KnownY.Value;
			double x = KnownX.Value;

			// SameAsVAR
			this.N++;
			double dx = x - this.Ex;
			this.Ex += dx/this.N;
			double dy = y - this.Ey;					
			this.Ey += dy/this.N;										

			// Solution: Kahan's and Chan's algorithm			
			this.C += (y-this.Ey) * dx;			
			this.M2x += (x-this.Ex) * dx;														
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Intercept Group)
		{
			if (Group.N == 0) return;
			// start with difference in means (recall in this case Group refers to p12 and this to p23 respectively.
			double delta_x = Group.Ex - this.Ex;			
			double delta_y = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + delta_x*delta_y * this.N * Group.N / ((double)this.N + Group.N);			
			this.M2x += Group.M2x + delta_x*delta_x * this.N * Group.N / ((double)this.N + Group.N);						

			// recalculate mean and number process
			this.N += Group.N;
			this.Ex += delta_x * (Group.N / (double)this.N);
			this.Ey += delta_y * (Group.N / (double)this.N);										
		}

		public SqlDouble Terminate()
		{
			if (N == 0)
				return SqlDouble.Null;

			// The intercept is meanY - slope*meanX. With a constant x, M2x is zero and the result
			// is not finite.
			double m = this.C / this.M2x;
			return new SqlDouble(this.Ey  -  m * this.Ex);
		}
	}

	/// <summary>
	/// Contains the SLOPE aggregate 
	/// </summary>
	[Microsoft.SqlServer.Server.SqlUserDefinedAggregate(Microsoft.SqlServer.Server.Format.Native)]
	public struct Slope
	{
		double Ex;
		double Ey;
		double C;
		double M2x;
		long N;

		public void Init()
		{
			this.Ex = this.Ey = M2x = this.C = 0.0;
			this.N = 0;
		}

		public void Accumulate(SqlDouble KnownY, SqlDouble KnownX)
		{
			if (KnownY.IsNull || KnownX.IsNull)
				throw new Exception("Slope: Null value encountered - all terms must be non-null");

			double y = KnownY.Value;
			double x = KnownX.Value;

			// SameAsVAR
			this.N++;
			double dx = x - this.Ex;
			this.Ex += dx/this.N;
			double dy = y - this.Ey;					
			this.Ey += dy/this.N;										

			// Solution: Kahan's and Chan's algorithm			
			this.C += (y-this.Ey) * dx;			
			this.M2x += (x-this.Ex) * dx;														
		}
		/// <summary>
		/// Merge is an aggregate function required for the CLR aggregate
		/// </summary>
		public void Merge(Slope Group)
		{
			if (Group.N == 0) return;
			// start with difference in means
			double delta_x = Group.Ex - this.Ex;			
			double delta_y = Group.Ey - this.Ey;

			// calculate the statistic - pretty neat algorithm from Chan's paper - check the Aggregates document for this
			this.C += Group.C + delta_x*delta_y * this.N * Group.N / ((double)this.N + Group.N);			
			this.M2x += Group.M2x + delta_x*delta_x * this.N * Group.N / ((double)this.N + Group.N);						

			// recalculate mean and number process
			this.N += Group.N;
			this.Ex += delta_x * (Group.N / (double)this.N);
			this.Ey += delta_y * (Group.N / (double)this.N);										
		}

		public SqlDouble Terminate()
		{
			if (N == 0)
				return SqlDouble.Null;

			// The slope is C over M2x, the ratio of the co-deviation sum to the x deviation sum.
			// For example, (1,2) and (3,6) give 4/2 = 2.
			double m = this.C / this.M2x;
			return new SqlDouble(m);
		}
	}
}
