/*
 * Wraps one connected OPC UA client session and offers write, read, browse and subscribe
 * operations on it as string-based calls, plus an orderly shutdown. Reads, writes, session closing
 * and subscription creation are routed by session name through the shared UAManager from
 * OPCUASessionCache, while browsing and subscription removal call the wrapped Session directly.
 * Keep-alive events keep the IsLive flag current and, once keep-alive has stopped, ask the cache
 * to close the session. Every public operation except Dispose is timed and first checks that the
 * object is not disposed; all but Close also check that the session is connected. Close and
 * Dispose detach the event handlers, so the session must not be used after either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opc.Ua;
using Opc.Ua.Client;
using SolriTia.Opc.Ua.Client;
using PELTENOR.Logging;

namespace PELTENOR.DataHub.OPCUA
{
    public class OPCUASession : IOPCUASession, IDisposable
    {
        /// <summary>
        /// Used for normal diagnostics; _timingLogger below is used only by the ExecutionTimer
        /// scopes that wrap each public operation.
        /// </summary>
        private static readonly QWLogger _logger = new QWLogger(typeof(OPCUASession));
        private static readonly QWLogger _timingLogger = new QWLogger(typeof(OPCUASession), true);

        /// <summary>
        /// Set once by Dispose(bool) and never cleared, so every later call that checks it throws
        /// ObjectDisposedException.
        /// </summary>
        private bool _disposed;
        private Session _session;
        /// <summary>
        /// Tracks keep-alive health rather than the transport state that IsConnected reads, so the
        /// two can differ until the next keep-alive event arrives.
        /// </summary>
        private bool _isLive;

        /// <summary>
        /// The caller passes an already created session; IsLive starts from its current connected
        /// state, and the two handlers stay attached until Close or Dispose removes them.
        /// </summary>
        public OPCUASession(Session session)
        {
            _session = session;
            _isLive = session.Connected;

            session.KeepAlive += Session_KeepAlive;
            session.PublishError += Session_PublishError;
        }

        /// <summary>
        /// Reads the session directly, so it fails once Dispose has set _session to null.
        /// </summary>
        public bool IsKeepAliveStopped => _session.KeepAliveStopped;
        public bool IsLive => _isLive;
        public bool IsConnected => _session != null && _session.Connected;
        public string SessionId => _session?.SessionId.ToString();
        private UAManager SessionManager => OPCUASessionCache.Instance.SessionManager;

        // Private helper method to check if disposed
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
        private void ThrowIfNotConnected()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Session is not connected.");
            }
        }

        /// <summary>
        /// Only logs the status; the session stays open and IsLive is left unchanged.
        /// </summary>
        private void Session_PublishError(Session session, PublishErrorEventArgs e)
        {
            _logger.LogWarning("[{name}] Publish error, closing session. Status: {status}", nameof(Session_PublishError), e.Status);

        }

        /// <summary>
        /// A null or non-Bad status counts as success and sets IsLive true, so an Uncertain
        /// keep-alive status still marks the session live.
        /// </summary>
        private void Session_KeepAlive(Session session, KeepAliveEventArgs e)
        {
            if (session == null)
            {
                _logger.LogWarning("[{name}] Received null session", nameof(Session_KeepAlive));
                return;
            }

            if (e.Status != null && Opc.Ua.ServiceResult.IsBad(e.Status))
            {
                _logger.LogWarning("[{name}] Keep alive failed. Status: {status}", nameof(Session_KeepAlive), e.Status);
                _isLive = false;
                // A single failed keep-alive only clears IsLive; closing through the cache is
                // requested only once the session reports that keep-alive has stopped entirely.
                if (session.KeepAliveStopped)
                {
                    OPCUASessionCache.Instance.TryCloseSession(session.SessionName);
                }
            }
            else
            {
                _logger.LogDebug("[{name}] Keep alive succeeded. Session: {session}", nameof(Session_KeepAlive), session.SessionName);
                _isLive = true;
            }
        }

        /// <summary>
        /// The value is always sent as a string inside a DataValue, and the method returns true
        /// only for a Good status, so an Uncertain result also yields false.
        /// </summary>
        public bool TryWriteValue(string tagPath, string value)
        {
            using (new ExecutionTimer(_timingLogger, nameof(TryWriteValue)))
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();

                var dataValue = new DataValue
                {
                    Value = value
                };
                return StatusCode.IsGood(SessionManager.WriteValue(_session.SessionName, tagPath, dataValue));
            }
        }

        public string ReadValue(string tagPath)
        {
            using (new ExecutionTimer(_timingLogger, nameof(ReadValue)))
            {
                ThrowIfDisposed();
                ThrowIfNotConnected();

                DataValue dataValue;
                // Returns null both for a non-Good read status and for a Good read whose value is
                // null, so callers cannot tell these two cases apart.
                return StatusCode.IsGood(SessionManager.ReadValue(_session.SessionName, tagPath, out dataValue)) ? dataValue.Value?.ToString() : null;
            }
        }

        /// <summary>
        /// Calling Close after Dispose throws ObjectDisposedException; an error raised while
        /// closing is logged and never rethrown to the caller.
        /// </summary>
        public void Close()
        {
            using (new ExecutionTimer(_timingLogger, nameof(Close)))
            {
                ThrowIfDisposed();
                if (_session == null)
                {
                    // Nothing to close
                    return;
                }
                try
                {
                    // IsLive is cleared and the handlers are detached first, so a keep-alive
                    // arriving during teardown can neither mark the session live again nor ask the
                    // cache to close it a second time.
                    _isLive = false;
                    _session.KeepAlive -= Session_KeepAlive;
                    _session.PublishError -= Session_PublishError;

                    // The handlers are already detached at this point, so a disconnected session
                    // remains unsubscribed even though nothing is closed on the server side.
                    if (!_session.Connected)
                    {
                        _logger.LogInfo("[{name}] Session is not connected, skipping close. session {sessionName} / {sessionId}", nameof(Close), _session.SessionName, _session.SessionId);
                        return;
                    }

                    // close all subscriptions
                    if (_session.SubscriptionCount > 0)
                    {
                        _logger.LogInfo("[{name}] Removing subscriptions for session {sessionName} / {sessionId}", nameof(Close), _session.SessionName, _session.SessionId);
                        // Copies the collection into a list first, so the removal call gets a
                        // snapshot instead of the live collection it is changing.
                        var subscriptions = _session.Subscriptions.ToList();
                        _session.RemoveSubscriptions(subscriptions);
                    }

                    _logger.LogInfo("[{name}] Closing session {sessionName} / {sessionId}", nameof(Close), _session.SessionName, _session.SessionId);
                    // The close goes through the manager by session name; a Bad status is only
                    // logged and Close still finishes normally.
                    var code = SessionManager.CloseSession(_session.SessionName);
                    if (StatusCode.IsBad(code))
                    {
                        _logger.LogError("[{name}] Error while closing session {sessionName} / {sessionId}. StatusCode: {statusCode}, {statusMessage}", nameof(Close), _session.SessionName, _session.SessionId, code, new StatusCode(code).ToString());
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[{name}] Error closing session. session {sessionName} / {sessionId}", nameof(Close), _session.SessionName, _session.SessionId);
                }
            }
        }

        /// <summary>
        /// Close runs here while _disposed is still false, which is why it does not throw; only
        /// afterwards is _disposed set, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_session != null)
                    {
                        // Close detaches this handler as well, so removing it here first only
                        // repeats that step.
                        _session.PublishError -= Session_PublishError;
                        Close();
                        _session.Dispose();
                        _session = null;
                    }
                }

                _isLive = false;
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A null, empty or whitespace nodeId is passed on as null, which the inner method turns
        /// into the root Objects folder.
        /// </summary>
        public IReadOnlyList<OPCUANode> BrowseNode(string nodeId)
        {
            using (new ExecutionTimer(_timingLogger, nameof(BrowseNode)))
            {
                _logger.LogInfo("[{name}] Browsing nodeId: {nodeId}", nameof(BrowseNode), nodeId ?? "NULL");
                ThrowIfDisposed();
                ThrowIfNotConnected();

                NodeId id = null;
                if (!string.IsNullOrWhiteSpace(nodeId))
                {
                    _logger.LogInfo("[{name}] Creating NodeId", nameof(BrowseNode));
                    id = new NodeId(nodeId);
                }
                return BrowseNodeByNodeId(id);
            }
        }

        private IReadOnlyList<OPCUANode> BrowseNodeByNodeId(NodeId nodeId)
        {
            using (new ExecutionTimer(_timingLogger, nameof(BrowseNodeByNodeId)))
            {
                _logger.LogInfo("[{name}] Browsing node by Id {node}", nameof(BrowseNodeByNodeId), nodeId);
                ThrowIfDisposed();
                ThrowIfNotConnected();

                // For example, BrowseNode(null) browses ObjectsFolder and returns its direct
                // Object and Variable children reached through hierarchical references.
                var id = nodeId ?? ObjectIds.ObjectsFolder;
                var browseDescription = new BrowseDescription
                {
                    NodeId = id,
                    BrowseDirection = BrowseDirection.Forward,
                    ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                    IncludeSubtypes = true,
                    NodeClassMask = (uint)NodeClass.Variable | (uint)NodeClass.Object,
                    ResultMask = (uint)BrowseResultMask.All,
                };
                var session = _session;
                var nodesToBrowse = new BrowseDescriptionCollection { browseDescription };
                BrowseResultCollection results;
                DiagnosticInfoCollection diagnosticInfos;
                
                // A maximum of 0 references per node sets no limit from the client; the server may
                // still apply its own.
                var responseHeader = session.Browse(null, null, 0, nodesToBrowse, out results, out diagnosticInfos);

                var nodes = new List<OPCUANode>();
                // A Bad service result returns an empty list instead of throwing, so callers
                // cannot tell a failure from a node without children.
                if (StatusCode.IsBad(responseHeader.ServiceResult))
                {
                    _logger.LogError("[{name}] Error while browsing node: {nodeId}. StatusCode: {statusCode}", nameof(BrowseNodeByNodeId), nodeId, responseHeader.ServiceResult);
                    return nodes;
                }
                _logger.LogDebug("[{name}] Found {count} results rows", nameof(BrowseNodeByNodeId), results.Count);
                foreach (var result in results)
                {
                    // Children beyond what the server returns in one reply wait behind a
                    // continuation point; they are fetched until none is left.
                    var continuationPoint = result.ContinuationPoint;
                    while (continuationPoint != null && continuationPoint.Length > 0)
                    {
                        // Passing false keeps the continuation point alive so the next page can be
                        // fetched; the loop ends when the server returns a null or empty point.
                        session.BrowseNext(null, false, continuationPoint, out continuationPoint, out var references);
                        result.References.AddRange(references);
                    }
                    _logger.LogDebug("[{name}] Found {count} references rows, status {status}", nameof(BrowseNodeByNodeId), result.References.Count,result.StatusCode);
                    foreach (var reference in result.References)
                    {
                        _logger.LogDebug("[{name}] Found reference DisplayName: {displayName} Id: {nodeId} Class: {class}", nameof(BrowseNodeByNodeId), reference.DisplayName.Text, reference.NodeId, reference.NodeClass);
                        // Node ids and classes are turned into their string forms, so the caller
                        // gets plain strings rather than OPC UA types.
                        nodes.Add(new OPCUANode { DisplayName = reference.DisplayName.Text, NodeId = reference.NodeId.ToString(), Class = reference.NodeClass.ToString() });
                    }
                }
                return nodes;
            }
        }

        /// <summary>
        /// Returns the subscription id as a string, or null when callback is null or the manager
        /// returns a Bad status; callback receives path, client handle, value, classic quality and
        /// timestamp.
        /// </summary>
        public string CreateSubscription(string subscriptionName, double deadband, int samplingInterval, IEnumerable<OPCUATag> tags, Action<string, uint, string, int, string> callback)
        {
            using (new ExecutionTimer(_timingLogger, nameof(CreateSubscription)))
            {
                _logger.LogInfo("[{name}] Creating subscription {subscriptionName}", nameof(CreateSubscription), subscriptionName);
                ThrowIfDisposed();
                ThrowIfNotConnected();

                if (callback == null)
                {
                    return null;
                }

                // An existing subscription with the same name is returned as is, so the tags,
                // deadband and sampling interval of this call are ignored in that case.
                var subscription = SessionManager.GetSubscription(_session.SessionName, subscriptionName);
                if (subscription != null)
                {
                    // if running with the same name, get out
                    return subscription.Id.ToString();
                }

                // Starts from the session's default subscription settings and then overrides the
                // publishing interval to 1000 milliseconds along with the name.
                subscription = new Subscription(_session.DefaultSubscription)
                {
                    PublishingInterval = 1000,
                    DisplayName = subscriptionName,
                };

                var monitoredItems = new List<MonitoredItem>();
                foreach (var tag in tags)
                {
                    MonitoredItem item;
                    // if we send the clientHandle, the callback will get the clientHandle as a unique identifier that we can use to match the tag, otherwise, we need to use the startnodeid + path to find it back in the config...
                    // using clienthandle
                    if (tag.ClientHandle > 0)
                    {
                        // A positive ClientHandle is handed to the item so it comes back in the
                        // callback and lets the caller match the tag directly; zero leaves the
                        // handle to MonitoredItem's own default.
                        item = new MonitoredItem(tag.ClientHandle);
                    }
                    // normal
                    else
                    {
                        item = new MonitoredItem();
                    }
                    item.DisplayName = (string.IsNullOrEmpty(tag.DisplayName)) ? tag.TagPath : tag.DisplayName;
                    // The explicit cast parses TagPath as an OPC UA node id string, so a TagPath
                    // that is not a valid node id fails here.
                    item.StartNodeId = (NodeId)tag.TagPath;
                    item.AttributeId = subscription.DefaultItem.AttributeId;
                    item.SamplingInterval = samplingInterval;
                    item.QueueSize = subscription.DefaultItem.QueueSize;
                    item.DiscardOldest = subscription.DefaultItem.DiscardOldest;

                    // With an absolute deadband of 0.5, a value moving from 10.0 to 10.3 is not
                    // reported, while a move to 10.6 or any status change is; a deadband of 0 or
                    // less attaches no filter.
                    if (deadband > 0)
                    {
                        var filter = new DataChangeFilter
                        {
                            Trigger = DataChangeTrigger.StatusValue,
                            DeadbandType = (uint)DeadbandType.Absolute,
                            DeadbandValue = deadband
                        };
                        item.Filter = filter;
                    }
                    monitoredItems.Add(item);
                }

                // Handlers are attached before the items are added and the subscription is
                // created, so notifications that arrive once the server starts publishing already
                // have a handler.
                monitoredItems.ForEach(x =>
                {
                    x.Notification += (MonitoredItem item, MonitoredItemNotificationEventArgs args) =>
                    {
                        _logger.LogDebug("[{name}] Notification received for {item}", nameof(CreateSubscription), item.DisplayName);
                        // Prefers the item's last value and falls back to the newest queued value;
                        // when neither exists the callback is skipped for this notification.
                        var dataValue = item.LastValue as DataValue ??
                                        item.DequeueValues().LastOrDefault();
                        if (dataValue == null)
                        {
                            _logger.LogWarning("[{name}] No data value found for {item}", nameof(CreateSubscription), item.DisplayName);
                            return;
                        }

                        // Map OPC Status Code to classic quality
                        var quality = MapOpcUaStatusToClassicQuality(dataValue.StatusCode);

                        var clientHandle = item.ClientHandle;
                        var value = dataValue.Value?.ToString();
                        var path = item.StartNodeId.ToString();
                        // The T and Z are literal characters, so fractional seconds are dropped
                        // and no time-zone conversion is done on the timestamp.
                        var timestamp = dataValue.SourceTimestamp.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
                        
                        _logger.LogDebug("[{name}] Calling callback for {item}", nameof(CreateSubscription), item.DisplayName);
                        callback(path, clientHandle, value, quality, timestamp);
                    };
                });

                subscription.AddItems(monitoredItems);
                // The subscription is passed by reference, so the Id returned below is read from
                // whatever object the manager leaves in that variable.
                var code = SessionManager.CreateSubscription(_session.SessionName, ref subscription);
                if (StatusCode.IsBad(code))
                {
                    _logger.LogError("[{name}] Unable to create subscription status code:{statusCode}", nameof(CreateSubscription), code);
                    return null;
                }

                _logger.LogDebug("[{name}] Subscription created with {count} items", nameof(CreateSubscription), monitoredItems.Count);
                return subscription.Id.ToString();
            }
        }

        // Method to map OPC UA Status Code to classic quality
        public static int MapOpcUaStatusToClassicQuality(StatusCode statusCode)
        {
            if (StatusCode.IsGood(statusCode))
            {
                return 192; // Classic Good
            }
            else if (StatusCode.IsUncertain(statusCode))
            {
                return 64; // Classic Uncertain
            }
            else if (StatusCode.IsBad(statusCode))
            {
                return 0; // Classic Bad
            }
            else
            {
                return 0; // Default to Bad for unknown status codes
            }
        }
    }
}
