using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Shared.Diagnostics.Logging;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// The steps of a DataHub query, as GetTagsQuery takes them: resolve the DataHub by name through
/// the router, make one call on it, and turn a failure into a failed result with its message.
/// Cancellation is not caught.
/// </summary>
internal static class DataHubQuery
{
    public static async Task<OperationResult<T>> RunAsync<TQuery, T>(
        IDataHubRouter dataHubRouter,
        ILogger<TQuery> logger,
        string dataHubName,
        string what,
        Func<IDataHub, Task<T>> call,
        [CallerMemberName] string caller = "")
    {
        logger.LogTraceWithCaller("DataHub: {DataHubName}", [dataHubName], caller);

        ArgumentException.ThrowIfNullOrWhiteSpace(dataHubName, nameof(dataHubName));

        var dataHubResult = dataHubRouter.For(dataHubName);

        if (!dataHubResult.IsSuccess)
        {
            var errorMessage = dataHubResult.Error ?? "Unable to connect";

            logger.LogErrorWithCaller("(DataHub: {DataHubName}) {Error}", [dataHubName, errorMessage], caller);

            return OperationResult<T>.Failure(errorMessage);
        }

        try
        {
            logger.LogTraceWithCaller("Retrieving {What} from DataHub: {DataHubName}", [what, dataHubName], caller);

            return OperationResult<T>.Success(await call(dataHubResult.Value!).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogErrorWithCaller("(DataHub: {DataHubName}) Failed to retrieve {What}: {ErrorMessage}",
                ex, [dataHubName, what, ex.Message], caller);

            return OperationResult<T>.Failure(ex.Message);
        }
    }
}
