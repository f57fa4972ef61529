using Xunit;

public class RollingTests
{
    const string X = "1,1\n3,2\n2,3\n6,4";
    const string XW = "1,1,1\n3,2,2\n2,1,3\n6,4,4";
    const string XA = "1,0.5,1\n3,0.5,2\n2,0.5,3\n6,0.5,4";
    const double N = double.NaN;

    static void Rolling(string type, string window, string rows, params double[] expected)
    {
        Sql.Near(Sql.Rows(rows, "type", type, window, "Result"), 4, expected);
    }

    [Theory]
    [InlineData("RollingSum", X, 1, 4, 6, 12)]
    [InlineData("RollingProd", X, 1, 3, 6, 36)]
    [InlineData("RollingMax", X, 1, 3, 3, 6)]
    [InlineData("RollingMin", X, 1, 1, 1, 1)]
    [InlineData("RollingFirst", X, 1, 1, 1, 1)]
    [InlineData("RollingPrevious", X, N, 1, 3, 2)]
    [InlineData("RollingAvg", X, 1, 2, 2, 3)]
    [InlineData("RollingVarP", X, 0, 1, 0.6667, 3.5)]
    [InlineData("RollingVar", X, N, 2, 1, 4.6667)]
    [InlineData("RollingStDevP", X, 0, 1, 0.8165, 1.8708)]
    [InlineData("RollingStDev", X, N, 1.4142, 1, 2.1602)]
    [InlineData("WeightedRollingAvg", XW, 1, 2.3333, 2.25, 4.125)]
    [InlineData("WeightedRollingVarP", XW, 0, 0.8889, 0.6875, 3.859375)]
    [InlineData("WeightedRollingVar", XW, N, 2, 1.1, 5.8810)]
    [InlineData("WeightedRollingStDevP", XW, 0, 0.9428, 0.8292, 1.9645)]
    [InlineData("WeightedRollingStDev", XW, N, 1.4142, 1.0488, 2.4251)]
    [InlineData("RollingMidRange", X, 1, 2, 2, 3.5)]
    [InlineData("RollingPercentileRank", "1,2.5,1\n3,2.5,2\n2,2.5,3\n6,2.5,4", N, 75, 75, 50)]
    [InlineData("RollingMedian", X, 1, 2, 2, 2.5)]
    [InlineData("RollingPercentile", "1,50,1\n3,50,2\n2,50,3\n6,50,4", 1, 2, 2, 2.5)]
    [InlineData("RollingQuartile", "1,1,1\n3,1,2\n2,1,3\n6,1,4", 1, 1.5, 1.5, 1.75)]
    [InlineData("RollingQuartile", "1,3,1\n3,3,2\n2,3,3\n6,3,4", 1, 2.5, 2.5, 3.75)]
    [InlineData("RollingInterQuartileRange", X, 0, 1, 1, 2)]
    [InlineData("RollingTriMean", X, 1, 2, 2, 2.625)]
    [InlineData("ExponentialRollingAvg", XA, 1, 2, 2, 4)]
    [InlineData("ExponentialRollingVar", XA, 0, 1, 0.5, 2.25)]
    [InlineData("ExponentialRollingStDev", XA, 0, 1, 0.7071, 1.5)]
    [InlineData("RollingGeometricMean", X, 1, 1.7321, 1.8171, 2.4495)]
    [InlineData("RollingHarmonicMean", X, 1, 1.5, 1.6364, 2)]
    [InlineData("RollingQuadraticMean", X, 1, 2.2361, 2.1602, 3.5355)]
    [InlineData("RollingRange", X, 0, 2, 2, 5)]
    [InlineData("WeightedRollingPowerMean", "1,1,2,1\n3,2,2,2\n2,1,2,3\n6,4,2,4", 1, 2.5166, 2.3979, 4.5689)]
    public void OverAllRowsSoFar(string type, string rows, double r1, double r2, double r3, double r4)
    {
        Rolling(type, "0", rows, r1, r2, r3, r4);
    }

    [Theory]
    [InlineData("RollingSum", X, 11)]
    [InlineData("RollingMin", X, 2)]
    [InlineData("RollingFirst", X, 3)]
    [InlineData("RollingAvg", X, 3.6667)]
    [InlineData("RollingVarP", X, 2.8889)]
    [InlineData("RollingVar", X, 4.3333)]
    [InlineData("WeightedRollingAvg", XW, 4.5714)]
    [InlineData("RollingMidRange", X, 4)]
    [InlineData("RollingPercentileRank", "1,2.5,1\n3,2.5,2\n2,2.5,3\n6,2.5,4", 25)]
    [InlineData("RollingMedian", X, 3)]
    [InlineData("RollingTriMean", X, 3.25)]
    [InlineData("ExponentialRollingAvg", XA, 4.25)]
    [InlineData("ExponentialRollingVar", XA, 1.78125)]
    [InlineData("RollingGeometricMean", X, 3.3019)]
    [InlineData("RollingHarmonicMean", X, 3)]
    [InlineData("RollingQuadraticMean", X, 4.0415)]
    [InlineData("RollingRange", X, 4)]
    [InlineData("WeightedRollingPowerMean", "1,1,2,1\n3,2,2,2\n2,1,2,3\n6,4,2,4", 4.8697)]
    public void OverAWindowOfThree(string type, string rows, double fourth)
    {
        string[] lines = Sql.Rows(rows, "type", type, "3", "Result").Split('\n');
        Sql.Near(lines[3], 4, fourth);
    }

    [Fact]
    public void NegativeWindowMeansAllRows()
    {
        Rolling("RollingSum", "-1", X, 1, 4, 6, 12);
        Rolling("RollingMedian", "-1", X, 1, 2, 2, 2.5);
    }

    [Fact]
    public void ExponentialTypesTakeAWindowOfOne()
    {
        Rolling("ExponentialRollingAvg", "1", XA, 1, 3, 2, 6);
        Rolling("ExponentialRollingVar", "1", XA, 0, 2, 1, 0.5);
        Rolling("ExponentialRollingStDev", "1", XA, 0, 1.4142, 1, 0.7071);
    }

    [Fact]
    public void ProductRecoversWhenAZeroLeavesTheWindow()
    {
        Rolling("RollingProd", "2", "2,1\n0,2\n3,3\n5,4", 2, 0, 0, 15);
        Rolling("RollingProd", "0", "2,1\n0,2\n3,3\n5,4", 2, 0, 0, 0);
    }

    [Fact]
    public void PercentileRankOfAComparandInTheData()
    {
        Rolling("RollingPercentileRank", "0", "1,2,1\n2,2,2\n3,2,3", N, 100, 50);
        Rolling("RollingPercentileRank", "0", "2,2,1\n3,2,2", N, 0);
    }

    [Fact]
    public void GeometricMeanRejectsZero()
    {
        Assert.Equal("RollingGeometricMean: all values must be > 0 (got 0)", Sql.RowsError("1,1\n0,2", "type", "RollingGeometricMean", "0", "Result"));
    }

    [Fact]
    public void RowsMustComeInSequenceAndRowOneRestarts()
    {
        Assert.Equal("Row encountered out of sequence: was expecting 3 but got 4.", Sql.RowsError("1,1\n2,2\n4,4", "type", "RollingSum", "0", "Result"));
        Rolling("RollingSum", "0", "1,1\n2,2\n5,1\n6,2", 1, 3, 5, 11);
    }

    [Fact]
    public void NullForAValueTypeParameterIsRefused()
    {
        Assert.Equal("'RollingSum.Result' failed because parameter 1 (Value) is not allowed to be null.",
            Sql.RowsError("NULL,1\n3,2", "type", "RollingSum", "0", "Result"));
    }

    [Fact]
    public void ResetClearAndExpiry()
    {
        Assert.Equal("0", Sql.Run("type", "RollingSum", "3", "Reset"));
        Assert.Equal("RollingSum: Internal error - stored values cannot be located", Sql.Error("type", "RollingSum", "3", "Clear"));
        Assert.StartsWith("RollingSum: could not parse window argument 'x'", Sql.Error("type", "RollingSum", "x"));
        Assert.Equal(System.Data.SqlTypes.SqlDateTime.MaxValue.ToString(), Sql.Run("function", "SQLRollingStatsExpires"));
    }
}
