/*
 * Acts as a facade over the process-wide OPCUASessionCache singleton. Each operation looks up a
 * session by server name, hands the OPC UA call to that session, and reports the outcome as an
 * OPCUAResult, an array or a list. Read, write, browse and the connection check only look up
 * sessions that already exist, and only Connect creates one. Apart from Connect's argument check,
 * every method body runs inside an ExecutionTimer bound to the timing logger, while the plain
 * logger records calls and errors. Server names come from OPCUAConfigurationManager, and Shutdown
 * closes all cached sessions at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTENOR.Logging;

namespace PELTENOR.DataHub.OPCUA
{
    public class OPCUAClient : IOPCUAClient
    {
        #region Private Fields

        /// <summary>
        /// General logger for call tracing, warnings and errors. It is static, so every OPCUAClient
        /// instance writes through the same logger.
        /// </summary>
        private static readonly QWLogger _logger = new QWLogger(typeof(OPCUAClient));
        /// <summary>
        /// A second logger for the same type, created with the extra true flag and passed only to
        /// ExecutionTimer blocks, so duration records stay apart from _logger's messages.
        /// </summary>
        private static readonly QWLogger _timingLogger = new QWLogger(typeof(OPCUAClient), true);

        #endregion

        #region Public Constructors

        public OPCUAClient()
        {
        }
        #endregion
        #region Public Methods


        /// <summary>
        /// Returns false rather than throwing when no session is cached under serverName, and
        /// otherwise mirrors the session's own IsConnected flag. There is no try/catch here, so an
        /// exception from the cache reaches the caller.
        /// </summary>
        public bool IsConnected(string serverName)
        {
            using (new ExecutionTimer(_timingLogger, nameof(IsConnected)))
            {
                var session = OPCUASessionCache.Instance.GetSession(serverName);
                return session != null && session.IsConnected;
            }
        }

        public OPCUAResult Shutdown()
        {
            using (new ExecutionTimer(_timingLogger, nameof(Shutdown)))
            {
                _logger.LogInfo("[{name}] Shutting down", nameof(Shutdown));
                var result = new OPCUAResult();

                try
                {
                    result.Success = OPCUASessionCache.Instance.TryCloseAllSessions();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error shutting down", nameof(Shutdown));
                    result.Success = false;
                    result.ErrorMessage = ex.ToString();
                }

                // The else-if branch runs only when TryCloseAllSessions returned false without
                // throwing, because the catch block has already filled ErrorMessage. The fixed
                // message therefore never overwrites an exception's text.
                if (result.Success)
                {
                    _logger.LogInfo("[{name}] Shutdown complete", nameof(Shutdown));
                }
                else if (string.IsNullOrEmpty(result.ErrorMessage))
                {
                    _logger.LogError("[{name}] Unable to remove all sessions.", nameof(Shutdown));
                    result.ErrorMessage = "Unable to remove all sessions.";
                }

                return result;
            }
        }

        /// <summary>
        ///     Write a value to the point name specified.
        /// </summary>
        public OPCUAResult WriteValue(string serverName, string tagPath, string value)
        {
            using (new ExecutionTimer(_timingLogger, nameof(WriteValue)))
            {
                _logger.LogInfo("[{name}] Writing {tagPath} value {value} to {serverName}", nameof(WriteValue), tagPath, value,
                    serverName);
                var result = new OPCUAResult();

                try
                {
                    // Looks up an existing session only. When none is cached, the result is
                    // Success false with a message naming the server, and no connection is
                    // attempted.
                    var session = OPCUASessionCache.Instance.GetSession(serverName);
                    if (session == null)
                    {
                        _logger.LogWarning("[{name}] Session not found for {serverName}", nameof(WriteValue), serverName);
                        result.Success = false;
                        result.ErrorMessage = $"Session not found for {serverName}";
                        return result;
                    }

                    // Success comes from the session's boolean outcome, but Result echoes the
                    // requested value even when the write fails, so callers must check Success
                    // before trusting Result.
                    result.Success = session.TryWriteValue(tagPath, value);
                    result.Result = value;

                    if (!result.Success)
                    {
                        result.ErrorMessage = "Failed to write value.";
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error writing {tag} value {value} on {serverName}", nameof(WriteValue),
                        tagPath, value, serverName);
                    result.Success = false;
                    result.ErrorMessage = ex.ToString();
                }

                return result;
            }
        }

        /// <summary>
        ///     Read a value from the point name specified.
        /// </summary>
        public OPCUAResult ReadValue(string serverName, string tagPath)
        {
            using (new ExecutionTimer(_timingLogger, nameof(ReadValue)))
            {
                _logger.LogInfo("[{name}] Reading {tagPath} from {serverName}", nameof(ReadValue), tagPath, serverName);
                var result = new OPCUAResult();

                try
                {
                    var session = OPCUASessionCache.Instance.GetSession(serverName);
                    if (session == null)
                    {
                        _logger.LogWarning("[{name}] Session not found for {serverName}", nameof(ReadValue), serverName);
                        result.Success = false;
                        result.ErrorMessage = $"Session not found for {serverName}";
                        return result;
                    }

                    // Success is set only after ReadValue returns. If reading throws, the catch
                    // block sets Success false and stores the full exception text instead.
                    result.Result = session.ReadValue(tagPath);
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error getting value for {tag} on {serverName}", nameof(ReadValue), tagPath,
                        serverName);
                    result.Success = false;
                    result.ErrorMessage = ex.ToString();
                }

                return result;
            }
        }


        /// <summary>
        /// Returns the nodes that the named server's session browses from nodeId. A missing session
        /// and any exception both yield an empty array, so callers can tell an error from a node
        /// with no children only through the log.
        /// </summary>
        public OPCUANode[] Browse(string serverName, string nodeId)
        {
            using (new ExecutionTimer(_timingLogger, nameof(Browse)))
            {
                _logger.LogInfo("[{name}] Browsing {serverName} at {nodeId}", nameof(Browse), serverName, nodeId);

                try
                {
                    var session = OPCUASessionCache.Instance.GetSession(serverName);
                    if (session == null)
                    {
                        _logger.LogError("Attempted to browse {serverName} without a connection. Node: {nodeId}",
                            serverName, nodeId);
                        return new OPCUANode[0];
                    }

                    return session.BrowseNode(nodeId).ToArray();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error browsing nodes.");
                    return new OPCUANode[0];
                }
            }
        }

        /// <summary>
        /// Asks the session manager for discovery URLs on the local network, then collects each
        /// one's endpoint URLs into a list without duplicates. A bad status from the network browse
        /// returns an empty list at once.
        /// </summary>
        public IReadOnlyList<string> DiscoverServers()
        {
            using (new ExecutionTimer(_timingLogger, nameof(DiscoverServers)))
            {
                _logger.LogInfo("[{name}] Discovering servers on local network", nameof(DiscoverServers));
                var discoveredServerUrls = new List<string>();
                try
                {
                    var error =
                        OPCUASessionCache.Instance.SessionManager.BrowseLocalNetwork(out var discoveryUrls);
                    if (Opc.Ua.StatusCode.IsBad(error))
                    {
                        return discoveredServerUrls;
                    }

                    // A bad status from any GetEndpoints call is thrown and caught below, which
                    // stops the loop, but URLs gathered before it are still returned. For example,
                    // if the second of three discovery URLs fails, only the first one's endpoints
                    // come back.
                    foreach (var discoveryUrl in discoveryUrls)
                    {
                        var status =
                            OPCUASessionCache.Instance.SessionManager.GetEndpoints(discoveryUrl,
                                out var endpointUrls);

                        if (Opc.Ua.StatusCode.IsBad(status))
                        {
                            throw new Opc.Ua.ServiceResultException(status);
                        }

                        foreach (var endpointUrl in endpointUrls)
                        {
                            // List.Contains compares strings ordinally, so an endpoint advertised
                            // by two discovery URLs is added only once.
                            if (!discoveredServerUrls.Contains(endpointUrl))
                            {
                                discoveredServerUrls.Add(endpointUrl);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error discovering servers", nameof(DiscoverServers));
                }

                return discoveredServerUrls;
            }
        }

        public string[] GetConfiguredServers()
        {
            using (new ExecutionTimer(_timingLogger, nameof(GetConfiguredServers)))
            {
                // Starting from an empty list means a failed load, such as a file that cannot be
                // decrypted or parsed, returns an empty array instead of throwing.
                IReadOnlyList<string> items = new List<string>();
                try
                {
                    items = OPCUAConfigurationManager.LoadConfigurations().ConnectionConfigurations.Select(x => x.ServerName).ToArray();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error loading servers", nameof(GetConfiguredServers));
                }

                return items.ToArray();
            }
        }

        /// <summary>
        /// Forces a connection.
        /// </summary>
        public IOPCUASession Connect(string serverAddress)
        {
            // Null, empty and whitespace-only addresses all raise ArgumentNullException. The check
            // runs before the timer starts, so rejected calls are neither timed nor logged.
            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                throw new ArgumentNullException(nameof(serverAddress));
            }

            using (new ExecutionTimer(_timingLogger, nameof(Connect)))
            {
                _logger.LogInfo("[{name}] Connecting to {endpointAddress}", nameof(Connect), serverAddress);

                try
                {
                    // Unlike the other operations, a failure here is rethrown. Only
                    // ServiceResultException is turned into an InvalidOperationException carrying
                    // the status code and message; any other exception propagates unchanged.
                    return OPCUASessionCache.Instance.CreateSession(serverAddress);
                }
                catch (Opc.Ua.ServiceResultException ex)
                {
                    _logger.LogError(ex, "[{name}] Connection to {endpointAddress} failed. Status code:{statusCode} Message:{message}", nameof(Connect), serverAddress, ex.StatusCode, ex.Message);
                    throw new InvalidOperationException($"Connection to {serverAddress} failed. Status code:{ex.StatusCode} Message:{ex.Message}");
                }
            }
        }

        #endregion
    }
}
