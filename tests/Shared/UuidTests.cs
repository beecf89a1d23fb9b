using PELTENOR.Shared;
using Xunit;

namespace Tests.Shared;

// S5: UUID v7.
public class UuidTests
{
    [Fact]
    public void NewUuidV7_CarriesVersion7_Variant10_AndTheCurrentUnixMilliseconds()
    {
        long before = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Guid id = Uuid.NewUuidV7();
        long after = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        string hex = id.ToString("N");
        Assert.Equal('7', hex[12]);
        Assert.Contains(hex[16], "89ab");
        Assert.InRange(Convert.ToInt64(hex.Substring(0, 12), 16), before, after);
        byte[] bytes = id.ToByteArray();
        Assert.Equal(0x70, bytes[7] & 0xF0);
        Assert.Equal(0x80, bytes[8] & 0xC0);
    }

    [Fact]
    public void NewUuidV7_SortsInTimeOrder_AndDiffersWithinOneMillisecond()
    {
        Guid first = Uuid.NewUuidV7();
        Thread.Sleep(2);
        Guid second = Uuid.NewUuidV7();

        Assert.True(string.CompareOrdinal(first.ToString(), second.ToString()) < 0);
        Assert.True(first.CompareTo(second) < 0);
        Assert.NotEqual(Uuid.NewUuidV7(), Uuid.NewUuidV7());
    }
}
