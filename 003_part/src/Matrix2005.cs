/*
 * Stores a matrix as a SQL Server user-defined type: a list of Element objects, each holding a
 * 1-based row, column and double value, plus row and column counts and a null flag. Parse turns
 * text into this form, and ToString turns it back into text. Read and Write give the binary form
 * that SQL Server stores. The algebra methods come in pairs: an instance method calls a static
 * underscore method, which usually builds or clones a new matrix rather than changing its input.
 * The GetMatrix aggregate builds a matrix from (row, column, value) rows, then checks at the end
 * that every cell is present.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using SQLMath;
using Elements = System.Collections.Generic.List<Element>;
using permlistint = System.Collections.Generic.List<int>;

// MATRIX algebra 2005-specific bits

[Serializable]
[SqlUserDefinedType(Format.UserDefined, MaxByteSize = 8000)]
public struct Matrix : INullable, IBinarySerialize
{
    /// <summary>
    /// Holds one element per cell, and every lookup searches it by row and column, so the order of
    /// the list does not matter to reads and each lookup is a linear scan. Copying the struct
    /// copies only the list reference, so copies share the same Element objects; that is why
    /// changing operations work on a Clone.
    /// </summary>
    internal List<Element> matrix;
    /// <summary>
    /// Nothing recomputes nrows and ncols from the list, so code that adds or removes elements must
    /// set them itself, as _Inverse does.
    /// </summary>
    internal int nrows;
    internal int ncols;
    internal bool m_Null;

    /// <summary>
    /// Builds the text row by row: cells are joined with ",\t" and rows with " /\n", so a 2x2
    /// matrix [1,2;3,4] gives "1,\t2 /\n3,\t4". Parse can read this back because '/' separates rows
    /// and each cell is trimmed.
    /// </summary>
    override public string ToString()
    {
        string result = "";
        for (int r = 0; r < nrows; r++)
            for (int c = 0; c < ncols; c++)
            {
                if (r > 0 && c == 0)
                    result += " /\n";
                else if (c > 0)
                    result += ",\t";
                result += matrix.Find(p => p.row == r + 1 && p.col == c + 1).value.ToString();
            }
        return result;
    }

    // ---------------

    public bool IsNull { get { return m_Null; } }
    /// <summary>
    /// Only the flag is set, so Null has no element list and zero rows and columns.
    /// </summary>
    public static Matrix Null { get { return new Matrix() { m_Null = true }; } }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static Matrix Parse(SqlString s)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (s.IsNull)
            return Null;
        Matrix result = new Matrix();
        result.m_Null = false;
        result.matrix = new List<Element>();
        // For example, "1,2/3,4" splits into rows "1,2" and "3,4", giving a 2x2 matrix with
        // elements (1,1,1), (1,2,2), (2,1,3), (2,2,4) in row-major order.
        string[] rows = s.Value.Split(new char[] { '/', '|', '\\' });
        result.nrows = rows.Length;
        for (int r = 0; r < rows.Length; r++)
        {
            string row = rows[r];
            string[] cols = row.Split(
                 new char[] { ',' });
            // The first row fixes the column count, and every later row must match it. A cell that
            // is empty or not numeric after trimming fails TryParse and throws.
            if (r == 0)
                result.ncols = cols.Length;
            else if (result.ncols != cols.Length)
                throw new ArgumentException(
                    string.Format("Matrix: uneven rows supplied: row 1 has {0:G} columns and row {1:G} has {2:G} columns.", result.ncols, r, cols.Length));
            for (int c = 0; c < cols.Length; c++)
            {
                string val = cols[c];
                double dval;
                if (!double.TryParse(val.Trim(), out dval))
                    throw new ArgumentException(
                        string.Format("Matrix: could not parse supplied element {0:G} as a number", val.Trim()));
                result.matrix.Add(new Element(r + 1, c + 1, dval));
            }
        }
        return result;
    }

    /// <summary>
    /// Fields must be read in exactly the order Write writes them. The list is pre-sized to the
    /// stored element count.
    /// </summary>
    public void Read(BinaryReader r)
    {
        m_Null = r.ReadBoolean();
        nrows = r.ReadInt32();
        ncols = r.ReadInt32();
        int numels = r.ReadInt32();
        matrix = new Elements(numels);
        for (int i = 0; i < numels; i++)
            matrix.Add(new Element(r.ReadInt32(), r.ReadInt32(), r.ReadDouble()));
    }

    /// <summary>
    /// Layout: a 1-byte flag, three 4-byte ints, then 16 bytes per element. Under MaxByteSize 8000
    /// this allows at most 499 elements (13 + 16n ≤ 8000), so a 22x22 matrix (484 elements) fits
    /// and a 23x23 matrix (529) does not.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        w.Write(m_Null);
        w.Write(nrows);
        w.Write(ncols);
        w.Write(matrix.Count);
        foreach (Element v in matrix)
        {
            w.Write(v.row);
            w.Write(v.col);
            w.Write(v.value);
        }
    }

    /// <summary>
    /// As a table-valued function, SQL Server enumerates the returned list and calls ParseDataRow
    /// on each item to fill the row, column and value columns. Rows come out in list order, which
    /// is row-major for a parsed matrix.
    /// </summary>
    [SqlFunction
        (FillRowMethodName = "ParseDataRow", TableDefinition = "[row] INT, [column] INT, [value] FLOAT", SystemDataAccess = SystemDataAccessKind.Read)]
    public static System.Collections.IEnumerable
        MatrixElements(Matrix m)
    {
        SQLMath.MathFunctions.ValidateKey();
        return m.matrix;
    }

    /// <summary>
    /// Each item is one Element from the list that MatrixElements returns.
    /// </summary>
    public static void ParseDataRow(Object item,
                out int row, out int column,
                out double value)
    {
        Element el = (Element)item;
        row = el.row;
        column = el.col;
        value = el.value;
    }

    public static int _Rows(Matrix m)
    {
        return m.nrows;
    }

    public int Rows()
    {
        return nrows;
    }

    public static int _Columns(Matrix m)
    {
        return m.ncols;
    }

    public int Columns()
    {
        return ncols;
    }

    /// <summary>
    /// Linear scan of the elements. GetMatrix.Terminate uses it to check coverage.
    /// </summary>
    internal bool Exists(int r, int c)
    {
        return matrix.Exists(p => (p.row == r && p.col == c));
    }

    /// <summary>
    /// Changes the Element object in place, so the new value is seen through every matrix copy that
    /// shares this list. It throws if (r, c) is outside the matrix, for example (3,1) on a 2x2.
    /// </summary>
    [SqlMethod(IsMutator = true, SystemDataAccess = SystemDataAccessKind.Read)]
    public void SetElement(int r, int c, double v)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (!matrix.Exists(p => (p.row == r && p.col == c)))
            throw new Exception(string.Format("Matrix does not contain an element at ({0:G}, {1:G})",
                r, c));
        matrix.Find(p => p.row == r && p.col == c).value = v;
    }

    public double At(int r, int c)
    {
        return _At(this, r, c);
    }

    /// <summary>
    /// Indices are 1-based. Each call searches the whole list, so loops that call At for every cell
    /// cost time in proportion to the element count squared.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public static double _At(Matrix m, int r, int c)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (!m.matrix.Exists(p => (p.row == r && p.col == c)))
            throw new Exception(string.Format("Matrix does not contain an element at ({0:G}, {1:G})",
              r, c));
        return m.matrix.Find(p => p.row == r && p.col == c).value;
    }

    public Boolean Equals(Matrix b)
    {
        return _Equals(this, b).Value;
    }

    /// <summary>
    /// The shapes must match first. Values are compared with exact double equality, so 0.1+0.2 and
    /// 0.3 count as different. Both breaks stop the loops at the first mismatch.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static SqlBoolean _Equals(Matrix a, Matrix b)
    {
        Boolean result = true;
        SQLMath.MathFunctions.ValidateKey();
        if (a.ncols != b.ncols || a.nrows != b.nrows)
            result = false;
        else
        {
            for (int i = 1; i <= a.nrows; i++)
            {
                for (int j = 1; j <= a.ncols; j++)
                {
                    if (a.At(i, j) != b.At(i, j))
                    {
                        result = false;
                        break;
                    }
                }
                if (!result)
                    break;
            }
        }

        return new SqlBoolean(result);
    }

    public double Determ()
    {
        return _Determ(this);
    }

    /// <summary>
    /// Reduces a copy to upper-triangular form by elimination and returns the product of its
    /// diagonal times the row-swap sign. If some column has no nonzero pivot at or below the
    /// diagonal, it instead sums over all permutations of the partly reduced copy.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static double _Determ(Matrix m)
    {

        Boolean ok = true;
        double result = 0;
        int sign = 1;
        SQLMath.MathFunctions.ValidateKey();
        if (m.nrows != m.ncols)
            throw new Exception(
                string.Format("Matrix Determ: matrix must be square to have a determinant - got {0:G} rows and {1:G} columns",
                 m.nrows, m.ncols));

        // The elimination works on a copy of the elements, so the matrix passed in is left as it was.
        m = new Matrix() { matrix = m.matrix.ConvertAll(e => new Element(e.row, e.col, e.value)), nrows = m.nrows, ncols = m.ncols };

        // The last row needs no elimination below it. A 1x1 matrix skips the loop and returns its
        // only element.
        for (int n = 1; n < m.nrows; n++)
        {
            int k = n;
            // This looks for a row at or below n with a nonzero entry in column n. k never passes
            // nrows, so the check that follows sees a real element.
            while (m.matrix.Find(p => p.row == k && p.col == n).value == 0 && k < m.nrows)
                k++;
            if (m.matrix.Find(p => p.row == k && p.col == n).value == 0)
            {
                ok = false;
                break;
            }
            // The pivot row k is swapped into row n. A row swap flips the sign of the
            // determinant.
            if (k > n)
            {
                sign = -sign;
                for (int j = 1; j <= m.ncols; j++)
                {
                    Element top = m.matrix.Find(p => p.row == n && p.col == j);
                    Element pivot = m.matrix.Find(p => p.row == k && p.col == j);
                    double temp = top.value;
                    top.value = pivot.value;
                    pivot.value = temp;
                }
            }
            for (int i = n + 1; i <= m.nrows; i++)
            {
                // The scale is chosen so that adding scale times row n zeroes column n in row i.
                // For example, a pivot of 2 and an entry of 4 give a scale of -2.
                double scale = -m.matrix.Find(p => p.row == i && p.col == n).value / m.matrix.Find(p => p.row == n && p.col == n).value;
                for (int j = 1; j <= m.ncols; j++)
                {
                    Element source = m.matrix.Find(p => p.row == n && p.col == j);
                    Element target = m.matrix.Find(p => p.row == i && p.col == j);
                    target.value += source.value * scale;
                }
            }
        }
        // Trace [[0,1],[2,3]]: column 1 has 0 at the top, so k moves to 2 and the rows swap,
        // making sign -1 and giving [[2,3],[0,1]]. The scale for row 2 is 0, so the diagonal
        // product is 2 and the result is -2.
        if (ok)
        {
            result = 1;
            for (int i = 1; i <= m.nrows; i++)
                result *= m.matrix.Find(p => p.row == i && p.col == i).value;
            return sign * result;
        }
        else
        {
            // l starts as the identity order [1..n], with sgn +1. Each term multiplies the entries
            // (i, l[i-1]) over all rows. nextPerm supplies the rest of the orders and returns null
            // after the last, which ends the loop. That is n! terms in all, for example 24 for a
            // 4x4 matrix.
            List<int> l = new List<int>();
            for (int i = 1; i <= m.nrows; i++)
                l.Add(i);
            int sgn = 1;
            while (l != null)
            {
                double product = 1;
                for (int i = 1; i <= m.ncols; i++)
                    product *= m.matrix.Find(p => p.row == i && p.col == l[i - 1]).value;
                result += sgn * product;
                l = nextPerm(l, ref sgn);
            }


            return sign * result;
        }
    }

    /// <summary>
    /// Returns a new list and leaves inlist unchanged. p is the rightmost position with list[p]
    /// &lt; list[p+1]; if there is none, the list is descending, which is the last permutation. q
    /// is the rightmost position holding a value greater than list[p].
    /// </summary>
    private static List<int> nextPerm(List<int> inlist, ref int sgn)
    {
        // nonrecursive lexicographic permutation generation
        // produces n!-1 permutations, note - no identity element ( = the original sequence permutation)
        List<int> list = new List<int>(inlist);
        int size = inlist.Count;
        int p = size - 2;
        int q = size - 1;
        bool foundPor = false;
        for (; p >= 0; p--)
        {
            if (list[p] < list[p + 1])
            {
                foundPor = true;
                break;
            }
        }
        if (!foundPor) return null;
        while (q >= 0)
        {
            if (list[p] < list[q]) break;
            q--;
        }
        int tmp = list[q];
        list[q] = list[p];
        list[p] = tmp;
        list.Reverse(p + 1, size - (p + 1));
        // The swap is one transposition, and reversing m elements takes m/2 swaps (integer
        // division), so np = 1 + m/2. An odd np flips the sign. For example, [1,2,3] becomes
        // [1,3,2] with m=1 and np=1, so sgn becomes -1; [1,3,2] then becomes [2,1,3] with m=2 and
        // np=2, so sgn stays -1.
        int np = (size - (p + 1)) / 2 + 1;
        if ((np & 1) > 0) sgn = -sgn;
        return list;
    }


    public Matrix Transpose()
    {
        return _Transpose(this);
    }

    /// <summary>
    /// Swaps row and column in every element of a clone and swaps the counts. The order of the list
    /// is left alone, since lookups search by index anyway.
    /// </summary>
    public static Matrix _Transpose(Matrix a)
    {
        Matrix result = a.Clone();
        int temp;
        foreach (Element el in result.matrix)
        {
            temp = el.row;
            el.row = el.col;
            el.col = temp;
        }
        temp = result.ncols;
        result.ncols = result.nrows;
        result.nrows = temp;
        return result;

    }

    public Matrix Scale(double d)
    {
        return _Scale(this, d);
    }

    /// <summary>
    /// Multiplies every value of a clone, so a is unchanged.
    /// </summary>
    public static Matrix _Scale(Matrix a, double d)
    {
        Matrix result = a.Clone();
        foreach (Element el in result.matrix)
            el.value *= d;
        return result;
    }

    public Matrix Mult(Matrix b)
    {
        return _Mult(this, b);
    }

    /// <summary>
    /// An r×n matrix times an n×c matrix gives r×c, and each entry sums n products; for example,
    /// 2x3 times 3x4 gives 2x4, whose 8 entries each take 3 products. The result is null only when
    /// both inputs are null.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static Matrix _Mult(Matrix a, Matrix b)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (a.ncols != b.nrows)
            throw new ArgumentException(
                string.Format("MMult: the number of columns in Matrix A ({0:G}) does not match the number of rows in Matrix B ({1:G}).",
                a.ncols, b.nrows));
        else
        {
            Matrix result = new Matrix();
            result.matrix = new List<Element>();
            result.m_Null = (a.m_Null && b.m_Null);
            for (int r = 1; r <= a.nrows; r++)
                for (int c = 1; c <= b.ncols; c++)
                {
                    double v = 0;
                    for (int i = 1; i <= a.ncols; i++)
                        v += a.At(r, i) * b.At(i, c);
                    result.matrix.Add(new Element(r, c, v));
                }
            result.nrows = a.nrows;
            result.ncols = b.ncols;
            return result;
        }
    }

    public Matrix Add(Matrix b)
    {
        return _Add(this, b);
    }

    /// <summary>
    /// Shapes must match exactly. Each cell is the sum of the matching cells, added in row-major
    /// order. _Sub follows the same steps with subtraction.
    /// </summary>
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static Matrix _Add(Matrix a, Matrix b)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (a.nrows != b.nrows || a.ncols != b.ncols)
            throw new ArgumentException(
                string.Format("MAdd: Matrix A ({0:G} x {1:G}) does not have the same shape as Matrix B ({2:G} x {3:G}).",
                a.nrows, a.ncols, b.nrows, b.ncols));
        else
        {
            Matrix result = new Matrix();
            result.matrix = new List<Element>();
            result.m_Null = (a.m_Null && b.m_Null);
            for (int r = 1; r <= a.nrows; r++)
                for (int c = 1; c <= a.ncols; c++)
                    result.matrix.Add(new Element(r, c, a.At(r, c) + b.At(r, c)));
            result.nrows = a.nrows;
            result.ncols = a.ncols;
            return result;
        }
    }

    public Matrix Sub(Matrix b)
    {
        return _Sub(this, b);
    }

    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static Matrix _Sub(Matrix a, Matrix b)
    {
        SQLMath.MathFunctions.ValidateKey();
        if (a.nrows != b.nrows || a.ncols != b.ncols)
            throw new ArgumentException(
                string.Format("MSub: Matrix A ({0:G} x {1:G}) does not have the same shape as Matrix B ({2:G} x {3:G}).",
                a.nrows, a.ncols, b.nrows, b.ncols));
        else
        {
            Matrix result = new Matrix();
            result.matrix = new List<Element>();
            result.m_Null = (a.m_Null && b.m_Null);
            for (int r = 1; r <= a.nrows; r++)
                for (int c = 1; c <= a.ncols; c++)
                    result.matrix.Add(new Element(r, c, a.At(r, c) - b.At(r, c)));
            result.nrows = a.nrows;
            result.ncols = a.ncols;
            return result;
        }
    }

    public Matrix Clone()
    {
        return _Clone(this);
    }
    [SqlMethod(SystemDataAccess = SystemDataAccessKind.Read)]
    public
        static Matrix _Clone(Matrix a)
    {
        SQLMath.MathFunctions.ValidateKey();
        // A new list of new Element objects is built, so changing the copy leaves a as it was.
        return new Matrix()
        {
            matrix = a.matrix.ConvertAll(e => new Element(e.row, e.col, e.value)),
            ncols = a.ncols,
            nrows = a.nrows,
            m_Null = a.m_Null
        };
    }

    // Top row is index 1, left is index 1


    public static Matrix _SwapRows(Matrix m, int a, int b)
    {
        // Works on a clone, so m is unchanged. temp keeps row a's value before it is overwritten.
        // At and SetElement throw if a or b is not a row between 1 and nrows.
        Matrix result = m.Clone();
        for (int i = 1; i <= result.ncols; i++)
        {
            double temp = result.At(a, i);
            result.SetElement(a, i, result.At(b, i));
            result.SetElement(b, i, temp);
        }
        return result;
    }

    public Matrix SwapRows(int a, int b)
    {
        return _SwapRows(this, a, b);
    }
    /// <summary>
    /// Same steps as _SwapRows, applied down each column.
    /// </summary>
    public static Matrix _SwapColumns(Matrix m, int a, int b)
    {
        Matrix result = m.Clone();
        for (int i = 1; i <= result.nrows; i++)
        {
            double temp = result.At(i, a);
            result.SetElement(i, a, result.At(i, b));
            result.SetElement(i, b, temp);
        }
        return result;
    }
    public Matrix SwapColumns(int a, int b)
    {
        return _SwapColumns(this, a, b);
    }
    /// <summary>
    /// Multiplies each entry of row r in a clone. r must be between 1 and nrows.
    /// </summary>
    public static Matrix _ScaleRow(Matrix m, int r, double d)
    {
        Matrix result = m.Clone();
        for (int i = 1; i <= result.ncols; i++)
            result.matrix.Find(p => p.row == r && p.col == i).value *= d;
        return result;
    }
    public Matrix ScaleRow(int r, double d)
    {
        return _ScaleRow(this, r, d);
    }
    public static Matrix _ScaleColumn(Matrix m, int c, double d)
    {
        Matrix result = m.Clone();
        for (int i = 1; i <= result.nrows; i++)
            result.matrix.Find(p => p.col == c && p.row == i).value *= d;
        return result;
    }

    public Matrix ScaleColumn(int c, double d)
    {
        return _ScaleColumn(this, c, d);
    }

    public Matrix RREchelon()
    {
        return _RREchelon(this);
    }

    /// <summary>
    /// Gauss-Jordan reduction on a clone. h is the current pivot column, and each row r in turn
    /// gets a pivot of 1, with zeros above and below it.
    /// </summary>
    public static Matrix _RREchelon(Matrix a)
    {
        Matrix result = a.Clone();
        int h = 1; // starting column
        int k = result.nrows; // actual number of rows
        int l = result.ncols;  // actual number of columns
        for (int r = 1; r <= k; r++)
        {
            if (l < h) break;
            int i = r;
            // Looks for a nonzero entry at or below row r in column h. If none exists, it moves to
            // the next column and restarts at r. If the columns run out, the rows that remain are
            // all zero and the result is returned.
            while (result.At(i, h) == 0)
            {
                i = i + 1;
                if (i > k)
                {
                    i = r;
                    h = h + 1;
                    if (l < h) return result;
                }
            }
            // SwapRows returns a new clone, which replaces result.
            if (i != r) result = result.SwapRows(i, r);
            // f is read before the loop because the loop overwrites At(r, h) itself when j equals
            // h. After the division the pivot is 1.
            double f = result.At(r, h);
            for (int j = 1; j <= l; j++)
                result.SetElement(r, j, result.At(r, j) / f);
            for (int q = 1; q <= k; q++)
            {
                if (q != r)
                {
                    // f is read before the loop for the same reason. Subtracting f times the pivot
                    // row zeroes column h in every other row, above as well as below.
                    f = result.At(q, h);
                    for (int j = 1; j <= l; j++)
                        result.SetElement(q, j, result.At(q, j) - f * result.At(r, j));
                }
            }

            // Trace [[0,2],[1,1]]: rows swap to [[1,1],[0,2]]; row 2 already has 0 in column 1.
            // Next, row 2 is divided by 2 to give [0,1], and row 1 minus row 2 gives [1,0], which
            // leaves the identity.
            h++;
        }
        return result;
    }

    public Matrix Inverse()
    {
        return _Inverse(this);
    }

    /// <summary>
    /// Reduces [a | I] to reduced row echelon form. The right half then holds the inverse, which is
    /// moved into columns 1..N.
    /// </summary>
    public static Matrix _Inverse(Matrix a)
    {
        if (a.nrows != a.ncols)
            throw new ArgumentException(
                string.Format("Inverse: Matrix ({0:G} x {1:G}) is not square).",
                a.nrows, a.ncols));
        // The comparison with zero is exact, so a nearly singular matrix with a tiny nonzero
        // determinant passes.
        if (a.Determ() == 0)
            throw new Exception("Matrix does not have an inverse: determinant is zero");
        int N = a.ncols;
        Matrix result = a.Clone();
        // Appends the identity as columns N+1..2N. For N=2 it adds (1,3,1), (1,4,0), (2,3,0) and
        // (2,4,1).
        for (int i = 1; i <= N; i++)
            for (int j = 1; j <= N; j++)
                result.matrix.Add(new Element(i, j + N, i == j ? 1 : 0));
        // ncols must be doubled before _RREchelon, which only walks columns up to ncols.
        result.ncols *= 2;
        result = _RREchelon(result);

        // After reduction, the left half of an invertible matrix is the identity. Removing it and
        // shifting the right half down by N columns leaves the inverse.
        for (int i = 1; i <= N; i++)
            for (int j = 1; j <= N; j++)
            {
                result.matrix.Remove(result.matrix.Find(p => (p.row == i && p.col == j)));
                result.matrix.Find(p => (p.row == i && p.col == j + N)).col -= N;
            }
        result.ncols /= 2;
        return result;
    }
}

/// <summary>
/// SQL aggregate that collects (row, column, value) triples into a matrix and checks at the end
/// that no cell is duplicated or missing.
/// </summary>
[Serializable]
[SqlUserDefinedAggregate(Format.UserDefined, MaxByteSize = 8000)]
public struct GetMatrix : IBinarySerialize
{
    private Matrix m;
    /// <summary>
    /// maxrow and maxcol track the largest indices seen, and they are copied into m.nrows and
    /// m.ncols.
    /// </summary>
    private int maxrow;
    private int maxcol;
    /// <summary>
    /// Starting as null with an empty list means a group with no rows ends as Matrix.Null.
    /// </summary>
    public void Init()
    {
        m = new Matrix();
        m.matrix = new List<Element>();
        maxrow = maxcol = 0;
        m.m_Null = true; // null until we see a row
    }

    public void Accumulate(SqlTriple input)
    {
        SqlDouble val;
        SqlInt32 row;
        SqlInt32 col;

        row = Tuples.GetInt(input.FirstValue);
        col = Tuples.GetInt(input.SecondValue);
        val = Tuples.GetDouble(input.ThirdValue);

        if (row.Value < 1)
            throw new Exception(
                string.Format("GetMatrix: row numbers must be > 0 (got {0:G})", row.Value));
        if (col.Value < 1)
            throw new Exception(
                string.Format("GetMatrix: column numbers must be > 0 (got {0:G})", col.Value));
        // The duplicate check scans every element so far, so the checks for n rows cost time in
        // proportion to n squared.
        if (m.matrix.Exists(p => p.row == row.Value && p.col == col.Value))
            throw new Exception(
                string.Format("GetMatrix: duplicate element encountered for element ({0:G}, {1:G}). Each element must be specified only once",
                row.Value, col.Value));

        if (row > maxrow)
            maxrow = row.Value;
        if (col > maxcol)
            maxcol = col.Value;
        m.matrix.Add(new Element(row.Value, col.Value, val.Value));
        // Copying the maxima into m on each row lets Write, which stores only m, carry them, so
        // Read can restore maxrow and maxcol.
        m.nrows = maxrow;
        m.ncols = maxcol;
        m.m_Null = false;
    }
    /// <summary>
    /// Combines a partial aggregate from another group. Any cell present in both groups is
    /// rejected.
    /// </summary>
    public void Merge(GetMatrix group)
    {
        // check for overlap
        foreach (Element e in group.m.matrix)
            if (m.matrix.Exists(p => p.row == e.row && p.col == e.col))
                throw new Exception(
                    string.Format("GetMatrix: duplicate element encountered for element ({0:G}, {1:G}). Each element must be specified only once",
                    e.row, e.col));

        m.matrix.AddRange(group.m.matrix);
        maxrow = Math.Max(maxrow, group.maxrow);
        maxcol = Math.Max(maxcol, group.maxcol);
        m.nrows = maxrow;
        m.ncols = maxcol;
        // The merged result stays null only if both parts were null.
        if (m.m_Null)
            m.m_Null = group.m.m_Null;
    }

    /// <summary>
    /// For example, the cells (1,1), (1,2) and (2,1) give maxima of 2x2, and the missing (2,2)
    /// throws.
    /// </summary>
    public Matrix Terminate()
    {
        if (m.m_Null)
            return Matrix.Null;
        m.nrows = maxrow;
        m.ncols = maxcol;
        // Accumulate rejects indices below 1, so any non-null aggregate has maxima of at least 1
        // and the loop below would also reach (1,1). This check only gives a more specific message
        // first.
        if (!m.Exists(1, 1))
            throw new Exception(
                string.Format("GetMatrix: rows and columns must be numbered starting with 1"));
        // ok, but there must also be no missing elements
        for (int r = 1; r <= maxrow; r++)
            for (int c = 1; c <= maxcol; c++)
            {
                if (!m.Exists(r, c))
                    throw new Exception(
                        string.Format("GetMatrix: matrix element at ({0:G}, {1:G}) is missing", r, c));
            }
        // if we got this far, we're sittin' pretty
        return m;
    }

    /// <summary>
    /// Only the inner matrix is stored, so maxrow and maxcol are recovered from its counts.
    /// </summary>
    public void Read(BinaryReader r)
    {
        m = new Matrix();
        m.Read(r);
        maxrow = m.nrows;
        maxcol = m.ncols;
    }

    /// <summary>
    /// Uses the same layout as Matrix.Write, so the same 499-element limit applies to partial
    /// results.
    /// </summary>
    public void Write(BinaryWriter w)
    {
        m.Write(w);
    }


}
