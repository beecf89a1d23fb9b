// Stand-in for the OPC UA stack's client side: sessions, subscriptions, monitored items, browsing
// and reconnecting, working directly on the in-process servers of StandInServer.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Opc.Ua.Client
{
    public delegate void KeepAliveEventHandler(Session session, KeepAliveEventArgs e);
    public delegate void PublishErrorEventHandler(Session session, PublishErrorEventArgs e);
    public delegate void MonitoredItemNotificationEventHandler(MonitoredItem monitoredItem, MonitoredItemNotificationEventArgs e);
    public delegate void BrowserEventHandler(Browser sender, BrowserEventArgs e);
    public delegate void SubscriptionStateChangedEventHandler(Subscription subscription, EventArgs e);

    public class KeepAliveEventArgs : EventArgs
    {
        public KeepAliveEventArgs(ServiceResult status, ServerState currentState) { Status = status; CurrentState = currentState; }
        /// <summary>Null when the server answered.</summary>
        public ServiceResult Status { get; }
        public ServerState CurrentState { get; }
    }

    public class PublishErrorEventArgs : EventArgs
    {
        public PublishErrorEventArgs(ServiceResult status) { Status = status; }
        public ServiceResult Status { get; }
    }

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(IEncodeable notificationValue) { NotificationValue = notificationValue; }
        public IEncodeable NotificationValue { get; }
    }

    public class BrowserEventArgs : EventArgs { }

    public interface INodeCache : ITypeTable
    {
        INode Find(ExpandedNodeId nodeId);
        INode Find(NodeId source, NodeId referenceTypeId, bool isInverse, bool includeSubtypes, QualifiedName browseName);
        string GetDisplayText(ReferenceDescription reference);
    }

    /// <summary>A session with a server: opened by name, kept alive, closed.</summary>
    public class Session : ClientBase, IDisposable
    {
        readonly ITransportChannel m_channel;
        readonly List<Subscription> m_subscriptions = new List<Subscription>();
        readonly Dictionary<string, (List<ReferenceDescription> References, uint Max)> m_continuationPoints = new Dictionary<string, (List<ReferenceDescription>, uint)>();
        StandInServer m_server;
        Timer m_keepAliveTimer;
        int m_keepAliveInterval = 5000;
        bool m_closed;
        bool m_broken;

        public Session(ITransportChannel channel, ApplicationConfiguration configuration, ConfiguredEndpoint endpoint, X509Certificate2 clientCertificate)
        {
            m_channel = channel;
            Endpoint = endpoint;
            NodeCache = new NodeCache(this);
        }

        public ConfiguredEndpoint Endpoint { get; }
        public DiagnosticsMasks ReturnDiagnostics { get; set; }
        /// <summary>The server state this session last acted on.</summary>
        public ServerState LastStatus { get; set; }
        public NodeId SessionId { get; private set; }
        public string SessionName { get; private set; }
        /// <summary>False once a keep-alive failed, until the session is reconnected.</summary>
        public bool Connected => m_server != null && !m_closed && !m_broken && m_server.IsReachable;
        public bool KeepAliveStopped { get; private set; }
        public NamespaceTable NamespaceUris => m_server?.NamespaceUris ?? new NamespaceTable();
        public INodeCache NodeCache { get; }
        public ITypeTable TypeTree => NodeCache;
        public ServiceMessageContext MessageContext { get; } = new ServiceMessageContext();
        public Subscription DefaultSubscription { get; set; } = new Subscription();
        public event KeepAliveEventHandler KeepAlive;
        public event PublishErrorEventHandler PublishError;

        /// <summary>Milliseconds between keep-alives.</summary>
        public int KeepAliveInterval
        {
            get => m_keepAliveInterval;
            set { m_keepAliveInterval = value; m_keepAliveTimer?.Change(value, value); }
        }

        public IEnumerable<Subscription> Subscriptions { get { lock (m_subscriptions) return m_subscriptions.ToList(); } }
        public int SubscriptionCount { get { lock (m_subscriptions) return m_subscriptions.Count; } }

        /// <summary>The server, when the session is open and the server reachable.</summary>
        internal StandInServer Server
        {
            get
            {
                if (m_closed || m_server == null) throw new ServiceResultException(StatusCodes.BadSessionClosed, "The session is not open.");
                if (m_broken) throw new ServiceResultException(StatusCodes.BadServerNotConnected, "The session lost its server and is not reconnected.");
                m_server.CheckReachable();
                return m_server;
            }
        }

        public void Open(string sessionName, uint sessionTimeout, IUserIdentity identity, IList<string> preferredLocales)
        {
            StandInServer server = StandInServer.Connect(m_channel.EndpointUrl);
            server.Authenticate(identity);
            m_server = server;
            SessionName = sessionName;
            SessionId = new NodeId(Guid.NewGuid(), 1);
            m_keepAliveTimer = new Timer(_ => OnKeepAlive(), null, m_keepAliveInterval, m_keepAliveInterval);
        }

        void OnKeepAlive()
        {
            if (!Monitor.TryEnter(m_keepAliveTimer)) return;
            try
            {
                bool reachable = Connected;
                m_broken |= !reachable;
                KeepAliveStopped = !reachable;
                var status = reachable ? null : new ServiceResult(StatusCodes.BadServerNotConnected);
                KeepAlive?.Invoke(this, new KeepAliveEventArgs(status, reachable ? ServerState.Running : ServerState.CommunicationFault));
                if (!reachable && SubscriptionCount > 0) PublishError?.Invoke(this, new PublishErrorEventArgs(status));
            }
            catch (Exception e)
            {
                Utils.Trace("Keep-alive handler failed: {0}", e.Message);
            }
            finally
            {
                Monitor.Exit(m_keepAliveTimer);
            }
        }

        /// <summary>Resumes the session once its server can be reached again.</summary>
        internal bool Reconnect()
        {
            if (m_closed || m_server == null || !m_server.IsReachable) return false;
            m_broken = false;
            KeepAliveStopped = false;
            return true;
        }

        public StatusCode Close()
        {
            if (!m_closed)
            {
                m_closed = true;
                m_keepAliveTimer?.Dispose();
                foreach (Subscription subscription in Subscriptions) subscription.Delete();
            }
            return StatusCodes.Good;
        }

        public void Dispose() => Close();

        public bool AddSubscription(Subscription subscription)
        {
            lock (m_subscriptions)
            {
                if (subscription == null || m_subscriptions.Contains(subscription) || (subscription.Session != null && subscription.Session != this)) return false;
                subscription.Session = this;
                m_subscriptions.Add(subscription);
                return true;
            }
        }

        public bool RemoveSubscription(Subscription subscription)
        {
            lock (m_subscriptions) if (!m_subscriptions.Remove(subscription)) return false;
            subscription.Delete();
            subscription.Session = null;
            return true;
        }

        public bool RemoveSubscriptions(IEnumerable<Subscription> subscriptions)
        {
            bool removed = true;
            foreach (Subscription subscription in subscriptions.ToList()) removed &= RemoveSubscription(subscription);
            return removed;
        }

        /// <summary>Reads the node's value; throws when the read fails.</summary>
        public DataValue ReadValue(NodeId nodeId)
        {
            DataValue value = Server.Read(nodeId);
            if (StatusCode.IsBad(value.StatusCode)) throw new ServiceResultException(value.StatusCode.Code);
            return value;
        }

        /// <summary>Reads the node's value; the status tells whether it was read.</summary>
        public StatusCode ReadValue(NodeId nodeId, out DataValue value)
        {
            value = Server.Read(nodeId);
            return value.StatusCode;
        }

        public void ReadValues(IList<NodeId> nodeIds, out DataValueCollection values, out List<ServiceResult> errors)
        {
            StandInServer server = Server;
            values = new DataValueCollection();
            errors = new List<ServiceResult>();
            foreach (NodeId nodeId in nodeIds)
            {
                DataValue value = server.Read(nodeId);
                values.Add(value);
                errors.Add(new ServiceResult(value.StatusCode));
            }
        }

        public Node ReadNode(NodeId nodeId) => Server.FindNode(nodeId) ?? throw new ServiceResultException(StatusCodes.BadNodeIdUnknown);

        public ResponseHeader Write(RequestHeader requestHeader, WriteValueCollection nodesToWrite, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StandInServer server = Server;
            results = new StatusCodeCollection();
            results.AddRange(nodesToWrite.Select(server.Write));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        /// <summary>
        /// Browses each node; with maxReferences or the server's MaxReferencesPerNode above 0 (the
        /// smaller of the two) the rest waits behind a continuation point.
        /// </summary>
        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint maxReferences, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StandInServer server = Server;
            results = new BrowseResultCollection();
            foreach (BrowseDescription description in nodesToBrowse)
            {
                BrowseResult result = server.Browse(description);
                uint max = server.MaxReferencesPerNode != 0 && (maxReferences == 0 || server.MaxReferencesPerNode < maxReferences) ? server.MaxReferencesPerNode : maxReferences;
                result.References = Page(result.References, max, out byte[] continuationPoint);
                result.ContinuationPoint = continuationPoint;
                results.Add(result);
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public ResponseHeader BrowseNext(RequestHeader requestHeader, bool releaseContinuationPoint, byte[] continuationPoint, out byte[] revisedContinuationPoint, out ReferenceDescriptionCollection references)
        {
            Server.CheckReachable();
            string key = Convert.ToBase64String(continuationPoint ?? new byte[0]);
            (List<ReferenceDescription> References, uint Max) rest;
            lock (m_continuationPoints)
            {
                if (!m_continuationPoints.TryGetValue(key, out rest)) throw new ServiceResultException(StatusCodes.BadContinuationPointInvalid);
                m_continuationPoints.Remove(key);
            }
            revisedContinuationPoint = null;
            references = releaseContinuationPoint ? new ReferenceDescriptionCollection() : Page(rest.References, rest.Max, out revisedContinuationPoint);
            return new ResponseHeader();
        }

        ReferenceDescriptionCollection Page(List<ReferenceDescription> references, uint max, out byte[] continuationPoint)
        {
            continuationPoint = null;
            if (max == 0 || references.Count <= max) return new ReferenceDescriptionCollection(references);
            continuationPoint = Guid.NewGuid().ToByteArray();
            lock (m_continuationPoints) m_continuationPoints[Convert.ToBase64String(continuationPoint)] = (references.Skip((int)max).ToList(), max);
            return new ReferenceDescriptionCollection(references.Take((int)max));
        }

        /// <summary>Deletes monitored items of one of this session's subscriptions by their server ids.</summary>
        public ResponseHeader DeleteMonitoredItems(RequestHeader requestHeader, uint subscriptionId, UInt32Collection monitoredItemIds, out StatusCodeCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            Subscription subscription = Server.FindSubscription(subscriptionId);
            if (subscription == null || subscription.Session != this) throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid);
            if (monitoredItemIds.Count == 0) throw new ServiceResultException(StatusCodes.BadNothingToDo);
            results = new StatusCodeCollection();
            foreach (uint id in monitoredItemIds)
            {
                MonitoredItem item = subscription.MonitoredItems.FirstOrDefault(i => i.Created && i.Status.Id == id);
                if (item != null) item.Created = false;
                results.Add(item != null ? StatusCodes.Good : StatusCodes.BadMonitoredItemIdInvalid);
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        /// <summary>Reads each node's recorded values as the details ask: raw or modified, at times, or processed.</summary>
        public ResponseHeader HistoryRead(RequestHeader requestHeader, ExtensionObject historyReadDetails, TimestampsToReturn timestampsToReturn, bool releaseContinuationPoints, HistoryReadValueIdCollection nodesToRead, out HistoryReadResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StandInServer server = Server;
            results = new HistoryReadResultCollection();
            results.AddRange(nodesToRead.Select((node, ii) => server.HistoryRead(historyReadDetails?.Body, releaseContinuationPoints, node, ii)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        /// <summary>Calls each method on its object with the input arguments.</summary>
        public ResponseHeader Call(RequestHeader requestHeader, CallMethodRequestCollection methodsToCall, out CallMethodResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StandInServer server = Server;
            results = new CallMethodResultCollection();
            results.AddRange(methodsToCall.Select(server.Call));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public IList<object> Call(NodeId objectId, NodeId methodId, params object[] args)
        {
            var request = new CallMethodRequest { ObjectId = objectId, MethodId = methodId };
            request.InputArguments.AddRange(args.Select(arg => new Variant(arg)));
            Call(null, new CallMethodRequestCollection { request }, out CallMethodResultCollection results, out _);
            if (StatusCode.IsBad(results[0].StatusCode)) throw new ServiceResultException(results[0].StatusCode.Code);
            return results[0].OutputArguments.Select(v => v.Value).ToList();
        }

        /// <summary>Follows each path's browse names from its starting node.</summary>
        public ResponseHeader TranslateBrowsePaths(RequestHeader requestHeader, BrowsePathCollection browsePaths, out BrowsePathResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            StandInServer server = Server;
            results = new BrowsePathResultCollection();
            foreach (BrowsePath path in browsePaths)
            {
                Node node = server.FindNode(path.StartingNode);
                foreach (RelativePathElement element in path.RelativePath.Elements)
                    node = node == null ? null : server.FindTarget(node.NodeId, element.ReferenceTypeId, element.IsInverse, element.IncludeSubtypes, element.TargetName);
                var result = new BrowsePathResult { StatusCode = node == null ? StatusCodes.BadNodeIdUnknown : StatusCodes.Good };
                if (node != null) result.Targets.Add(new BrowsePathTarget { TargetId = node.NodeId, RemainingPathIndex = uint.MaxValue });
                results.Add(result);
            }
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }
    }

    /// <summary>The session's view of the server's nodes, read directly from the server.</summary>
    class NodeCache : INodeCache
    {
        readonly Session m_session;
        public NodeCache(Session session) { m_session = session; }
        public INode Find(ExpandedNodeId nodeId) => m_session.Server.FindNode(ExpandedNodeId.ToNodeId(nodeId, m_session.NamespaceUris));
        public INode Find(NodeId source, NodeId referenceTypeId, bool isInverse, bool includeSubtypes, QualifiedName browseName) =>
            m_session.Server.FindTarget(source, referenceTypeId, isInverse, includeSubtypes, browseName);
        public string GetDisplayText(ReferenceDescription reference) => reference?.DisplayName?.Text ?? reference?.NodeId?.ToString() ?? string.Empty;
        public NodeId FindSuperType(NodeId typeId) => m_session.Server.FindSuperType(typeId);
    }

    /// <summary>A subscription: its monitored items are notified when their values change or events arrive.</summary>
    public class Subscription
    {
        readonly List<MonitoredItem> m_items = new List<MonitoredItem>();
        readonly HashSet<MonitoredItem> m_unpublished = new HashSet<MonitoredItem>();
        bool m_publishingEnabled = true;

        public Subscription() { }

        public Subscription(Subscription template)
        {
            if (template == null) return;
            DisplayName = template.DisplayName;
            PublishingInterval = template.PublishingInterval;
            KeepAliveCount = template.KeepAliveCount;
            LifetimeCount = template.LifetimeCount;
            MaxNotificationsPerPublish = template.MaxNotificationsPerPublish;
            Priority = template.Priority;
            m_publishingEnabled = template.PublishingEnabled;
            DefaultItem = new MonitoredItem(template.DefaultItem);
        }

        public string DisplayName { get; set; } = "Subscription";
        public int PublishingInterval { get; set; } = 1000;
        public uint KeepAliveCount { get; set; } = 10;
        public uint LifetimeCount { get; set; } = 1000;
        public uint MaxNotificationsPerPublish { get; set; }
        public byte Priority { get; set; }
        public MonitoredItem DefaultItem { get; set; } = new MonitoredItem();
        public Session Session { get; internal set; }
        public uint Id { get; private set; }
        public bool Created => Id != 0;
        public IEnumerable<MonitoredItem> MonitoredItems { get { lock (m_items) return m_items.ToList(); } }

        /// <summary>While false, notifications wait; setting it true delivers them.</summary>
        public bool PublishingEnabled
        {
            get => m_publishingEnabled;
            set
            {
                m_publishingEnabled = value;
                List<MonitoredItem> waiting;
                lock (m_unpublished) { waiting = value ? m_unpublished.ToList() : new List<MonitoredItem>(); m_unpublished.Clear(); }
                foreach (MonitoredItem item in waiting) item.Notify();
            }
        }

        public void AddItem(MonitoredItem item)
        {
            lock (m_items) if (!m_items.Contains(item)) m_items.Add(item);
            item.Subscription = this;
        }

        public void AddItems(IEnumerable<MonitoredItem> items) { foreach (MonitoredItem item in items) AddItem(item); }

        public void RemoveItems(IEnumerable<MonitoredItem> items)
        {
            foreach (MonitoredItem item in items.ToList())
            {
                lock (m_items) m_items.Remove(item);
                item.Created = false;
            }
        }

        /// <summary>Creates the subscription on its session's server, with the items added so far.</summary>
        public void Create()
        {
            if (Session == null) throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid, "The subscription belongs to no session.");
            if (Created) return;
            Id = Session.Server.CreateSubscription(this);
            ApplyChanges(out _);
        }

        /// <summary>Creates the items not yet sent to the server; one status per such item, in order.</summary>
        public void ApplyChanges(out List<uint> results)
        {
            if (!Created) throw new ServiceResultException(StatusCodes.BadSubscriptionIdInvalid, "The subscription is not created.");
            StandInServer server = Session.Server;
            results = new List<uint>();
            foreach (MonitoredItem item in MonitoredItems.Where(i => !i.Applied))
            {
                item.Applied = true;
                results.Add(server.CreateMonitoredItem(item).Code);
            }
        }

        /// <summary>Whether the server created the item.</summary>
        public bool ItemsCreated(MonitoredItem item) => item.Created;

        public void SetPublishingMode(bool enabled)
        {
            SetPublishingMode(enabled, out uint statusCode);
            if (StatusCode.IsBad(statusCode)) throw new ServiceResultException(statusCode);
        }

        public void SetPublishingMode(bool enabled, out uint statusCode)
        {
            statusCode = Created ? StatusCodes.Good : StatusCodes.BadSubscriptionIdInvalid;
            if (!Created) return;
            Session.Server.CheckReachable();
            PublishingEnabled = enabled;
        }

        internal void Delete()
        {
            if (Created) Session?.Server?.DeleteSubscription(this);
            Id = 0;
            foreach (MonitoredItem item in MonitoredItems) item.Created = false;
        }

        /// <summary>A value or event for one of the items, delivered now or when publishing is enabled.</summary>
        internal void Publish(MonitoredItem item, IEncodeable value)
        {
            if (!item.Enqueue(value)) return;
            lock (m_unpublished) if (!m_publishingEnabled) { m_unpublished.Add(item); return; }
            item.Notify();
        }
    }

    public class MonitoredItemStatus
    {
        public uint Id { get; internal set; }
        public ServiceResult Error { get; internal set; }
    }

    /// <summary>A node attribute watched in a subscription: the Value, or the EventNotifier for events.</summary>
    public class MonitoredItem
    {
        static long s_lastClientHandle;
        readonly Queue<DataValue> m_values = new Queue<DataValue>();
        DataValue m_lastReported;

        public MonitoredItem() : this((uint)Interlocked.Increment(ref s_lastClientHandle)) { }
        public MonitoredItem(uint clientHandle) { ClientHandle = clientHandle; }

        public MonitoredItem(MonitoredItem template) : this()
        {
            if (template == null) return;
            DisplayName = template.DisplayName;
            StartNodeId = template.StartNodeId;
            NodeClass = template.NodeClass;
            AttributeId = template.AttributeId;
            SamplingInterval = template.SamplingInterval;
            QueueSize = template.QueueSize;
            DiscardOldest = template.DiscardOldest;
            Filter = template.Filter;
        }

        public string DisplayName { get; set; } = "MonitoredItem";
        public NodeId StartNodeId { get; set; }
        public NodeClass NodeClass { get; set; } = NodeClass.Variable;
        public uint AttributeId { get; set; } = Attributes.Value;
        public int SamplingInterval { get; set; } = -1;
        public uint QueueSize { get; set; } = 1;
        public bool DiscardOldest { get; set; } = true;
        public MonitoringFilter Filter { get; set; }
        public uint ClientHandle { get; }
        public NodeId ResolvedNodeId { get; internal set; }
        public bool Created { get; internal set; }
        public MonitoredItemStatus Status { get; } = new MonitoredItemStatus();
        public Subscription Subscription { get; internal set; }
        /// <summary>The last DataValue or EventFieldList received.</summary>
        public IEncodeable LastValue { get; private set; }
        public event MonitoredItemNotificationEventHandler Notification;
        internal bool Applied { get; set; }

        /// <summary>The data values received since the last call, oldest first.</summary>
        public IList<DataValue> DequeueValues()
        {
            lock (m_values)
            {
                var values = m_values.ToList();
                m_values.Clear();
                return values;
            }
        }

        /// <summary>Keeps a value that passes the filter (trigger and absolute deadband) or an event.</summary>
        internal bool Enqueue(IEncodeable value)
        {
            lock (m_values)
            {
                if (value is DataValue data)
                {
                    if (!Passes(data)) return false;
                    m_lastReported = data;
                    m_values.Enqueue(data);
                    while (m_values.Count > Math.Max(QueueSize, 1)) { if (DiscardOldest) m_values.Dequeue(); else { m_values.Clear(); m_values.Enqueue(data); } }
                }
                LastValue = value;
                return true;
            }
        }

        bool Passes(DataValue value)
        {
            if (m_lastReported == null) return true;
            var filter = Filter as DataChangeFilter;
            DataChangeTrigger trigger = filter?.Trigger ?? DataChangeTrigger.StatusValue;
            bool changed = m_lastReported.StatusCode != value.StatusCode;
            if (trigger != DataChangeTrigger.Status)
            {
                object last = m_lastReported.Value, next = value.Value;
                changed |= !StructuralComparisons.StructuralEqualityComparer.Equals(last, next) &&
                    !(filter?.DeadbandType == (uint)DeadbandType.Absolute && IsNumber(last) && IsNumber(next) &&
                      Math.Abs(Convert.ToDouble(last) - Convert.ToDouble(next)) <= filter.DeadbandValue);
                changed |= trigger == DataChangeTrigger.StatusValueTimestamp && m_lastReported.SourceTimestamp != value.SourceTimestamp;
            }
            return changed;
        }

        static bool IsNumber(object value) => value is IConvertible c && c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal;

        internal void Notify()
        {
            try { Notification?.Invoke(this, new MonitoredItemNotificationEventArgs(LastValue)); }
            catch (Exception e) { Utils.Trace("Notification handler failed: {0}", e.Message); }
        }
    }

    /// <summary>Browses a node's references with fixed settings, following continuation points.</summary>
    public class Browser
    {
        public Browser(Session session) { Session = session; }
        public Session Session { get; set; }
        public ViewDescription View { get; set; }
        public uint MaxReferencesReturned { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; } = ReferenceTypeIds.HierarchicalReferences;
        public bool IncludeSubtypes { get; set; } = true;
        public int NodeClassMask { get; set; }
        public uint ResultMask { get; set; } = (uint)BrowseResultMask.All;
        /// <summary>Whether to fetch the references after a continuation point; otherwise only the first page.</summary>
        public bool ContinueUntilDone { get; set; }
        /// <summary>Takes a handler and never raises it.</summary>
        public event BrowserEventHandler MoreReferences { add { } remove { } }

        public ReferenceDescriptionCollection Browse(NodeId nodeId)
        {
            var description = new BrowseDescription
            {
                NodeId = nodeId, BrowseDirection = BrowseDirection, ReferenceTypeId = ReferenceTypeId,
                IncludeSubtypes = IncludeSubtypes, NodeClassMask = (uint)NodeClassMask, ResultMask = ResultMask,
            };
            Session.Browse(null, View, MaxReferencesReturned, new BrowseDescriptionCollection { description }, out BrowseResultCollection results, out _);
            if (StatusCode.IsBad(results[0].StatusCode)) throw new ServiceResultException(results[0].StatusCode.Code);
            var references = new ReferenceDescriptionCollection(results[0].References);
            byte[] continuationPoint = results[0].ContinuationPoint;
            while (continuationPoint != null)
            {
                if (!ContinueUntilDone)
                {
                    Session.BrowseNext(null, true, continuationPoint, out _, out _);
                    break;
                }
                Session.BrowseNext(null, false, continuationPoint, out continuationPoint, out ReferenceDescriptionCollection more);
                references.AddRange(more);
            }
            return references;
        }
    }

    /// <summary>Retries a session whose server stopped answering, until it can be reached again.</summary>
    public class SessionReconnectHandler : IDisposable
    {
        Timer m_timer;
        EventHandler m_callback;

        public Session Session { get; private set; }

        public void BeginReconnect(Session session, int reconnectPeriod, EventHandler callback)
        {
            Session = session;
            m_callback = callback;
            lock (this) m_timer = new Timer(_ => TryReconnect(), null, reconnectPeriod, reconnectPeriod);
        }

        void TryReconnect()
        {
            lock (this)
            {
                if (m_timer == null || !Session.Reconnect()) return;
                m_timer.Dispose();
                m_timer = null;
            }
            try { m_callback?.Invoke(this, EventArgs.Empty); }
            catch (Exception e) { Utils.Trace("Reconnect handler failed: {0}", e.Message); }
        }

        /// <summary>The named session was closed: stops reconnecting it.</summary>
        public void SessionReconnect(string sessionName, object state)
        {
            if (Session?.SessionName == sessionName) Dispose();
        }

        public void Dispose()
        {
            lock (this) { m_timer?.Dispose(); m_timer = null; }
        }
    }
}
