using PELTENOR.Shared;
using Xunit;

namespace Tests.Shared;

// S1: path helpers.
public class PathTests
{
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "SharedPathTests");
    private static readonly string Tool = Path.Combine(Root, "App", "tool.exe");

    [Fact]
    public void ToRelativePath_UnderTheApplicationFolder_RoundTripsThroughToAbsolutePath()
    {
        string file = Path.Combine(Root, "App", "data", "My File.csv");

        string relative = file.ToRelativePath(Tool);

        Assert.Equal(Path.Combine("data", "My File.csv"), relative);
        Assert.Equal(file, relative.ToAbsolutePath(Tool));
        // A relative input is taken from the application's folder.
        Assert.Equal(relative, relative.ToRelativePath(Tool));
    }

    [Fact]
    public void ToRelativePath_ReturnsTheInputUnchanged_OutsideTheBaseOrWhenInvalid()
    {
        string outside = Path.Combine(Root, "Other", "x.csv");

        Assert.Equal(outside, outside.ToRelativePath(Tool));
        Assert.Equal(outside, outside.ToRelativePath("a:b"));
        Assert.Equal("a:b", "a:b".ToRelativePath(Tool));
        Assert.Equal("", "".ToRelativePath(Tool));
        Assert.Null(((string?)null)!.ToRelativePath(Tool));
    }

    [Fact]
    public void ToAbsolutePath_ResolvesBesideTheApplicationFile_AnAbsolutePathWins_ARelativeBaseThrows()
    {
        string absolute = Path.Combine(Root, "Other", "y.csv");

        Assert.Equal(Path.Combine(Root, "App", "x.csv"), "x.csv".ToAbsolutePath(Tool));
        Assert.Equal(Path.Combine(Root, "x.csv"), "../x.csv".ToAbsolutePath(Tool));
        Assert.Equal(absolute, absolute.ToAbsolutePath(Tool));
        Assert.Equal("x.csv", "x.csv".ToAbsolutePath(""));
        Assert.Throws<UriFormatException>(() => "x.csv".ToAbsolutePath("App/tool.exe"));
    }

    [Fact]
    public void IsValidFilePath_AllowsAColonOnlyInRootedPaths()
    {
        Assert.False("a:b".IsValidFilePath());
        Assert.True(Path.Combine(Root, "a:b").IsValidFilePath());
        Assert.True("data/x.csv".IsValidFilePath());
        Assert.False(" ".IsValidFilePath());
        Assert.False("a\0b".IsValidFilePath());
    }

    [Fact]
    public void IsFileInTempFolder_ComparesTheResolvedPathWithTheTempFolder()
    {
        string temp = Path.GetTempPath();

        Assert.True(PathUtils.IsFileInTempFolder(Path.Combine(temp, "a", "..", "b.txt")));
        Assert.True(PathUtils.IsFileInTempFolder(Path.Combine(temp.ToUpperInvariant(), "b.txt")));
        Assert.False(PathUtils.IsFileInTempFolder(Path.Combine(temp, "..", "b.txt")));
        // A sibling folder whose name starts like the temp folder is not inside it.
        Assert.False(PathUtils.IsFileInTempFolder(temp.TrimEnd(Path.DirectorySeparatorChar) + "x" + Path.DirectorySeparatorChar + "b.txt"));
        Assert.False(PathUtils.IsFileInTempFolder(""));
        Assert.False(PathUtils.IsFileInTempFolder("a\0b"));
    }

    [Fact]
    public void TryGetFullPath_ResolvesOrGivesNull()
    {
        Assert.True(PathUtils.TryGetFullPath("x.txt", out string full));
        Assert.Equal(Path.Combine(Environment.CurrentDirectory, "x.txt"), full);
        Assert.False(PathUtils.TryGetFullPath("a\0b", out full));
        Assert.Null(full);
        Assert.False(PathUtils.TryGetFullPath(" ", out full));
        Assert.Null(full);
    }

    [Fact]
    public void IsNetworkPath_IsTrueForUncPathsAndFalseForLocalOrBlankOnes()
    {
        Assert.True(PathUtils.IsNetworkPath(@"\\server\share\x.csv"));
        Assert.False(PathUtils.IsNetworkPath(Path.GetTempPath()));
        Assert.False(PathUtils.IsNetworkPath(" "));
    }

    [Fact]
    public void TouchApplicationDataFile_TouchesTheQwdOrQwd6CompanionOnly()
    {
        string dir = Path.Combine(Root, "touch");
        Directory.CreateDirectory(dir);
        string qwd = Path.Combine(dir, "data.QWD"), qwd6 = Path.Combine(dir, "data.QWD6");
        var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        foreach (string file in new[] { qwd, qwd6 })
        {
            File.WriteAllText(file, "");
            File.SetLastWriteTimeUtc(file, old);
        }

        Path.Combine(dir, "data.ab6").TouchApplicationDataFile();
        Assert.Equal(old, File.GetLastWriteTimeUtc(qwd));
        Assert.True(File.GetLastWriteTimeUtc(qwd6) > old);

        File.SetLastWriteTimeUtc(qwd6, old);
        Path.Combine(dir, "data.ab").TouchApplicationDataFile();
        Assert.True(File.GetLastWriteTimeUtc(qwd) > old);
        Assert.Equal(old, File.GetLastWriteTimeUtc(qwd6));

        // A missing companion is not created.
        Path.Combine(dir, "other.ab").TouchApplicationDataFile();
        Assert.False(File.Exists(Path.Combine(dir, "other.QWD")));
    }
}
