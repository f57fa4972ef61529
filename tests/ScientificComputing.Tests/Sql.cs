using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>Runs SqlHost as a user does: the verb and its arguments, rows on standard input.</summary>
static class Sql
{
    public static string Run(params string[] args)
    {
        return Rows("", args);
    }

    public static string Rows(string input, params string[] args)
    {
        StringWriter output = new StringWriter();
        SqlHost.Run(args, new StringReader(input), output);
        return output.ToString().Replace("\r", "").TrimEnd('\n');
    }

    public static string Error(params string[] args)
    {
        return Assert.ThrowsAny<Exception>(() => Run(args)).Message;
    }

    public static string RowsError(string input, params string[] args)
    {
        return Assert.ThrowsAny<Exception>(() => Rows(input, args)).Message;
    }

    /// <summary>Asserts that each printed line is the number expected, to the given decimals (relative above 1).</summary>
    public static void Near(string printed, int decimals, params double[] expected)
    {
        string[] lines = printed.Split('\n');
        Assert.Equal(expected.Length, lines.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            if (double.IsNaN(expected[i])) Assert.Equal("NULL", lines[i]);
            else Assert.InRange(double.Parse(lines[i], CultureInfo.InvariantCulture) - expected[i],
                -Math.Pow(10, -decimals) * Math.Max(1, Math.Abs(expected[i])), Math.Pow(10, -decimals) * Math.Max(1, Math.Abs(expected[i])));
        }
    }
}
