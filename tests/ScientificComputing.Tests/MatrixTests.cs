using System.Linq;
using Xunit;

public class MatrixTests
{
    static string M(string printed)
    {
        // the matrix text as "a,b/c,d", without the layout spaces, and -0 as 0
        return string.Join("/", printed.Split('\n').Select(r => string.Join(",", r.TrimEnd(' ', '/').Split(',').Select(v => v.Trim() == "-0" ? "0" : v.Trim()))));
    }

    [Theory]
    [InlineData("1,2/3,4")]
    [InlineData("1,2|3,4")]
    [InlineData("1,2\\3,4")]
    public void MatrixParsesPrintsAndParsesBack(string text)
    {
        string printed = Sql.Run("type", "Matrix", text);
        Assert.Equal("1,2/3,4", M(printed));
        Assert.Equal(printed, Sql.Run("type", "Matrix", printed));
    }

    [Fact]
    public void UnevenRowsGiveTheCodesError()
    {
        Assert.StartsWith("Matrix: uneven rows supplied", Sql.Error("type", "Matrix", "1,2/3"));
    }

    [Theory]
    [InlineData("1,2,3/4,5,6", "Rows", "2")]
    [InlineData("1,2,3/4,5,6", "Columns", "3")]
    [InlineData("1,2/3,4", "At 2 1", "3")]
    [InlineData("1,2/3,4", "Equals 1,2/3,4", "True")]
    [InlineData("1,2/3,4", "Equals 1,2/3,5", "False")]
    [InlineData("1,2/3,4", "Determ", "-2")]
    [InlineData("1,2,3/4,5,6/7,8,10", "Determ", "-3")]
    [InlineData("0,2/3,4", "Determ", "-6")]
    [InlineData("0,1/0,1", "Determ", "0")]
    public void MatrixScalarMembers(string text, string call, string expected)
    {
        string[] args = new[] { "type", "Matrix", text }.Concat(call.Split(' ')).ToArray();
        Assert.Equal(expected, Sql.Run(args));
    }

    [Theory]
    [InlineData("1,2/3,4", "SetElement 1 2 9", "1,9/3,4")]
    [InlineData("1,2,3/4,5,6", "Transpose", "1,4/2,5/3,6")]
    [InlineData("1,2/3,4", "Scale 2", "2,4/6,8")]
    [InlineData("1,2/3,4", "Mult 5,6/7,8", "19,22/43,50")]
    [InlineData("1,2/3,4", "Add 5,6/7,8", "6,8/10,12")]
    [InlineData("1,2/3,4", "Sub 5,6/7,8", "-4,-4/-4,-4")]
    [InlineData("1,2/3,4", "Clone", "1,2/3,4")]
    [InlineData("1,2/3,4", "SwapRows 1 2", "3,4/1,2")]
    [InlineData("1,2/3,4", "SwapColumns 1 2", "2,1/4,3")]
    [InlineData("1,2/3,4", "ScaleRow 1 2", "2,4/3,4")]
    [InlineData("1,2/3,4", "ScaleColumn 2 3", "1,6/3,12")]
    [InlineData("1,2,3/4,5,6", "RREchelon", "1,0,-1/0,1,2")]
    [InlineData("0,1,2/1,0,3", "RREchelon", "1,0,3/0,1,2")]
    [InlineData("2,0/0,4", "Inverse", "0.5,0/0,0.25")]
    [InlineData("1,2/3,4", "Inverse", "-2,1/1.5,-0.5")]
    public void MatrixOperations(string text, string call, string expected)
    {
        string[] args = new[] { "type", "Matrix", text }.Concat(call.Split(' ')).ToArray();
        Assert.Equal(expected, M(Sql.Run(args)));
    }

    [Fact]
    public void OperationsLeaveTheirMatrixAsItWas()
    {
        Matrix m = Matrix.Parse("0,1/2,3");
        m.Transpose(); m.Scale(2); m.ScaleRow(1, 3); m.SwapRows(1, 2); m.RREchelon(); m.Inverse();
        Assert.Equal("0,1/2,3", M(m.ToString()));
    }

    [Fact]
    public void SingularMatrixHasNoInverse()
    {
        Assert.Equal("Matrix does not have an inverse: determinant is zero", Sql.Error("type", "Matrix", "1,2/2,4", "Inverse"));
    }

    [Fact]
    public void StaticFormsAndElementTable()
    {
        Assert.Equal("-2", Sql.Run("static", "Matrix", "_Determ", "1,2/3,4"));
        Assert.Equal("19,22/43,50", M(Sql.Run("static", "Matrix", "_Mult", "1,2/3,4", "5,6/7,8")));
        Assert.Equal("1,4/2,5/3,6", M(Sql.Run("static", "Matrix", "_Transpose", "1,2,3/4,5,6")));
        Assert.Equal("1\t1\t1\n1\t2\t2\n2\t1\t3\n2\t2\t4", Sql.Run("table", "MatrixElements", "1,2/3,4"));
    }

    [Fact]
    public void GetMatrixBuildsADenseMatrixFromItsElements()
    {
        Assert.Equal("1,2/3,4", M(Sql.Rows("2,1,3\n1,1,1\n1,2,2\n2,2,4", "aggregate", "GetMatrix")));
        Assert.Equal("GetMatrix: matrix element at (1, 2) is missing", Sql.RowsError("2,1,3\n1,1,1\n2,2,4", "aggregate", "GetMatrix"));
        Assert.StartsWith("GetMatrix: duplicate element encountered for element (1, 1)", Sql.RowsError("2,1,3\n1,1,1\n1,2,2\n1,1,4", "aggregate", "GetMatrix"));
    }

    [Theory]
    [InlineData("SumProduct", "1,2\n3,4", "14")]
    [InlineData("SumSq", "1\n2\n3", "14")]
    [InlineData("SumX2MY2", "1,2\n3,4", "-10")]
    [InlineData("SumX2PY2", "1,2\n3,4", "30")]
    [InlineData("SumXMY2", "1,2\n3,5", "5")]
    public void SumAggregates(string aggregate, string rows, string expected)
    {
        Assert.Equal(expected, Sql.Rows(rows, "aggregate", aggregate));
    }

    [Theory]
    [InlineData("ArithmeticSeries 1 2 3", "1,3,5")]
    [InlineData("GeometricSeries 2 3 4", "2,6,18,54")]
    [InlineData("HarmonicSeries 1 1 3", "1,0.5,0.3333333333333333")]
    [InlineData("HarmonicAltSeries 1 1 4", "1,-0.5,0.3333333333333333,-0.25")]
    [InlineData("PSeries 2 3", "1,0.25,0.1111111111111111")]
    [InlineData("FiboSeries 0 6", "0,1,1,2,3,5")]
    [InlineData("FiboSeries 62 4", "4052739537881,6557470319842,10610209857723,17167680177565")]
    [InlineData("FiboSeries 64 2", "10610209857723,17167680177565")]
    [InlineData("FiboSeries 71 1", "308061521170129")]
    [InlineData("FiboSeries 75 4", "2111485077978050,3416454622906707,5527939700884757,8944394323791464")]
    [InlineData("PrimeSeries 10 3", "11,13,17")]
    [InlineData("PrimeSeries 0 3", "2,3,5")]
    public void SeriesTables(string call, string expected)
    {
        Assert.Equal(expected, Sql.Run(("table " + call).Split(' ')).Replace('\n', ','));
    }

    [Fact]
    public void NegativePrimeSeriesArgumentGivesTheCodesError()
    {
        Assert.Equal("Prime Series: both start and terms must be >= 0", Sql.Error("table", "PrimeSeries", "-1", "3"));
    }
}
