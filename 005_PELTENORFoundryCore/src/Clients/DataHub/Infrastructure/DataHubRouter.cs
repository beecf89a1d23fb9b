using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Microsoft.Extensions.Options;

using PELTENOR.Foundry.Core.Shared.Primitives;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

/// <summary>
/// Routes requests to configured DataHub endpoints and caches created clients by endpoint name.
/// </summary>
/// <remarks>
/// Thread-safe for lookups and cache operations. This router listens for configuration changes,
/// reinitializing its endpoints dictionary and clearing its cache when options change.
/// </remarks>
public sealed class DataHubRouter : IDataHubRouter
{
    /// <summary>
    /// Cache entry holding the client creation task.
    /// </summary>
    private sealed record HubEntry(Task<IDataHub> Task);

    /// <summary>
    /// Captures whether this instance has been disposed.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// DataHub Legacy TCP client factory.
    /// </summary>
    private readonly IDataHubLegacyFactory _dataHubLegacyFactory;

    /// <summary>
    /// DataHub REST client factory.
    /// </summary>
    private readonly IDataHubRestFactory _dataHubRestFactory;

    /// <summary>
    /// DataHub Mock client factory.
    /// </summary>
    private readonly IDataHubMockFactory _dataHubMockFactory;

    /// <summary>
    /// Gets the current <see cref="DataHubConnectionOptions"/> value, typically configured via dependency injection.
    /// </summary>
    private volatile DataHubConnectionOptions _options;

    /// <summary>
    /// Gets the dictionary of available DataHub endpoints, keyed by endpoint name.
    /// </summary>
    /// <remarks>
    /// This dictionary is authoritative for routing. Use <see cref="For(string)"/> to obtain a client for an endpoint.
    /// </remarks>
    private Dictionary<string, DataHubEndpoint> _endpoints;

    /// <summary>
    /// Cache of created clients or client creation tasks, keyed by endpoint name.
    /// </summary>
    /// <remarks>
    /// The cache stores either the completed client or the in-flight creation task so concurrent
    /// callers for the same endpoint can await the same creation operation without double-creating.
    /// </remarks>
    private ConcurrentDictionary<string, HubEntry> _cache = new();

    /// <summary>
    /// Options change subscription used to reload endpoints configuration.
    /// </summary>
    private readonly IDisposable _optionsChangeSubscription;

    /// <summary>
    /// Initializes a new instance of the <see cref="DataHubRouter"/> class.
    /// </summary>
    /// <param name="options">The DataHub connection options.</param>
    /// <param name="legacyFactory">The DataHub Legacy TCP client factory.</param>
    /// <param name="restFactory">The DataHub REST client factory.</param>
    /// <param name="mockFactory">The DataHub Mock client factory.</param>
    public DataHubRouter(IOptionsMonitor<DataHubConnectionOptions> options,
        IDataHubLegacyFactory legacyFactory,
        IDataHubRestFactory restFactory,
        IDataHubMockFactory mockFactory)
    {
        ArgumentNullException.ThrowIfNull(options);
        _options = options.CurrentValue;
        _dataHubLegacyFactory = legacyFactory;
        _dataHubRestFactory = restFactory;
        _dataHubMockFactory = mockFactory;
        _endpoints = CreateEndpointsDictionary(_options);
        _optionsChangeSubscription = options.OnChange(OnOptionsChanged);
    }

    /// <inheritdoc/>
    public OperationResult<IDataHub> For(string endpointName)
    {
        // Names match regardless of case because the dictionary uses OrdinalIgnoreCase. Null,
        // empty, whitespace or unknown names give a failure result instead of throwing.
        if(string.IsNullOrWhiteSpace(endpointName) || !_endpoints.TryGetValue(endpointName, out var endpoint))
        {
            return OperationResult<IDataHub>.Failure($"Unknown DataHub endpoint '{endpointName}'.");
        }

        // Nothing is created here. The client is built on first use of the wrapper, and the cache
        // is consulted at that moment. The endpoint captured now is used even if settings reload
        // before then.
        return OperationResult<IDataHub>.Success(new DeferredDataHub(() => GetOrCreateAsync(endpoint)));
    }

    /// <summary>
    /// Creates a dictionary of DataHub endpoints from the configuration, validating URIs and handling duplicates.
    /// </summary>
    /// <param name="endpoints">The DataHub connection options containing endpoint definitions.</param>
    /// <returns>A dictionary of validated DataHub endpoints keyed by endpoint name.</returns>
    private static Dictionary<string, DataHubEndpoint> CreateEndpointsDictionary(DataHubConnectionOptions endpoints)
    {
        ArgumentNullException.ThrowIfNull(endpoints);
        // Names are compared ignoring case, so "Main" and "MAIN" count as a duplicate and make the
        // whole build throw.
        var dict = new Dictionary<string, DataHubEndpoint>(StringComparer.OrdinalIgnoreCase);

        foreach(var ep in endpoints.Endpoints)
        {
            // Validate that the configured address is a valid absolute URI
            if(!Uri.TryCreate(ep.Address, UriKind.Absolute, out var uri))
                continue; // Skip endpoints with invalid addresses

            // Determine encoding name (use UTF-8 if not specified)
            var encodingName = string.IsNullOrWhiteSpace(ep.EncodingName)
                ? Encoding.UTF8.WebName
                : ep.EncodingName;

            if(!dict.TryAdd(ep.Name, new DataHubEndpoint(ep.Name, uri, encodingName)))
            {
                throw new ArgumentException(
                    $"Duplicate DataHub endpoint name detected: '{ep.Name}'. Endpoint names must be unique (case-insensitive).",
                    nameof(endpoints));
            }
        }

        return dict;
    }

    /// <summary>
    /// Called when options change, re-initializes endpoints and clears the cache.
    /// </summary>
    /// <param name="newOptions">The new options value.</param>
    private void OnOptionsChanged(DataHubConnectionOptions newOptions)
    {
        _options = newOptions;
        // The new dictionary is built completely before it is assigned, so readers see either the
        // old set or the new one. If building throws, the previous endpoints stay in use.
        _endpoints = CreateEndpointsDictionary(_options);
        // Clearing after the swap drops clients built from the old endpoint definitions. The next
        // use creates them again from the new settings.
        ClearCache();
    }

    /// <summary>
    /// Gets or creates a DataHub client for the specified endpoint.
    /// </summary>
    /// <param name="endpoint">The DataHub endpoint.</param>
    /// <returns>The DataHub client for the endpoint.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="endpoint"/> is null.</exception>
    private Task<IDataHub> GetOrCreateAsync(DataHubEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);

        // Use GetOrAdd so concurrent callers for the same endpoint will block/await the same creation task,
        // avoiding double-create and potential disposal of the created instance.
        var entry = _cache.GetOrAdd(endpoint.Name, _ =>
        {
            // ConcurrentDictionary.GetOrAdd can call this factory more than once under contention,
            // but only one entry is stored and every caller gets that stored entry's task.
            return CreateEntry(endpoint);
        });

        // A creation that failed at once evicted nothing, as its entry was not stored yet.
        if(entry.Task.IsFaulted)
            _cache.TryRemove(new KeyValuePair<string, HubEntry>(endpoint.Name, entry));

        return entry.Task;
    }

    private HubEntry CreateEntry(DataHubEndpoint endpoint)
    {
        HubEntry? entry = null;

        var task = CreateClientWithEvictionAsync(endpoint, () =>
        {
            // The key/value overload removes the key only while it still maps to this exact entry,
            // so a newer entry stored after a cache swap or a retry is left in place.
            _cache.TryRemove(new KeyValuePair<string, HubEntry>(endpoint.Name, entry!)); // remove failed task
        });

        entry = new HubEntry(task);
        return entry;
    }

    /// <summary>
    /// Creates a DataHub client asynchronously and ensures eviction occurs if creation fails.
    /// </summary>
    /// <param name="endpoint">The DataHub endpoint.</param>
    /// <param name="evict">Action to evict the failed entry from cache.</param>
    /// <returns>The created DataHub client.</returns>
    private async Task<IDataHub> CreateClientWithEvictionAsync(DataHubEndpoint endpoint, Action evict)
    {
        try
        {
            return await CreateClientAsync(endpoint).ConfigureAwait(false);
        }
        catch
        {
            // evict failed entry so later callers can retry
            evict();
            // The original exception is rethrown, so every caller awaiting the shared task sees
            // the real cause.
            throw;
        }
    }

    /// <summary>
    /// Creates the appropriate DataHub client based on the detected kind.
    /// </summary>
    /// <param name="endpoint">The DataHub endpoint.</param>
    /// <returns>The created DataHub client.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the DataHub kind is not supported or cannot be determined.</exception>
    private async Task<IDataHub> CreateClientAsync(DataHubEndpoint endpoint)
    {
        // The kind comes only from the URI scheme, so no network call happens before the factory
        // runs.
        var dataHubKind = await DetectKindAsync(endpoint).ConfigureAwait(false);

        // Any kind without a factory mapping throws, and that failure evicts the cache entry as
        // well.
        return dataHubKind switch
        {
            DataHubKind.Rest     => _dataHubRestFactory.Create(endpoint),
            DataHubKind.LegacyTcp => _dataHubLegacyFactory.Create(endpoint),
            DataHubKind.Mock     => _dataHubMockFactory.Create(endpoint),
            _ => throw new InvalidOperationException($"Unsupported DataHub kind '{dataHubKind}' for endpoint '{endpoint.Name}'.")
        };
    }

    /// <summary>
    /// Detects the DataHub kind based on endpoint address scheme.
    /// </summary>
    /// <param name="endpoint">The DataHub endpoint to analyze.</param>
    /// <returns>The detected DataHub kind.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the DataHub kind cannot be determined.</exception>
    private static async Task<DataHubKind> DetectKindAsync(DataHubEndpoint endpoint)
    {
        ArgumentNullException.ThrowIfNull(endpoint);

        if(string.Equals(endpoint.Address.Scheme, "tcp", StringComparison.OrdinalIgnoreCase))
        {
            return DataHubKind.LegacyTcp;
        }

        if(string.Equals(endpoint.Address.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(endpoint.Address.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return DataHubKind.Rest;
        }

        if(string.Equals(endpoint.Address.Scheme, "mock", StringComparison.OrdinalIgnoreCase))
        {
            return DataHubKind.Mock;
        }

        // Any scheme other than tcp, http, https or mock ends here. The failure surfaces through
        // the creation task.
        throw new InvalidOperationException(
            $"Could not determine DataHub kind for '{endpoint.Name}' at '{endpoint.Address}'. " +
            "Ensure the endpoint uses a supported scheme (http/https for REST, tcp for LegacyTcp) and that connectivity/health endpoints are reachable.");
    }

    /// <summary>
    /// Clears the client cache, disposing any created instances.
    /// </summary>
    /// <remarks>
    /// This method handles both cached task entries (in-flight creations) and completed client instances.
    /// For in-flight tasks, disposal is handled when the task completes.
    /// </remarks>
    [SuppressMessage("Reliability", "CA1031:Do not catch general exception types", Justification = "Ignore exceptions during shutdown.")]
    public async ValueTask ClearCacheAsync()
    {
        // replace cache first so concurrent creators will create new tasks
        var old = Interlocked.Exchange(ref _cache, new ConcurrentDictionary<string, HubEntry>(StringComparer.OrdinalIgnoreCase));

        // take snapshot of existing entries
        var entries = old.Values.ToArray();

        // clear old dict to avoid double-processing
        old.Clear();

        // Entries are awaited one at a time, so a slow in-flight creation delays disposal of the
        // rest.
        foreach(var entry in entries)
        {
            // Wait for the creation task to complete (if still running) so we can dispose
            try
            {
                // A faulted creation rethrows here and is swallowed by the catch, so failed
                // endpoints are skipped.
                var client = await entry.Task.ConfigureAwait(false);

                if(client is IAsyncDisposable asyncDisposable)
                {
                    await asyncDisposable.DisposeAsync().ConfigureAwait(false);
                    // Skipping the synchronous check keeps a client that implements both
                    // interfaces from being disposed twice.
                    continue;
                }

                if(client is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch
            {
                // ignore exceptions during shutdown
            }
        }
    }

    /// <summary>
    /// Clears the client cache, disposing any created instances.
    /// </summary>
    /// <remarks>
    /// Only clients whose creation has already completed successfully are disposed;
    /// in-flight creations are not awaited.
    /// </remarks>
    [SuppressMessage("Reliability", "CA1031:Do not catch general exception types", Justification = "Ignore exceptions during shutdown.")]
    public void ClearCache()
    {
        // replace cache first so concurrent creators will create new tasks
        var old = Interlocked.Exchange(ref _cache, new ConcurrentDictionary<string, HubEntry>(StringComparer.OrdinalIgnoreCase));

        // take snapshot of existing entries
        var entries = old.Values.ToArray();

        // clear old dict to avoid double-processing
        old.Clear();

        foreach(var entry in entries)
        {
            // Entries still being created or already faulted are dropped without disposal. Reading
            // Result is only done once success is known, so it never blocks.
            if(entry.Task.IsCompletedSuccessfully)
            {
                try
                {
                    // Only IDisposable is checked here, so a client that implements only
                    // IAsyncDisposable is not disposed on this path.
                    if(entry.Task.Result is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
                catch
                {
                    // Ignore dispose errors during shutdown
                }
            }
        }

    }

    /// <summary>
    /// Disposes the router and all cached clients.
    /// </summary>
    /// <returns>A task representing the asynchronous dispose operation.</returns>
    public async ValueTask DisposeAsync()
    {
        if(_disposed)
        {
            return;
        }

        // The flag is set before any awaited work, so a second call made during disposal returns
        // at once.
        _disposed = true;
        // Unsubscribing first stops a settings change from rebuilding endpoints or clearing the
        // cache while disposal runs.
        _optionsChangeSubscription?.Dispose();
        // After this, For can still hand out wrappers, and their first use would fill the new
        // empty cache again.
        await ClearCacheAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Disposes the router and all cached clients synchronously.
    /// </summary>
    public void Dispose()
    {
        if(_disposed)
        {
            return;
        }

        _disposed = true;
        // Unsubscribing before clearing stops a late change callback from running its own clear
        // alongside this one.
        _optionsChangeSubscription?.Dispose();
        // The synchronous path does not wait for in-flight creations, so clients that finish later
        // are never disposed by the router.
        ClearCache();
    }
}
