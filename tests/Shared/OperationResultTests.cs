using PELTENOR.Shared;
using Xunit;

namespace Tests.Shared;

// S6: OperationResult.
public class OperationResultTests
{
    private static (bool, bool, bool) Kinds(OperationResult result) =>
        (result.IsInvalidParameters, result.IsFileDoesNotExist, result.IsNothingToDo);

    [Fact]
    public void EachFactory_SetsItsKind_AndOnlyItsIsCheckAnswers()
    {
        OperationResult invalid = OperationResult.InvalidParameters();
        OperationResult missing = OperationResult.FileDoesNotExist("a.csv");
        OperationResult nothing = OperationResult.NothingToDo();

        Assert.False(invalid.Success || missing.Success || nothing.Success);
        Assert.Equal((true, false, false), Kinds(invalid));
        Assert.Equal((false, true, false), Kinds(missing));
        Assert.Equal((false, false, true), Kinds(nothing));
        Assert.Equal("File does not exist: a.csv", missing.Message);
        Assert.Equal("FileDoesNotExist", missing.FailureCode);
    }

    [Fact]
    public void Fail_DefaultsToUnknownError_AndCodesAreComparedByName_OnlyOnFailures()
    {
        OperationResult unknown = OperationResult.Fail("boom");
        Assert.Equal("UnknownError", unknown.FailureCode);
        Assert.Equal((false, false, false), Kinds(unknown));
        Assert.Equal((false, false, false), Kinds(OperationResult.Fail("x", "Timeout")));
        Assert.Equal((false, false, true), Kinds(OperationResult.Fail("x", nameof(GeneralFailureCodes.NothingToDo))));

        var succeeded = new OperationResult(true, null!, "InvalidParameters");
        Assert.Equal((false, false, false), Kinds(succeeded));
        Assert.Equal("", succeeded.Message);
        Assert.Equal("", new OperationResult(false, "m", null!).FailureCode);
        Assert.True(OperationResult.Ok("done").Success);
    }
}
