using System.Globalization;
using PELTENOR.Shared;
using Xunit;

namespace Tests.Shared;

// S2: parsing, S3: truncate, S4: string helpers.
public class TextAndNumberTests
{
    private static void InCulture(string name, Action action)
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(name);
        try { action(); }
        finally { CultureInfo.CurrentCulture = saved; }
    }

    [Fact]
    public void TryParseDouble_TriesTheCurrentCultureThenTheInvariantOne()
    {
        InCulture("sv-SE", () =>
        {
            Assert.True("1,5".TryParseDouble(out double value));
            Assert.Equal(1.5, value);
            Assert.True(" 1.5e3 ".TryParseDouble(out value));
            Assert.Equal(1500, value);
        });
        InCulture("en-US", () =>
        {
            Assert.True("-1,234.5".TryParseDouble(out double value));
            Assert.Equal(-1234.5, value);
            Assert.False("abc".TryParseDouble(out value));
            Assert.Equal(0, value);
            Assert.False("  ".TryParseDouble(out value));
            Assert.Equal(0, value);
        });
    }

    [Fact]
    public void TryConvertToDouble_TakesNumbersAndParseableStrings_NotNullsOrOtherObjects()
    {
        Assert.True(((object)7).TryConvertToDouble(out double value));
        Assert.Equal(7, value);
        Assert.True(((object)2.5m).TryConvertToDouble(out value));
        Assert.Equal(2.5, value);
        Assert.True(((object)1.5f).TryConvertToDouble(out value));
        Assert.Equal(1.5, value);
        InCulture("en-US", () =>
        {
            Assert.True(((object)"3.25").TryConvertToDouble(out double parsed));
            Assert.Equal(3.25, parsed);
        });
        Assert.False(DBNull.Value.TryConvertToDouble(out value));
        Assert.False(((object?)null)!.TryConvertToDouble(out value));
        Assert.False(new object().TryConvertToDouble(out value));
        Assert.Equal(0, value);
    }

    [Fact]
    public void Truncate_CutsTowardZeroWithoutRounding_AndRejectsNegativeDecimals()
    {
        Assert.Equal(3.14, 3.14159.Truncate(2));
        Assert.Equal(-3.14, (-3.14159).Truncate(2));
        Assert.Equal(3, 3.99.Truncate(0));
        Assert.Equal(0.29, 0.29.Truncate(2));
        Assert.Equal(double.NaN, double.NaN.Truncate(2));
        Assert.Throws<ArgumentOutOfRangeException>(() => 1.5.Truncate(-1));
    }

    [Fact]
    public void ReplaceIgnoreCase_ReplacesEveryMatchLiterally()
    {
        Assert.Equal("a X b X", "a foo b FOO".ReplaceIgnoreCase("foo", "X"));
        Assert.Equal("1+1", "1.1".ReplaceIgnoreCase(".", "+"));
        Assert.Equal("costs $1 and $0", "costs AMOUNT and $0".ReplaceIgnoreCase("amount", "$1"));
        Assert.Equal("ab", "aXb".ReplaceIgnoreCase("x", null));
        Assert.Throws<ArgumentNullException>(() => ((string?)null)!.ReplaceIgnoreCase("a", "b"));
    }

    [Fact]
    public void FormatLimitString_KeepsTheSuffix_RoundsToOneMorePlace_AndShowsBlank()
    {
        InCulture("en-US", () =>
        {
            Assert.Equal("1.235 (Fixed)", "1.2345 (Fixed)".FormatLimitString(2));
            Assert.Equal("75.0 (Calculated)", "  75  (CALCULATED) ".FormatLimitString(0));
            Assert.Equal("12.50", "12.5".FormatLimitString(1));
            Assert.Equal("n/a (Fixed)", "n/a (fixed)".FormatLimitString(2));
            Assert.Equal("(Blank)", "".FormatLimitString(2));
            Assert.Equal("(Blank)", " ".FormatLimitString(2));
            Assert.Equal("(Blank)", ((string?)null)!.FormatLimitString(2));
        });
        InCulture("sv-SE", () => Assert.Equal("1,235 (Fixed)", "1,2345 (Fixed)".FormatLimitString(2)));
    }
}
