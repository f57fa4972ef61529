using System.Linq;
using Xunit;

public class EngineeringTests
{
    [Theory]
    [InlineData("1 + 2i", "1 + 2i")]
    [InlineData("3, 4", "3 + 4i")]
    [InlineData("5i", "0 + 5i")]
    [InlineData("7", "7 + 0i")]
    [InlineData("1 + -2i", "1 + -2i")]
    public void ComplexTextParsesAndPrintsBack(string text, string printed)
    {
        Assert.Equal(printed, Sql.Run("type", "SqlComplex", text));
    }

    [Fact]
    public void ComplexTextOfAnyMagnitudeReadsBack()
    {
        string printed = Sql.Run("type", "SqlComplex", "1e20 + -2.5e-20i");
        Assert.Equal("1E20 + -2.5E-20i", printed);
        Assert.Equal(printed, Sql.Run("type", "SqlComplex", printed));
    }

    [Fact]
    public void ComplexTextWithTwoSeparatorsGivesTheCodesError()
    {
        Assert.StartsWith("SqlComplex: could not parse input string '1+2+3i'", Sql.Error("type", "SqlComplex", "1+2+3i"));
    }

    [Fact]
    public void ComplexArithmeticAndFunctions()
    {
        Assert.Equal("-5 + 10i", Sql.Run("type", "SqlComplex", "1 + 2i", "Mul", "3 + 4i"));
        Assert.Equal("5", Sql.Run("type", "SqlComplex", "3 + 4i", "Magnitude"));
        Assert.Equal("5", Sql.Run("type", "SqlComplex", "3 + 4i", "Abs"));
        Assert.Equal("3 + -4i", Sql.Run("type", "SqlComplex", "3 + 4i", "Conjugate"));
        Assert.StartsWith("-1 + ", Sql.Run("type", "SqlComplex", "0 + 3.14159265358979i", "Exp"));
        Assert.Equal("0 + 2i", Sql.Run("type", "SqlComplex", "-4 + 0i", "Sqrt"));
        Assert.Equal("3 + 0i", Sql.Run("type", "SqlComplex", "8 + 0i", "LogR", "2"));
        Assert.Equal("4 + 6i", Sql.Run("static", "SqlComplex", "_Add", "1 + 2i", "3 + 4i"));
        Assert.Equal("NULL", Sql.Run("static", "SqlComplex", "_Add", "NULL", "3 + 4i"));
        Assert.Equal("NULL", Sql.Run("type", "SqlComplex", "1 + 2i", "Sub", "NULL"));
        Assert.Equal("2 + 0i", Sql.Run("type", "SqlComplex", "1 + 1i", "AssignFromPolar", "2", "0"));
    }

    [Fact]
    public void BaseConversions()
    {
        Assert.Equal("10", Sql.Run("function", "Bin2Dec", "1010"));
        Assert.Equal("255", Sql.Run("function", "Hex2Dec", "FF"));
        Assert.Equal("1010", Sql.Run("function", "Dec2Bin", "10"));
        Assert.Equal("377", Sql.Run("function", "Hex2Oct", "FF"));
        foreach (string n in new[] { "123456789", "-100", "0" })
            Assert.Equal(n, Sql.Run("function", "Base642Dec", Sql.Run("function", "Dec2Base64", n)));
    }

    [Theory]
    [InlineData("BesselJ 1 0", 0.7651976866)]
    [InlineData("BesselI 1 0", 1.2660658778)]
    [InlineData("BesselK 1 0", 0.4210244382)]
    [InlineData("BesselY 1 0", 0.0882569642)]
    [InlineData("SphBesselj 1 0", 0.8414709848)]
    [InlineData("SphBessely 1 0", -0.5403023059)]
    [InlineData("EllintC1 0.5", 1.685750355)]
    [InlineData("EllintC2 0.5", 1.467462209)]
    [InlineData("EllintC3 0.5 0.3", 2.0277924458)]
    [InlineData("EllintI1 0.5 1", 1.0373561200)]
    [InlineData("EllintI2 0.5 1", 0.9648764543)]
    [InlineData("EllintI3 0.5 0.3 1", 1.1386198832)]
    [InlineData("EllintI1 0.5 4", 4.2543274975)]
    [InlineData("EllintRf 1 2 0", 1.311028777)]
    [InlineData("EllintRc 0 1", 1.5707963268)]
    [InlineData("EllintRd 0 2 1", 1.7972103521)]
    [InlineData("EllintRj 0 1 2 3", 0.7768862378)]
    [InlineData("LegendreP 2 0.5", -0.125)]
    [InlineData("LegendreP -3 0.5", -0.125)]
    [InlineData("LegendreA 2 1 0.5", -1.2990381057)]
    [InlineData("LegendreQ 1 0.5", -0.7253469278)]
    [InlineData("Laguerre 2 1", -0.5)]
    [InlineData("LaguerreA 2 1 1", 0.5)]
    [InlineData("Hermite 3 1", -4)]
    [InlineData("LegendreNext 2 0.5 -0.125 0.5", -0.4375)]
    [InlineData("LaguerreNext 2 1 -0.5 0", -0.6666666667)]
    [InlineData("HermiteNext 3 1 -4 -2", 4)]
    [InlineData("SphericalHarmonicR 1 1 1 1", -0.1570784705)]
    [InlineData("SphericalHarmonicI 1 1 1 1", -0.2446352234)]
    [InlineData("Erf 0.5", 0.5204998778)]
    [InlineData("Erfc 0.5", 0.4795001222)]
    [InlineData("ErfInv 0.5204998778", 0.5)]
    [InlineData("ErfcInv 0.4795001222", 0.5)]
    [InlineData("Ei 1", 1.895117816)]
    [InlineData("Ei -1", -0.2193839344)]
    [InlineData("En 1 1", 0.2193839344)]
    [InlineData("ConvertUnits 1 ft m", 0.3048)]
    [InlineData("ConvertUnits 100 °C °F", 212)]
    public void EngineeringFunctionsGiveTheirValues(string call, double expected)
    {
        Sql.Near(Sql.Run(("function " + call).Split(' ')), 8, expected);
    }

    [Fact]
    public void EllipticIntegralsAtTheirSingularitiesEndAtOnce()
    {
        Assert.Equal("1", Sql.Run("function", "EllintC2", "1"));
        Assert.Equal("1", Sql.Run("function", "EllintC2", "-1"));
        foreach (string call in new[] { "EllintC1 1", "EllintC3 1 0.5", "EllintRf 0 0 1", "EllintRd 0 0 1", "EllintRc 1 0" })
            Assert.Equal("Arithmetic Overflow.", Sql.Error(("function " + call).Split(' ')));
    }

    [Fact]
    public void SphericalHarmonicIsComplex()
    {
        Assert.Equal("0.4886025119029199 + 0i", Sql.Run("function", "SphericalHarmonic", "1", "0", "0", "0"));
    }

    [Fact]
    public void UnitErrorsAndTable()
    {
        Assert.Equal("UConvert: unknown unit 'foo'", Sql.Error("function", "ConvertUnits", "1", "foo", "m"));
        Assert.Equal("UConvert: 'ft' and 'kg' are not units of one quantity", Sql.Error("function", "ConvertUnits", "1", "ft", "kg"));
        string[] rows = Sql.Run("table", "ConversionUnits").Split('\n');
        Assert.Contains("Length\tFoot\tft\t0.3048\tm", rows);
        Assert.True(rows.Length > 100);
    }

    [Fact]
    public void NegativeOrdersGiveTheCodesErrorAndExpiryIsTheMaximumDate()
    {
        Assert.StartsWith("Hermite: Function not defined for argument n < 0", Sql.Error("function", "Hermite", "-1", "1"));
        Assert.Equal(System.Data.SqlTypes.SqlDateTime.MaxValue.ToString(), Sql.Run("function", "SQLEngineeringExpires"));
    }
}
