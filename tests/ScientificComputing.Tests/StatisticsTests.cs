using System;
using System.Data.SqlTypes;
using System.Linq;
using Xunit;

public class StatisticsTests
{
    const string XY = "1,2\n2,4\n3,5\n4,4\n5,5";
    const string YX = "2,1\n4,2\n5,3\n4,4\n5,5";
    const string X12 = "5,1\n6,3\n7,5\n8,7\n9,9";
    const string Z = "11,10,2\n12,10,2\n9,10,2\n10,10,2\n13,10,2";

    [Theory]
    [InlineData("Median", "1\n2\n3\n4\n8", 3)]
    [InlineData("MidRange", "1\n2\n3\n4\n8", 4.5)]
    [InlineData("Range", "1\n2\n3\n4\n8", 7)]
    [InlineData("QuadraticMean", "1\n2\n3\n4\n8", 4.3358967)]
    [InlineData("DevSq", "1\n2\n3\n4\n10", 50)]
    [InlineData("Kurtosis", "1\n2\n3\n4\n10", 6.152)]
    [InlineData("KurtosisExcess", "1\n2\n3\n4\n10", 3.152)]
    [InlineData("Skewness", "1\n2\n3\n10", 1.7636)]
    [InlineData("GeometricMean", "2\n8", 4)]
    [InlineData("HarmonicMean", "1\n4", 1.6)]
    [InlineData("Product", "2\n-3\n4", -24)]
    [InlineData("TriMean", "1\n2\n3\n4\n8", 3.375)]
    [InlineData("InterQuartileMean", "1\n2\n3\n4\n5\n6\n7\n8", 4.5)]
    [InlineData("InterQuartileRange", "1\n2\n3\n4\n8", 4.5)]
    [InlineData("TruncatedMean", "1,20\n2,20\n3,20\n4,20\n5,20\n6,20\n7,20\n8,20\n9,20\n10,20", 5.5)]
    [InlineData("QuartileInc", "1,1\n2,1\n3,1\n4,1\n5,1\n6,1", 2.25)]
    [InlineData("QuartileExc", "1,1\n2,1\n3,1\n4,1\n5,1\n6,1", 1.75)]
    [InlineData("PercentileInc", "1,30\n2,30\n3,30\n4,30\n5,30", 2.2)]
    [InlineData("PercentileExc", "1,25\n2,25\n3,25\n4,25\n5,25\n6,25\n7,25\n8,25\n9,25", 2.5)]
    [InlineData("Mode", "1,0,0\n2,0,0\n2,0,0\n3,0,0\n3,0,0\n3,0,0\n7.3,0,0", 3)]
    [InlineData("PercentileRankInc", "1,3\n2,3\n4,3\n5,3", 0.5)]
    [InlineData("PercentileRankExc", "1,3\n2,3\n4,3\n5,3", 0.5)]
    [InlineData("RankEq", "7,5,false\n7,7,false\n7,7,false\n7,9,false", 2)]
    [InlineData("RankAvg", "7,9,false\n7,7,false\n7,7,false\n7,5,false", 2.5)]
    [InlineData("WgtAvg", "2,1\n4,3", 3.5)]
    [InlineData("WgtStdevP", "2,1\n4,3", 0.8660)]
    [InlineData("WgtStdev", "2,1\n4,3", 1.4142)]
    [InlineData("WgtVarP", "2,1\n4,3", 0.75)]
    [InlineData("WgtVar", "2,1\n4,3", 2)]
    [InlineData("WgtPowerMean", "1,1,2\n4,1,2", 2.9155)]
    [InlineData("WgtPowerMean", "2,1,0\n8,1,0", 4)]
    [InlineData("Large", "2,1\n2,5\n2,3\n2,9\n2,7", 7)]
    [InlineData("Small", "2,1\n2,5\n2,3\n2,9\n2,7", 3)]
    [InlineData("CoVar", XY, 1.5)]
    [InlineData("CoVarP", XY, 1.2)]
    [InlineData("Pearson", YX, 0.7746)]
    [InlineData("RSQ", YX, 0.6)]
    [InlineData("Slope", YX, 0.6)]
    [InlineData("Intercept", YX, 2.2)]
    [InlineData("Steyx", YX, 0.8944)]
    [InlineData("Forecast", "6,2,1\n6,4,2\n6,5,3\n6,4,4\n6,5,5", 5.8)]
    [InlineData("Growth", "5,2,1\n5,8,3", 32)]
    [InlineData("Chi2Stat", "1,1,8,10\n1,2,12,10", 0.8)]
    [InlineData("Chi2IndStat", "1,1,10\n1,2,20\n2,1,30\n2,2,40", 0.7937)]
    [InlineData("Chi2IndTest", "1,1,10\n1,2,20\n2,1,30\n2,2,40", 0.3730)]
    [InlineData("FStat", X12, 0.25)]
    [InlineData("FTest", X12, 0.208)]
    [InlineData("TStat", "5,1,2\n6,3,2\n7,5,2\n8,7,2\n9,9,2", 1.2649)]
    [InlineData("TStat", "5,1,1\n6,3,1\n7,5,1\n8,7,1\n9,9,1", -2.8284)]
    [InlineData("TTest", "5,1,2,2\n6,3,2,2\n7,5,2,2\n8,7,2,2\n9,9,2,2", 0.2415)]
    [InlineData("TTest", "5,1,2,3\n6,3,2,3\n7,5,2,3\n8,7,2,3\n9,9,2,3", 0.2537)]
    [InlineData("TTest", "5,1,2,1\n6,3,2,1\n7,5,2,1\n8,7,2,1\n9,9,2,1", 0.0474)]
    [InlineData("ZStat", Z, 1.1180)]
    [InlineData("ZStat", "11,10,NULL\n12,10,NULL\n9,10,NULL\n10,10,NULL\n13,10,NULL", 1.4142)]
    [InlineData("ZTest", "11,10,2,2\n12,10,2,2\n9,10,2,2\n10,10,2,2\n13,10,2,2", 0.2636)]
    [InlineData("ZTest", "11,10,2,1\n12,10,2,1\n9,10,2,1\n10,10,2,1\n13,10,2,1", 0.1318)]
    public void AggregatesGiveTheirStatistic(string aggregate, string rows, double expected)
    {
        Sql.Near(Sql.Rows(rows, "aggregate", aggregate), 4, expected);
    }

    [Theory]
    [InlineData("RankEq", "7,5,true\n7,7,true\n7,9,true\n7,10,true", 2)]
    [InlineData("RankAvg", "7,5,true\n7,7,true\n7,7,true\n7,10,true", 2.5)]
    [InlineData("PercentileRankInc", "1,3\n2,3\n3,3\n4,3\n5,3", 0.5)]
    [InlineData("PercentileRankExc", "1,3\n2,3\n3,3\n4,3\n5,3", 0.5)]
    [InlineData("WgtVar", "1,1\n2,1\n3,1\n4,1", 1.6667)]
    [InlineData("WgtVarP", "1,1\n2,1\n3,1\n4,1", 1.25)]
    [InlineData("WgtStdev", "1,1\n2,1\n3,1\n4,1", 1.2910)]
    [InlineData("WgtStdevP", "1,1\n2,1\n3,1\n4,1", 1.1180)]
    [InlineData("WgtPowerMean", "1,1,0\n1,1,0", 1)]
    [InlineData("Large", "2,NULL\n2,5\n2,3", 3)]
    [InlineData("Small", "2,NULL\n2,5\n2,3", 5)]
    [InlineData("TriMean", "1\n2\n3", 2)]
    [InlineData("InterQuartileMean", "1\n2", 1.5)]
    [InlineData("InterQuartileRange", "4", 0)]
    [InlineData("TruncatedMean", "1,10\n2,10\n3,10\n4,10\n5,10\n6,10\n7,10\n8,10\n9,10\n100,10", 5.5)]
    [InlineData("PercentileRankExc", "10,5\n20,5\n30,5", 0)]
    [InlineData("ZTest", "11,10,2,2\nNULL,10,2,2\n12,10,2,2\n9,10,2,2", 0.5637)]
    [InlineData("ZStat", "11,10,NULL\nNULL,10,NULL\n12,10,NULL\n9,10,NULL", 0.7559)]
    [InlineData("Kurtosis", "1\n2\n3", double.NaN)]
    [InlineData("KurtosisExcess", "5\n5\n5\n5\n5", double.NaN)]
    [InlineData("Skewness", "1\n2", double.NaN)]
    [InlineData("TStat", "1,2,3\n1,2,3\n1,2,3\n1,2,3", double.NaN)]
    [InlineData("TTest", "1,2,2,3\n1,2,2,3\n1,2,2,3\n1,2,2,3", double.NaN)]
    [InlineData("WgtStdev", "5,0\n1,1\n3,1\n4,1", 1.5275)]
    [InlineData("WgtVar", "5,0\n1,1\n3,1\n4,1", 2.3333)]
    [InlineData("WgtAvg", "1,1\n3,-1", double.MinValue)]
    public void MendedRulesHold(string aggregate, string rows, double expected)
    {
        Sql.Near(Sql.Rows(rows, "aggregate", aggregate), 4, expected);
    }

    [Theory]
    [InlineData("Large")]
    [InlineData("Small")]
    [InlineData("GetMatrix")]
    [InlineData("SumProduct")]
    [InlineData("SumX2MY2")]
    [InlineData("SumX2PY2")]
    [InlineData("SumXMY2")]
    public void AggregateOverNoRowsIsNull(string aggregate)
    {
        Assert.Equal("NULL", Sql.Rows("", "aggregate", aggregate));
    }

    [Theory]
    [InlineData(2, "2nd")]
    [InlineData(3, "3rd")]
    [InlineData(4, "4th")]
    [InlineData(11, "11th")]
    [InlineData(12, "12th")]
    [InlineData(13, "13th")]
    [InlineData(21, "21st")]
    public void LargeAndSmallNameTheMissingRankInOrdinals(int k, string ordinal)
    {
        Assert.StartsWith("Large: " + ordinal + " largest value was requested", Sql.RowsError(k + ",1", "aggregate", "Large"));
        Assert.StartsWith("Small: " + ordinal + " smallest value was requested", Sql.RowsError(k + ",1", "aggregate", "Small"));
    }

    [Theory]
    [InlineData("CoVar")]
    [InlineData("CoVarP")]
    [InlineData("Intercept")]
    [InlineData("Slope")]
    [InlineData("Steyx")]
    [InlineData("Forecast")]
    [InlineData("Growth")]
    public void InitResetsAReusedInstance(string name)
    {
        Type type = typeof(Scalars).Assembly.GetTypes().Single(t => t.Name == name);
        object fresh = Activator.CreateInstance(type), reused = Activator.CreateInstance(type);
        var accumulate = type.GetMethod("Accumulate");
        object[][] first = { Row(accumulate, 9, 1), Row(accumulate, 1, 7) }, second = { Row(accumulate, 2, 1), Row(accumulate, 8, 3), Row(accumulate, 3, 2) };
        type.GetMethod("Init").Invoke(reused, null);
        foreach (object[] row in first) accumulate.Invoke(reused, row);
        type.GetMethod("Init").Invoke(reused, null);
        type.GetMethod("Init").Invoke(fresh, null);
        foreach (object[] row in second) { accumulate.Invoke(reused, row); accumulate.Invoke(fresh, row); }
        Assert.Equal(type.GetMethod("Terminate").Invoke(fresh, null), type.GetMethod("Terminate").Invoke(reused, null));
    }

    static object[] Row(System.Reflection.MethodInfo accumulate, double y, double x)
    {
        object[] values = { new SqlDouble(y), new SqlDouble(x) };
        return accumulate.GetParameters().Length == 3 ? new object[] { new SqlDouble(5) }.Concat(values).ToArray() : values;
    }

    [Theory]
    [InlineData("Fisher 0.5", 0.5493)]
    [InlineData("FisherInv 0.5", 0.4621)]
    [InlineData("LogGamma 5", 3.1781)]
    [InlineData("Gamma 5", 24)]
    [InlineData("DiGamma 1", -0.5772)]
    [InlineData("GammaRatio 5 3", 12)]
    [InlineData("IGammaP 1 1", 0.6321)]
    [InlineData("IGammaQ 1 1", 0.3679)]
    [InlineData("IGammaLower 2 1", 0.2642)]
    [InlineData("IGammaUpper 2 1", 0.7358)]
    [InlineData("IGammaPInv 1 0.5", 0.6931)]
    [InlineData("IGammaQInv 1 0.5", 0.6931)]
    [InlineData("IGammaPInvA 1 0.6321", 1)]
    [InlineData("IGammaQInvA 1 0.3679", 1)]
    [InlineData("IGammaPDeriv 1 1", 0.3679)]
    [InlineData("Beta 2 3", 0.08333)]
    [InlineData("IBetaN 2 3 0.5", 0.6875)]
    [InlineData("IBetaCN 2 3 0.5", 0.3125)]
    [InlineData("IBetaF 2 3 0.5", 0.05729)]
    [InlineData("IBetaCF 2 3 0.5", 0.02604)]
    [InlineData("IBetaInv 2 3 0.6875", 0.5)]
    [InlineData("IBetaCInv 2 3 0.3125", 0.5)]
    [InlineData("IBetaInvA 0.5 3 0.6875", 2)]
    [InlineData("IBetaCInvA 0.5 3 0.3125", 2)]
    [InlineData("IBetaInvB 2 0.5 0.6875", 3)]
    [InlineData("IBetaCInvB 2 0.5 0.3125", 3)]
    [InlineData("IBetaDeriv 2 3 0.5", 1.5)]
    [InlineData("Zeta 2 -1", 1.6449)]
    [InlineData("Zeta -1 2", -0.08333)]
    [InlineData("Permut 5 2", 20)]
    [InlineData("Combin 5 2", 10)]
    [InlineData("ConfidenceNorm 0.05 2 16", 0.98)]
    [InlineData("ConfidenceT 0.05 3 10", 2.1461)]
    [InlineData("Standardize 12 10 2", 1)]
    public void ScalarFunctionsGiveTheirValues(string call, double expected)
    {
        Sql.Near(Sql.Run(("function " + call).Split(' ')), 3, expected);
    }

    [Fact]
    public void ScalarsReturnNullForNullAndRejectBadArguments()
    {
        Assert.Equal("NULL", Sql.Run("function", "Gamma", "NULL"));
        Assert.Equal("Combin: Both arguments must be >= 0", Sql.Error("function", "Combin", "-1", "2"));
        Assert.StartsWith("Confidence.Norm: alpha must be > 0 and < 1", Sql.Error("function", "ConfidenceNorm", "1", "2", "16"));
        Assert.Equal(SqlDateTime.MaxValue.ToString(), Sql.Run("function", "SQLStatisticsExpires"));
    }

    [Fact]
    public void AggregatesRejectInconsistentRows()
    {
        Assert.StartsWith("RankEq: the supplied comparison value has changed", Sql.RowsError("7,5,true\n8,7,true", "aggregate", "RankEq"));
        Assert.StartsWith("Chi2IndStat: data missing", Sql.RowsError("1,1,10\n1,2,20\n2,1,30", "aggregate", "Chi2IndStat"));
        Assert.StartsWith("TTest: The tails argument must be supplied", Sql.RowsError("5,1,3,2", "aggregate", "TTest"));
    }
}
