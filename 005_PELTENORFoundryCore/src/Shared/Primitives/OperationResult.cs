namespace PELTENOR.Foundry.Core.Shared.Primitives;

/// <summary>
/// The outcome of an operation: success, or failure with an error text.
/// </summary>
public class OperationResult
{
    protected OperationResult(bool isSuccess, string? error)
    {
        IsSuccess = isSuccess;
        Error = error;
    }

    public bool IsSuccess { get; }

    public string? Error { get; }

    public static OperationResult Success() => new(true, null);

    public static OperationResult Failure(string? error) => new(false, error);
}

/// <summary>
/// The outcome of an operation that gives a value; <see cref="Value"/> is set on success only.
/// </summary>
public class OperationResult<T> : OperationResult
{
    private OperationResult(bool isSuccess, T? value, string? error)
        : base(isSuccess, error)
    {
        Value = value;
    }

    public T? Value { get; }

    public static OperationResult<T> Success(T value) => new(true, value, null);

    public new static OperationResult<T> Failure(string? error) => new(false, default, error);
}
