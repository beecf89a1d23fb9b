/*
 * Bridges COM clients to the DataHub OPC UA library. Connect, IsConnected, discovery, browsing,
 * reads, writes and shutdown each build a fresh OPCUAClient per call and copy its results into
 * COM-visible QW types. They turn exceptions into logged failures, false or empty arrays instead
 * of letting them reach the caller. Subscriptions work by polling: CreateSubscription takes a
 * session from OPCUASessionCache and registers a callback that pushes each change onto a static
 * queue, and GetListOfItemChangeInfo drains that queue, keeping the last change per node and
 * client handle.
 */
using PELTENOR.DataHub.Interop.Logging;
using PELTENOR.DataHub.OPCUA;
using PELTENOR.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    /// <summary>
    /// COM contract for the client. The Guid fixes the interface identity, and declaration order
    /// sets the layout COM clients bind against.
    /// </summary>
    [Guid("C1FFDF59-1312-4F22-B0C4-A1DB029E6251")]
    [ComVisible(true)]
    public interface IQWOPCUAClient
    {
        IQWOPCUAResult Connect(string serverName);
        bool IsConnected(string serverName);
        IQWOPCUAResult Shutdown();
        string[] DiscoverServers();
        string[] GetConfiguredServers();
        IQWOPCUANode[] Browse(string serverName, string nodeId);
        IQWOPCUAResult CreateSubscription(string serverName, string subscriptionName, double deadBand, int samplingInterval, IQWOPCUATagCollection subscriptionTags);
        IQWOPCUAItemChangeInfo[] GetListOfItemChangeInfo();
        IQWOPCUAResult ReadValue(string serverName, string tagPath);
        IQWOPCUAResult WriteValue(string serverName, string tagPath, string value);
        void ConfigureConnections();
    }

    /// <summary>
    /// Library for OPC UA Client
    /// </summary>

    [Guid("BAC706AB-5BEA-4452-B688-402DEA4CDFA9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUAClient : IQWOPCUAClient
    {
        /// <summary>
        /// Static, so one logger serves every instance and the subscription callbacks.
        /// </summary>
        private static readonly QWLogger _logger = new QWLogger(typeof(QWOPCUAClient));
        /// <summary>
        /// Shared by all instances: subscription callbacks enqueue while GetListOfItemChangeInfo
        /// dequeues, and ConcurrentQueue lets both proceed without a lock. Changes stay here until
        /// some caller polls.
        /// </summary>
        private static ConcurrentQueue<IQWOPCUAItemChangeInfo> _itemChangeInfoQueue = new ConcurrentQueue<IQWOPCUAItemChangeInfo>();

        /// <summary>
        /// Return list of item change info since last call.
        /// </summary>
        /// <returns>List of IQWOPCUAItemChangeInfo</returns>
        /// <remarks>Client is expected to poll this method to get next item change info.
        /// Multiple changes to same item are aggregated and only the last value is returned.
        /// </remarks>
        public IQWOPCUAItemChangeInfo[] GetListOfItemChangeInfo()
        {
            // Keyed by node and client handle so repeated changes collapse into one entry, with
            // later dequeues overwriting earlier ones. Each kept entry's Timestamp is rewritten in
            // place as local time in yyyy-MM-dd HH:mm:ss form. ToLocalTime treats a string with no
            // offset as UTC, and an unparsable string is left unchanged with a warning.
            var infoDictionary = new Dictionary<string, IQWOPCUAItemChangeInfo>();
            // Queue length at entry. The check below uses it to bound one call's work while
            // callbacks keep enqueuing.
            var loopGuard = _itemChangeInfoQueue.Count;
            var count = 0;

            while (_itemChangeInfoQueue.TryDequeue(out var info))
            {
                _logger.LogDebug("[{name}] Dequeued item change info. nodeId={nodeId} ch={clientHandle}, ov={objectValue}, q={quality}, ts={timestamp} ",
                    nameof(GetListOfItemChangeInfo), info.NodeId, info.ClientHandle, info.Value, info.Quality, info.Timestamp);
                // For example, NodeId ns=2;s=Pump1 with ClientHandle 7 gives key ns=2;s=Pump1_7.
                // The same node under two handles stays as two entries.
                var key = $"{info.NodeId}_{info.ClientHandle}";
                
                if (infoDictionary.ContainsKey(key))
                {
                    _logger.LogDebug("[{name}] Item exists", nameof(GetListOfItemChangeInfo));
                    infoDictionary[key] = info;
                }
                else
                {
                    _logger.LogDebug("[{name}] New item", nameof(GetListOfItemChangeInfo));
                    infoDictionary.Add(key, info);
                }
                // Adjust timestamp to be local time
                if(DateTime.TryParse(info.Timestamp, out DateTime adjustedTimestamp))
                    infoDictionary[key].Timestamp = adjustedTimestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                else
                    _logger.LogWarning("[{name}] Unable to parse timestamp {timestamp}", nameof(GetListOfItemChangeInfo), info.Timestamp);

                count++;
                // With 3 items queued at entry, count exceeds loopGuard on the fourth dequeue and
                // the loop stops, leaving newer changes for the next poll. With an empty queue at
                // entry, loopGuard is 0 and the loop ends at the first failed TryDequeue or after
                // one item.
                if (count > loopGuard)
                {
                    _logger.LogDebug("[{name}] Throttling item change info. Number items in queue when started={loopGuard}",
                            nameof(GetListOfItemChangeInfo), loopGuard);
                    break;
                }
            }

            return infoDictionary.Values.ToArray();
        }

        public bool IsConnected(string serverName)
        {
            try
            {
                // This class holds no connection, so the answer is whatever a new OPCUAClient
                // reports for serverName. Any exception is logged and becomes false.
                return new DataHub.OPCUA.OPCUAClient().IsConnected(serverName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error checking connection to {serverName}", nameof(IsConnected), serverName);
                return false;
            }
        }
        /// <summary>
        /// Connect to an OPCUA server 
        /// </summary>
        /// <param name="serverName">DataHub configured connection</param>
        /// <returns>OPCUAResult. Success=false when unable to connect.</returns>
        public IQWOPCUAResult Connect(string serverName)
        {
            _logger.LogInfo("[{name}] Connecting to {serverName}", nameof(Connect), serverName);
            QWOPCUAResult result = new QWOPCUAResult();
            try
            {
                // Success here means only that Connect returned without throwing. Result then
                // echoes serverName back.
                new DataHub.OPCUA.OPCUAClient().Connect(serverName);
                _logger.LogDebug("[{name}] Connected to {serverName}", nameof(Connect), serverName);
                result.Success = true;
                result.Result = serverName;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error connecting", nameof(Connect));
                result.Success = false;
                // Only ex.Message is returned here. ReadValue, WriteValue, CreateSubscription and
                // Shutdown return the full exception text instead.
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Discover servers
        /// </summary>
        /// <returns>List of server connection strings or an empty list if none found.</returns>
        public string[] DiscoverServers()
        {
            _logger.LogInfo("Discovering servers");
            try
            {
                // On failure the exception is logged and an empty array returned, so the caller
                // sees the same result as when no servers are found.
                return new DataHub.OPCUA.OPCUAClient().DiscoverServers().ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error discovering servers");
            }
            return new string[] { };
        }

        /// <summary>
        /// Gets configured servers
        /// </summary>
        /// <returns>List of server connection strings or an empty list if none found.</returns>
        public string[] GetConfiguredServers()
        {
            _logger.LogInfo("Loading configured servers");
            try
            {
                // Failure handling matches DiscoverServers: any exception becomes an empty array.
                return new DataHub.OPCUA.OPCUAClient().GetConfiguredServers().ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading servers");
            }
            return new string[] { };
        }

        /// <summary>
        /// Discover nodes 
        /// </summary>
        /// <param name="serverName">Configured server connection.</param>
        /// <param name="nodeId">Node you wish to browse</param>
        /// <returns>Array of child QWOPCUANodes</returns>
        public IQWOPCUANode[] Browse(string serverName, string nodeId)
        {
            _logger.LogInfo("Browsing {serverName} at {nodeId}", serverName, nodeId);
            try
            {
                // Each library OPCUANode is copied into a new QWOPCUANode. Any exception,
                // including one during mapping, yields an empty array, which looks the same as a
                // node with no children.
                return new DataHub.OPCUA.OPCUAClient().Browse(serverName, nodeId).Select(x =>
                {
                    return new QWOPCUANode().FromOPCUANode(x);
                }).ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error browsing nodes.");
            }
            return new QWOPCUANode[] { };
        }


        /// <summary>
        /// Blocking, synchronous call to read node Datavalue 
        /// </summary>
        /// <param name="serverName">Configured server connection.</param>
        /// <param name="tagPath">Tag path to read.</param>
        /// <returns>OPCUAResult.</returns>
        public IQWOPCUAResult ReadValue(string serverName, string tagPath)
        {
            _logger.LogInfo("[{name}] Reading {tagPath} from {serverName}", nameof(ReadValue), tagPath, serverName);
            try
            {

                // The library result is copied field by field, so its Success, ErrorMessage and
                // Result reach the caller unchanged.
                var result = new DataHub.OPCUA.OPCUAClient().ReadValue(serverName, tagPath);
                return new QWOPCUAResult().FromOPCUAResult(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error getting value for {tag} on {serverName}", nameof(ReadValue), tagPath, serverName);
                // A thrown error becomes a failed result carrying the full exception text, stack
                // trace included, instead of crossing COM as an exception.
                return new QWOPCUAResult() { Success = false, ErrorMessage = $"{ex}" };
            }
        }

        /// <summary>
        /// Blocking, synchronous call to write into node Datavalue 
        /// </summary>
        /// <param name="serverName">Configured server connection.</param>
        /// <param name="tagPath">Tag path to write value.</param>
        /// <returns>OPCUAResult.</returns>
        public IQWOPCUAResult WriteValue(string serverName, string tagPath, string value)
        {
            _logger.LogInfo("[{name}] Writing {tagPath} value {value} to {serverName}", nameof(WriteValue), tagPath, value, serverName);
            try
            {

                // The value is handed on as the same string; this method does no conversion of it.
                var result = new DataHub.OPCUA.OPCUAClient().WriteValue(serverName, tagPath, value);
                return new QWOPCUAResult().FromOPCUAResult(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error Writing value for {tag}:{value} on {serverName}", nameof(WriteValue), tagPath, value, serverName);
                return new QWOPCUAResult() { Success = false, ErrorMessage = $"{ex}" };
            }
        }


        /// <summary>
        /// Create subscription. 
        /// </summary>
        /// <param name="serverName">Configured server connection.</param>
        /// <returns>OPCUAResult. Success=false when unable to connect.</returns>
        public IQWOPCUAResult CreateSubscription(string serverName,
                                                string subscriptionName,
                                                double deadBand,
                                                int samplingInterval,
                                                IQWOPCUATagCollection subscriptionTags)
        {
            _logger.LogInfo("[{name}] Creating subscription {subscriptionName} on {serverName}",
                nameof(CreateSubscription), subscriptionName, serverName);
            var result = new QWOPCUAResult();
            // A null collection and an empty one are both rejected before any session lookup. Tags
            // is read once here because each read of that property copies the list.
            var tags = subscriptionTags?.Tags;
            if (tags == null || tags.Count == 0)
            {
                _logger.LogWarning("[{name}] No tags provided.", nameof(CreateSubscription));
                result.Success = false;
                result.ErrorMessage = "No tags provided.";
                return result;
            }

            try
            {
                // Needs an existing session for serverName in OPCUASessionCache. Without one, the
                // method returns a failure rather than connecting.
                var connection = OPCUASessionCache.Instance.GetSession(serverName);
                if (connection == null)
                {
                    _logger.LogWarning("[{name}] Session not found for {serverName}", nameof(CreateSubscription), serverName);
                    result.Success = false;
                    result.ErrorMessage = $"Session not found for {serverName}";
                    return result;
                }
                // Each QWOPCUATag converts its int ClientHandle with Convert.ToUInt32. A negative
                // handle therefore throws OverflowException, which the outer catch turns into a
                // failed result before anything is subscribed.
                var opcuaTags = tags.Select(x => x.ToOPCUATag()).ToList();

                // The callback runs once per item change and only enqueues onto the shared static
                // queue. COM callers see the change only when they poll GetListOfItemChangeInfo.
                var subId = connection.CreateSubscription(subscriptionName, deadBand, samplingInterval, opcuaTags, (nodeId, clientHandle, objectValue, quality, timestamp) =>
                {
                    try
                    {
                        _logger.LogDebug("[{name}] Calling OnItemChanged on callback object. node={nodeId} ch={clientHandle}, ov={objectValue}, q={quality}, ts={timestamp} ",
                            nameof(CreateSubscription), nodeId, clientHandle, objectValue, quality, timestamp);

                        // Convert.ToInt32 maps the handle back to the int COM clients supplied. A
                        // value above int.MaxValue throws, and the inner catch logs it, so that
                        // change is not queued.
                        var info = new QWOPCUAItemChangeInfo()
                        {
                            ClientHandle = Convert.ToInt32(clientHandle),
                            Value = objectValue,
                            Quality = quality,
                            Timestamp = timestamp,
                            NodeId = nodeId
                        };
                        _itemChangeInfoQueue.Enqueue(info);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "[{name}] Error handling item change.", "OnItemChanged");
                    }
                });
                result.Success = true;
                // Result carries the subscription id returned by the session's CreateSubscription.
                result.Result = subId;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error creating subscription {subsciptionName} on {serverName}", nameof(CreateSubscription), subscriptionName, serverName);
                result.Success = false;
                result.ErrorMessage = $"{ex}";
            }
            return result;
        }

        /// <summary>
        /// Shutdown all OPC UA connections 
        /// </summary>
        /// <returns>OPCUAResult. </returns>
        public IQWOPCUAResult Shutdown()
        {
            _logger.LogInfo("[{name}] Shutting down", nameof(Shutdown));
            try
            {
                // Like the other calls, this goes through a fresh OPCUAClient, and its result is
                // copied into a QWOPCUAResult.
                OPCUAResult result = new DataHub.OPCUA.OPCUAClient().Shutdown();
                return new QWOPCUAResult().FromOPCUAResult(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[{name}] Error shutting down", nameof(Shutdown));
                return new QWOPCUAResult() { Success = false, ErrorMessage = $"{ex}" };
            }
        }

        /// <summary>
        /// Configure OPCUA Connections from UI 
        /// </summary>
        public void ConfigureConnections()
        {
            // ShowDialog is modal, so the COM caller blocks until the dialog closes. The using
            // block then disposes the form.
            using (QWOPCUAConfigurationDialog configDialog = new QWOPCUAConfigurationDialog())
            {
                configDialog.ShowDialog();
            }
        }
    }
}
