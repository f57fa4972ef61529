using System.Data.SqlTypes;
using System.IO;
using Xunit;

public class DistributionTests
{
    [Theory]
    [InlineData("NormalDistribution", "10,2.5", "pdf", "10", 0.1595769122)]
    [InlineData("NormalDistribution", "10,2.5", "cdf", "12", 0.7881446014)]
    [InlineData("NormalDistribution", "10,2.5", "cdfc", "12", 0.2118553986)]
    [InlineData("NormalDistribution", "10,2.5", "quantile", "0.975", 14.89990996)]
    [InlineData("NormalDistribution", "10,2.5", "hazard", "12", 0.5469609077)]
    [InlineData("NormalDistribution", "10,2.5", "kurt", null, 3)]
    [InlineData("BernoulliDistribution", "0.3", "pdf", "1", 0.3)]
    [InlineData("BernoulliDistribution", "0.3", "cdf", "0", 0.7)]
    [InlineData("BernoulliDistribution", "0.3", "var", null, 0.21)]
    [InlineData("BetaDistribution", "2,5", "pdf", "0.2", 2.4576)]
    [InlineData("BetaDistribution", "2,5", "cdf", "0.2", 0.34464)]
    [InlineData("BetaDistribution", "2,5", "quantile", "0.5", 0.2644499833)]
    [InlineData("BetaDistribution", "2,5", "mode", null, 0.2)]
    [InlineData("BinomialDistribution", "10,0.5", "pdf", "5", 0.24609375)]
    [InlineData("BinomialDistribution", "10,0.5", "cdf", "5", 0.623046875)]
    [InlineData("BinomialDistribution", "10,0.5", "kurt_xs", null, -0.2)]
    [InlineData("CauchyDistribution", "0,1", "pdf", "0", 0.3183098862)]
    [InlineData("CauchyDistribution", "0,1", "cdf", "1", 0.75)]
    [InlineData("CauchyDistribution", "0,1", "quantile", "0.75", 1)]
    [InlineData("ChiSquaredDistribution", "3", "pdf", "2", 0.2075537487)]
    [InlineData("ChiSquaredDistribution", "3", "cdf", "3", 0.6083748237)]
    [InlineData("ChiSquaredDistribution", "3", "quantile", "0.95", 7.814727903)]
    [InlineData("ChiSquaredDistribution", "3", "median", null, 2.365973884)]
    [InlineData("ExponentialDistribution", "0.5", "pdf", "1", 0.3032653299)]
    [InlineData("ExponentialDistribution", "0.5", "cdf", "2", 0.6321205588)]
    [InlineData("ExponentialDistribution", "0.5", "quantile", "0.5", 1.386294361)]
    [InlineData("ExponentialDistribution", "0.5", "hazard", "3", 0.5)]
    [InlineData("FDistribution", "5,10", "pdf", "1", 0.4954797835)]
    [InlineData("FDistribution", "5,10", "cdf", "2", 0.8358050491)]
    [InlineData("FDistribution", "5,10", "quantile", "0.95", 3.32583453)]
    [InlineData("GammaDistribution", "2.5,1", "pdf", "2", 0.2879518214)]
    [InlineData("GammaDistribution", "2.5,1", "cdf", "2", 0.4505840486)]
    [InlineData("GammaDistribution", "2.5,1", "quantile", "0.5", 2.175730096)]
    [InlineData("GammaDistribution", "2.5,1", "kurt_xs", null, 2.4)]
    [InlineData("HypergeometricDistribution", "5,10,100", "pdf", "0", 0.5837523669)]
    [InlineData("HypergeometricDistribution", "5,10,100", "cdf", "1", 0.9231432779)]
    [InlineData("HypergeometricDistribution", "5,10,100", "mean", null, 0.5)]
    [InlineData("InverseGammaDistribution", "3,0.5", "pdf", "0.25", 2.165364532)]
    [InlineData("InverseGammaDistribution", "3,0.5", "cdf", "0.25", 0.6766764162)]
    [InlineData("InverseGammaDistribution", "3,0.5", "mean", null, 0.25)]
    [InlineData("LaplaceDistribution", "0,1", "pdf", "0", 0.5)]
    [InlineData("LaplaceDistribution", "0,1", "cdf", "1", 0.8160602794)]
    [InlineData("LaplaceDistribution", "0,1", "quantile", "0.9", 1.609437912)]
    [InlineData("LogNormalDistribution", "0,1", "pdf", "1", 0.3989422804)]
    [InlineData("LogNormalDistribution", "0,1", "cdf", "2", 0.7558914042)]
    [InlineData("LogNormalDistribution", "0,1", "mean", null, 1.648721271)]
    [InlineData("LogisticDistribution", "0,1", "cdf", "1", 0.7310585786)]
    [InlineData("LogisticDistribution", "0,1", "quantile", "0.75", 1.098612289)]
    [InlineData("LogisticDistribution", "0,1", "var", null, 3.289868134)]
    [InlineData("NegativeBinomialDistribution", "5,0.5", "pdf", "3", 0.13671875)]
    [InlineData("NegativeBinomialDistribution", "5,0.5", "cdf", "3", 0.36328125)]
    [InlineData("ParetoDistribution", "3,2", "pdf", "2", 1.5)]
    [InlineData("ParetoDistribution", "3,2", "cdf", "4", 0.875)]
    [InlineData("ParetoDistribution", "3,2", "quantile", "0.5", 2.5198421)]
    [InlineData("PoissonDistribution", "2.5", "pdf", "2", 0.2565156207)]
    [InlineData("PoissonDistribution", "2.5", "cdf", "2", 0.5438131159)]
    [InlineData("RayleighDistribution", "2", "pdf", "2", 0.3032653299)]
    [InlineData("RayleighDistribution", "2", "cdf", "2", 0.3934693403)]
    [InlineData("RayleighDistribution", "2", "quantile", "0.5", 2.354820045)]
    [InlineData("TDistribution", "10", "pdf", "0", 0.389108384)]
    [InlineData("TDistribution", "10", "cdf", "2", 0.9633059826)]
    [InlineData("TDistribution", "10", "quantile", "0.975", 2.228138852)]
    [InlineData("TriangularDistribution", "0,5,10", "pdf", "5", 0.2)]
    [InlineData("TriangularDistribution", "0,5,10", "cdf", "2.5", 0.125)]
    [InlineData("UniformDistribution", "2,5", "cdf", "3", 0.3333333333)]
    [InlineData("UniformDistribution", "2,5", "var", null, 0.75)]
    [InlineData("WeibullDistribution", "1.5,2", "pdf", "1", 0.3723916882)]
    [InlineData("WeibullDistribution", "1.5,2", "cdf", "2", 0.6321205588)]
    [InlineData("WeibullDistribution", "1.5,2", "quantile", "0.5", 1.566439538)]
    [InlineData("GumbelDistribution", "0,1", "pdf", "0", 0.3678794412)]
    [InlineData("GumbelDistribution", "0,1", "cdf", "0", 0.3678794412)]
    [InlineData("GumbelDistribution", "0,1", "quantile", "0.5", 0.3665129206)]
    [InlineData("GumbelDistribution", "0,1", "mean", null, 0.5772156649)]
    [InlineData("InverseChiSquaredDistribution", "4,0.5", "pdf", "0.5", 1.082682266)]
    [InlineData("InverseChiSquaredDistribution", "4,0.5", "cdf", "0.5", 0.4060058497)]
    [InlineData("InverseChiSquaredDistribution", "4,0.5", "quantile", "0.5", 0.5958243474)]
    [InlineData("InverseChiSquaredDistribution", "4,0.5", "mean", null, 1)]
    [InlineData("InverseChiSquaredDistribution", "", "cdf", "1", 0.3173105079)]
    [InlineData("NonCentralBetaDistribution", "2,3,1", "pdf", "0.5", 1.643543449)]
    [InlineData("NonCentralBetaDistribution", "2,3,1", "cdf", "0.5", 0.5977904448)]
    [InlineData("NonCentralBetaDistribution", "2,3,1", "quantile", "0.5", 0.4416063919)]
    [InlineData("NonCentralBetaDistribution", "2,3,1", "mean", null, 0.4466399779)]
    [InlineData("NonCentralChiSquaredDistribution", "3,2", "pdf", "3", 0.133100384)]
    [InlineData("NonCentralChiSquaredDistribution", "3,2", "cdf", "3", 0.3576681814)]
    [InlineData("NonCentralChiSquaredDistribution", "3,2", "quantile", "0.5", 4.137515123)]
    [InlineData("NonCentralChiSquaredDistribution", "3,2", "mean", null, 5)]
    [InlineData("NonCentralChiSquaredDistribution", "3,2", "var", null, 14)]
    [InlineData("NonCentralFDistribution", "5,10,2", "pdf", "1", 0.458748969)]
    [InlineData("NonCentralFDistribution", "5,10,2", "cdf", "1", 0.3639497432)]
    [InlineData("NonCentralFDistribution", "5,10,2", "quantile", "0.5", 1.322192477)]
    [InlineData("NonCentralFDistribution", "5,10,2", "mean", null, 1.75)]
    [InlineData("NonCentralTDistribution", "10,1", "pdf", "1", 0.3798405262)]
    [InlineData("NonCentralTDistribution", "10,1", "cdf", "1", 0.4902400514)]
    [InlineData("NonCentralTDistribution", "10,1", "quantile", "0.5", 1.025720923)]
    [InlineData("NonCentralTDistribution", "10,1", "mean", null, 1.083722308)]
    [InlineData("NonCentralTDistribution", "", "cdf", "0", 0.1586552539)]
    public void MethodsGiveTheDistributionsValues(string type, string text, string member, string arg, double expected)
    {
        string printed = arg == null ? Sql.Run("type", type, text, member) : Sql.Run("type", type, text, member, arg);
        Sql.Near(printed, 8, expected);
    }

    [Theory]
    [InlineData("NormalDistribution", "12 10 2.5", "10,2.5", "12")]
    [InlineData("BernoulliDistribution", "0 1 0.3", "0.3", "0")]
    [InlineData("BetaDistribution", "0.2 2 5", "2,5", "0.2")]
    [InlineData("BinomialDistribution", "5 10 0.5", "10,0.5", "5")]
    [InlineData("CauchyDistribution", "1 0 1", "0,1", "1")]
    [InlineData("ChiSquaredDistribution", "3 3", "3", "3")]
    [InlineData("ExponentialDistribution", "2 0.5", "0.5", "2")]
    [InlineData("FDistribution", "2 5 10", "5,10", "2")]
    [InlineData("GammaDistribution", "2 2.5 1", "2.5,1", "2")]
    [InlineData("GumbelDistribution", "0 0 1", "0,1", "0")]
    [InlineData("HypergeometricDistribution", "1 5 10 100", "5,10,100", "1")]
    [InlineData("InverseChiSquaredDistribution", "0.5 4 0.5", "4,0.5", "0.5")]
    [InlineData("InverseGammaDistribution", "0.25 3 0.5", "3,0.5", "0.25")]
    [InlineData("LaplaceDistribution", "1 0 1", "0,1", "1")]
    [InlineData("LogNormalDistribution", "2 0 1", "0,1", "2")]
    [InlineData("LogisticDistribution", "1 0 1", "0,1", "1")]
    [InlineData("NegativeBinomialDistribution", "3 5 0.5", "5,0.5", "3")]
    [InlineData("NonCentralBetaDistribution", "0.5 2 3 1", "2,3,1", "0.5")]
    [InlineData("NonCentralChiSquaredDistribution", "3 3 2", "3,2", "3")]
    [InlineData("NonCentralFDistribution", "1 5 10 2", "5,10,2", "1")]
    [InlineData("NonCentralTDistribution", "1 10 1", "10,1", "1")]
    [InlineData("ParetoDistribution", "4 3 2", "3,2", "4")]
    [InlineData("PoissonDistribution", "2 2.5", "2.5", "2")]
    [InlineData("RayleighDistribution", "2 2", "2", "2")]
    [InlineData("TDistribution", "2 10", "10", "2")]
    [InlineData("TriangularDistribution", "2.5 0 5 10", "0,5,10", "2.5")]
    [InlineData("UniformDistribution", "3 2 5", "2,5", "3")]
    [InlineData("WeibullDistribution", "2 1.5 2", "1.5,2", "2")]
    public void StaticCdfFormGivesTheInstancesValue(string type, string staticArgs, string text, string x)
    {
        string[] args = ("static " + type + " _cdf " + staticArgs).Split(' ');
        Assert.Equal(Sql.Run("type", type, text, "cdf", x), Sql.Run(args));
    }

    [Fact]
    public void NegativeBinomialStaticFormTakesAProbability()
    {
        Sql.Near(Sql.Run("static", "NegativeBinomialDistribution", "_pdf", "3", "5", "0.5"), 8, 0.13671875);
    }

    [Theory]
    [InlineData("NormalDistRands 10 2.5", double.MinValue, double.MaxValue)]
    [InlineData("BernoulliDistRands 0.3", 0, 1)]
    [InlineData("BetaDistRands 2 5", 0, 1)]
    [InlineData("BinomialDistRands 10 0.5", 0, 10)]
    [InlineData("CauchyDistRands 0 1", double.MinValue, double.MaxValue)]
    [InlineData("ChiSquaredDistRands 3", 0, double.MaxValue)]
    [InlineData("ExponentialDistRands 0.5", 0, double.MaxValue)]
    [InlineData("FDistRands 5 10", 0, double.MaxValue)]
    [InlineData("GammaDistRands 2.5 1", 0, double.MaxValue)]
    [InlineData("GumbelDistRands 0 1", double.MinValue, double.MaxValue)]
    [InlineData("HypergeometricDistRands 5 10 100", 0, 5)]
    [InlineData("InverseChiSquaredDistRands 4 0.5", 0, double.MaxValue)]
    [InlineData("InverseGammaDistRands 3 0.5", 0, double.MaxValue)]
    [InlineData("LaplaceDistRands 0 1", double.MinValue, double.MaxValue)]
    [InlineData("LogNormalDistRands 0 1", 0, double.MaxValue)]
    [InlineData("LogisticDistRands 0 1", double.MinValue, double.MaxValue)]
    [InlineData("NegativeBinomialDistRands 5 0.5", 0, double.MaxValue)]
    [InlineData("NonCentralBetaDistRands 2 3 1", 0, 1)]
    [InlineData("NonCentralChiSquaredDistRands 3 2", 0, double.MaxValue)]
    [InlineData("NonCentralFDistRands 5 10 2", 0, double.MaxValue)]
    [InlineData("NonCentralTDistRands 10 1", double.MinValue, double.MaxValue)]
    [InlineData("ParetoDistRands 3 2", 2, double.MaxValue)]
    [InlineData("PoissonDistRands 2.5", 0, double.MaxValue)]
    [InlineData("RayleighDistRands 2", 0, double.MaxValue)]
    [InlineData("TDistRands 10", double.MinValue, double.MaxValue)]
    [InlineData("TriangularDistRands 0 5 10", 0, 10)]
    [InlineData("UniformDistRands 2 5", 2, 5)]
    [InlineData("WeibullDistRands 1.5 2", 0, double.MaxValue)]
    public void DistRandsGiveNRowsInTheSupport(string call, double lower, double upper)
    {
        string[] lines = Sql.Run(("table " + call + " 5").Split(' ')).Split('\n');
        Assert.Equal(5, lines.Length);
        foreach (string line in lines)
        {
            double value = double.Parse(line, System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(value, lower, upper);
        }
    }

    [Fact]
    public void WrongParameterCountGivesTheCodesError()
    {
        Assert.StartsWith("Normal distribution requires either no arguments", Sql.Error("type", "NormalDistribution", "10"));
    }

    [Fact]
    public void ResultsThatAreNotFiniteAndNullInstancesGiveNull()
    {
        Assert.Equal("NULL", Sql.Run("type", "CauchyDistribution", "0,1", "mean"));
        Assert.Equal("NULL", Sql.Run("type", "NormalDistribution", "10,2.5", "support_to"));
        Assert.True(NormalDistribution.Null.pdf(1).IsNull);
    }

    [Fact]
    public void StoredRandomStateRepeatsUntilRandomized()
    {
        NormalDistribution d = NormalDistribution.Parse(new SqlString("10,2.5"));
        MemoryStream stored = new MemoryStream();
        d.Write(new BinaryWriter(stored));
        NormalDistribution loaded = new NormalDistribution();
        loaded.Read(new BinaryReader(new MemoryStream(stored.ToArray())));
        Assert.Equal(d.rand().Value, loaded.rand().Value);

        loaded.randomize();
        Assert.NotEqual(d.rand().Value, loaded.rand().Value);

        BernoulliDistribution b = BernoulliDistribution.Parse(new SqlString("0.5"));
        double[] before = new double[20];
        for (int i = 0; i < 20; i++) { b.randomize(); before[i] = b.rand().Value; }
        Assert.Contains(0.0, before);
        Assert.Contains(1.0, before);
    }

    [Fact]
    public void ShapeTestsFollowTheDensity()
    {
        Assert.Equal("True", Sql.Run("type", "NormalDistribution", "10,2.5", "symmetric"));
        Assert.Equal("False", Sql.Run("type", "GammaDistribution", "2.5,1", "symmetric"));
        Assert.Equal("True", Sql.Run("type", "ExponentialDistribution", "0.5", "strictly_decreasing"));
        Assert.Equal("True", Sql.Run("type", "ExponentialDistribution", "0.5", "discontinuous_on_left"));
        Assert.Equal("False", Sql.Run("type", "BetaDistribution", "0.5,0.5", "unimodal"));
        Assert.Equal("True", Sql.Run("type", "PoissonDistribution", "2.5", "discrete"));
        Assert.Equal("True", Sql.Run("type", "InverseGammaDistribution", "3,0.5", "inverted"));
        Sql.Near(Sql.Run("type", "NormalDistribution", "10,2.5", "pdf_inv", "0.1", "1"), 8, 12.417012174);
        Sql.Near(Sql.Run("type", "NormalDistribution", "10,2.5", "percentile", "97.5"), 8, 14.89990996);
    }

    [Fact]
    public void DensityAndCdfAreZeroBelowTheSupport()
    {
        Sql.Near(Sql.Run("type", "ParetoDistribution", "3,2", "pdf", "1.5"), 12, 0);
        Sql.Near(Sql.Run("type", "ParetoDistribution", "3,2", "cdf", "1.5"), 12, 0);
        Sql.Near(Sql.Run("static", "RayleighDistribution", "_hazard", "-1", "2"), 12, 0);
        Sql.Near(Sql.Run("type", "RayleighDistribution", "2", "cdf", "-1"), 12, 0);
    }

    [Fact]
    public void DensityAtTheLowerEndIsItsLimit()
    {
        Sql.Near(Sql.Run("type", "FDistribution", "5,10", "pdf", "0"), 12, 0);
        Assert.Equal("False", Sql.Run("type", "LogNormalDistribution", "0,1", "discontinuous_on_left"));
        Sql.Near(Sql.Run("type", "InverseChiSquaredDistribution", "10,2", "hazard", "0"), 12, 0);
        Sql.Near(Sql.Run("type", "InverseChiSquaredDistribution", "10,2", "pdf_min"), 12, 0);
        Sql.Near(Sql.Run("type", "ChiSquaredDistribution", "2", "pdf", "0"), 12, 0.5);
        Assert.Equal("True", Sql.Run("type", "ChiSquaredDistribution", "2", "discontinuous_on_left"));
    }

    [Fact]
    public void UnboundedDensityHasNoMode()
    {
        Assert.Equal("NULL", Sql.Run("type", "GammaDistribution", "0.5,1", "mode"));
        Assert.Equal("NULL", Sql.Run("type", "ChiSquaredDistribution", "1", "mode"));
        Assert.Equal("NULL", Sql.Run("static", "BetaDistribution", "_mode", "0.5", "0.5"));
        Assert.Equal("NULL", Sql.Run("type", "BetaDistribution", "0.5,0.5", "pdf_max"));
    }

    [Fact]
    public void FMomentsThatDoNotExistAreNull()
    {
        Assert.Equal("NULL", Sql.Run("type", "FDistribution", "5,2", "mean"));
        Assert.Equal("NULL", Sql.Run("type", "FDistribution", "5,4", "var"));
        Assert.Equal("NULL", Sql.Run("type", "FDistribution", "5,6", "skew"));
        Sql.Near(Sql.Run("type", "FDistribution", "5,10", "var"), 10, 1.3541666667);
    }

    [Theory]
    [InlineData("GammaDistribution", "2.5,1", "hazard", "40", 0.9634253879)]
    [InlineData("GammaDistribution", "2.5,1", "chf", "45", 39.5415448095)]
    [InlineData("LaplaceDistribution", "0,1", "chf", "40", 40.6931471806)]
    [InlineData("LogisticDistribution", "0,1", "chf", "40", 40)]
    [InlineData("LogNormalDistribution", "0,1", "chf", "5000", 39.3456547268)]
    [InlineData("FDistribution", "5,10", "chf", "5000", 36.6605399131)]
    [InlineData("BetaDistribution", "2,5", "hazard", "0.9999", 49999.1665972)]
    [InlineData("CauchyDistribution", "0,1", "chf", "1e10", 24.1705808158)]
    public void UpperTailsKeepTheirPrecision(string type, string text, string member, string x, double expected)
    {
        Sql.Near(Sql.Run("type", type, text, member, x), 9, expected);
    }

    [Fact]
    public void SymmetryAndLowestDensityOfTheShape()
    {
        Assert.Equal("True", Sql.Run("static", "BernoulliDistribution", "_symmetric", "0", "0.5"));
        Assert.Equal("True", Sql.Run("type", "BinomialDistribution", "9,0.5", "symmetric"));
        Assert.Equal("False", Sql.Run("type", "BinomialDistribution", "10,0.3", "symmetric"));
        Sql.Near(Sql.Run("type", "BetaDistribution", "0.5,0.5", "pdf_min"), 9, 0.6366197724);
    }
}
