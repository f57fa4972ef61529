using System.Data.SqlTypes;
using System.IO;
using Xunit;

public class TupleTests
{
    [Fact]
    public void TuplesParseStoreAndPrint()
    {
        Assert.Equal("1.5, 2", Sql.Run("type", "SqlPair", "1.5,2"));
        Assert.Equal("1, 2, 3", Sql.Run("type", "SqlTriple", "1,2,3"));
        Assert.Equal("1, 2, 3, 4", Sql.Run("type", "SqlQuad", "1,2,3,4"));
        Assert.Equal("1, 2, 3, 4, 5", Sql.Run("type", "SqlQuintuple", "1,2,3,4,5"));
        Assert.Equal("a, b, c, d, e, f", Sql.Run("type", "SqlSixTuple", "a,b,c,d,e,f"));
    }

    [Fact]
    public void SlotsAreReadBack()
    {
        Assert.Equal("2", Sql.Run("type", "SqlTriple", "1,2,3", "SecondValue"));
        Assert.Equal("4", Sql.Run("type", "SqlQuad", "1,2,3,4", "FourthValue"));
        Assert.Equal("3", Sql.Run("type", "SqlSixTuple", "1,2,3,4,5,6", "Third"));
    }

    [Fact]
    public void MutatorsAreStoredBack()
    {
        Assert.Equal("3, 4", Sql.Run("type", "SqlPair", "1,2", "assign_s", "3,4"));
        Assert.Equal("7, x", Sql.Run("type", "SqlPair", "1,2", "Assign", "7", "x"));
        Assert.Equal("9, 8, 7, 6, 5, 4", Sql.Run("type", "SqlSixTuple", "1,2,3,4,5,6", "Assign", "9", "8", "7", "6", "5", "4"));
    }

    [Fact]
    public void WrongPartCountGivesTheCodesError()
    {
        Assert.Equal("Cannot parse supplied argument '1,2,3' as two valid Sql types", Sql.Error("type", "SqlPair", "1,2,3"));
        Assert.Equal("Cannot parse supplied argument '1,2' as three valid Sql types", Sql.Error("type", "SqlTriple", "1,2"));
        Assert.Contains("as six valid Sql types", Sql.Error("type", "SqlSixTuple", "1,2,3,4,5"));
    }

    [Fact]
    public void CreateFunctionsBuildTuples()
    {
        Assert.Equal("1.5, 2", Sql.Run("function", "CreatePair", "1.5", "2"));
        Assert.Equal("1, x, 3", Sql.Run("function", "CreateTriple", "1", "x", "3"));
        Assert.Equal("1, 2, 3, 4", Sql.Run("function", "CreateQuad", "1", "2", "3", "4"));
        Assert.Equal("1, 2, 3, 4, 5", Sql.Run("function", "CreateQuintuple", "1", "2", "3", "4", "5"));
        Assert.Equal("1, 2, 3, 4, 5, 6", Sql.Run("function", "CreateSextuple", "1", "2", "3", "4", "5", "6"));
    }

    [Fact]
    public void BinaryAndCharacterSlotsSurviveStorage()
    {
        MemoryStream stream = new MemoryStream();
        new SqlPair(new SqlBinary(new byte[] { 1, 2 }), new SqlChars("ab".ToCharArray())).Write(new BinaryWriter(stream));
        SqlPair loaded = new SqlPair();
        loaded.Read(new BinaryReader(new MemoryStream(stream.ToArray())));
        Assert.Equal(new byte[] { 1, 2 }, ((SqlBinary)loaded.FirstValue).Value);
        Assert.Equal("ab", new string(((SqlChars)loaded.SecondValue).Value));
    }

    [Fact]
    public void NullSlotsPrintEmpty()
    {
        Assert.Equal("1, ", Sql.Run("function", "CreatePair", "1", "NULL"));
        Assert.Equal(", 2, ", Sql.Run("function", "CreateTriple", "NULL", "2", "NULL"));
        Assert.Equal("1, , 3, ", Sql.Run("function", "CreateQuad", "1", "NULL", "3", "NULL"));
        Assert.Equal(", , , , 5", Sql.Run("function", "CreateQuintuple", "NULL", "NULL", "NULL", "NULL", "5"));
    }
}
