using Microsoft.Extensions.Logging;
using PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;
using PELTENOR.Foundry.Core.Clients.DataHub.Tags.Models;
using PELTENOR.Foundry.Core.Shared.Diagnostics.Logging;
using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Tags.Queries;

/// <summary>
/// Provides a mechanism to query a DataHub for tags from a specified group.
/// </summary>
public class GetTagsQuery
{
    /// <summary>
    /// Both dependencies are stored as given and never replaced after construction.
    /// </summary>
    private readonly IDataHubRouter _dataHubRouter;
    private readonly ILogger<GetTagsQuery> _logger;

    /// <summary>
    /// Represents a mechanism to retrieve tag data from a specified DataHub group.
    ///  When no group is specified, retrieves all tags from the DataHub.
    /// </summary>
    /// <param name="dataHubRouter">
    /// The router used to resolve and communicate with the target DataHub server instance.
    /// </param>
    /// <param name="logger">
    /// The logger used for tracing and error reporting during tag retrieval.
    /// </param>
    public GetTagsQuery(
        IDataHubRouter dataHubRouter,
        ILogger<GetTagsQuery> logger)
    {
        _dataHubRouter = dataHubRouter;
        _logger = logger;
    }

    /// <summary>
    /// Retrieves a collection of tags from the specified DataHub group.
    /// </summary>
    /// <remarks>
    /// This method asynchronously queries the DataHub for tags organized under the specified group name.
    /// If the group name is null or empty, it returns all tags of the DataHub.
    /// Connection and retrieval errors are returned as a failed operation result.
    /// </remarks>
    /// <param name="options">
    /// Configuration options for the tag retrieval operation, including the target DataHub name
    /// and optional group name. Cannot be null, and DataHubName must be specified.
    /// </param>
    /// <param name="ct">
    /// Cancellation token to support cooperative cancellation of the asynchronous operation.
    /// </param>
    /// <returns>
    /// A successful result holding the retrieved tags, or a failed result holding the error message.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="options"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Thrown when <paramref name="options"/> has a null or empty DataHubName.
    /// </exception>
    /// <exception cref="OperationCanceledException">
    /// Thrown when the operation is cancelled via the cancellation token.
    /// </exception>
    public async Task<OperationResult<IReadOnlyList<DataHubTagDTO>>> GetTagsAsync(Options options, CancellationToken ct)
    {
        _logger.LogTraceWithCaller("DataHub: {DataHubName}", [options?.DataHubName]);

        Validate(options);

        // Resolving the DataHub reports failure through its result rather than throwing, so it
        // stays outside the try block.
        var dataHubResult = _dataHubRouter.For(options.DataHubName);

        if (!dataHubResult.IsSuccess)
        {
            // The router may report failure without an error text, and this fallback keeps the
            // failed result's message from being null.
            var errorMessage = dataHubResult.Error ?? "Unable to connect";

            _logger.LogErrorWithCaller("(DataHub: {DataHubName}) {Error}", [options.DataHubName, errorMessage]);

            return OperationResult<IReadOnlyList<DataHubTagDTO>>.Failure(errorMessage);
        }

        // A successful router result is taken to carry a DataHub, so the null-forgiving operator
        // is used instead of a check.
        var dataHub = dataHubResult.Value!;

        try
        {
            IReadOnlyList<DataHubTagDTO> tags;

            // Only null or empty selects all tags, so a whitespace-only group name is still passed
            // to the group lookup.
            if (string.IsNullOrEmpty(options.GroupName))
            {
                _logger.LogTraceWithCaller("Retrieving all tags from DataHub: {DataHubName}", 
                    [options.DataHubName]);

                // ConfigureAwait(false) keeps the continuation off any captured synchronization
                // context, so callers that block on the task do not deadlock.
                tags = await dataHub.GetTagsAsync(ct).ConfigureAwait(false);
            }
            else
            {
                _logger.LogTraceWithCaller("Retrieving tags from group '{GroupName}' in DataHub: {DataHubName}",
                    [options.GroupName, options.DataHubName]);

                tags = await dataHub.GetTagGroupItemsAsync(options.GroupName, ct).ConfigureAwait(false);
            }

            return OperationResult<IReadOnlyList<DataHubTagDTO>>.Success(tags);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The full exception, stack trace included, goes only to the log, and the caller gets
            // just its message.
            _logger.LogErrorWithCaller("(DataHub: {DataHubName}) Failed to retrieve tags: {ErrorMessage}",
                ex, [options.DataHubName, ex.Message]);

            return OperationResult<IReadOnlyList<DataHubTagDTO>>.Failure(ex.Message);
        }
    }

    #region Methods (private)

    /// <summary>
    /// Validates that the provided options object and its required properties are not null.
    /// </summary>
    /// <param name="options">The options object to validate</param>
    /// <exception cref="ArgumentNullException">Thrown when options parameter is null</exception>
    /// <exception cref="ArgumentException">Thrown when DataHubName is null or empty</exception>
    private static void Validate(Options options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Whitespace-only names are rejected too, which is stricter than the empty check used for
        // the group name.
        ArgumentException.ThrowIfNullOrWhiteSpace(options.DataHubName, nameof(options.DataHubName));
    }
    #endregion 

    /// <summary>
    /// Configuration options for retrieving tags from a DataHub.
    /// </summary>
    /// <param name="DataHubName">The name of the DataHub to query.</param>
    /// <param name="GroupName">The optional tag group; when empty, all tags are retrieved.</param>
    public record Options(string DataHubName, string? GroupName = null);
}
