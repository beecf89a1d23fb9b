// Stand-in for the OPC UA stack and for the OPC UA servers (devices) it talks to: the OPC
// Foundation packages are not served here, so this assembly offers the stack's members that the
// toolkit (002) and the DataHub OPC UA library (003) call, working in-process. Servers are
// in-memory address spaces registered by endpoint URL; sessions browse, read, write and
// subscribe to them directly. No wire protocol, no security.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Opc.Ua.Client;

namespace Opc.Ua
{
    /// <summary>
    /// An OPC UA server standing in for a device, reached by the sessions of this process through
    /// its endpoint URL. Register one, add objects and variables, and connect to its URL:
    /// <code>
    /// var server = StandInServer.Register("opc.tcp://localhost:48400/Demo");
    /// server.AddObject("ns=2;s=Tank", "Tank");
    /// server.AddVariable("ns=2;s=Tank.Level", "Level", 12.5, "ns=2;s=Tank");
    /// server.SetValue("ns=2;s=Tank.Level", 13.0);   // a change at the device: subscriptions are notified
    /// </code>
    /// A TCP listener on the URL's port lets reachability probes succeed; it speaks no protocol.
    /// </summary>
    public sealed partial class StandInServer : IDisposable
    {
        static readonly Dictionary<string, StandInServer> s_servers = new Dictionary<string, StandInServer>();
        readonly object m_lock = new object();
        readonly Dictionary<NodeId, Node> m_nodes = new Dictionary<NodeId, Node>();
        readonly List<Subscription> m_subscriptions = new List<Subscription>();
        TcpListener m_listener;
        uint m_lastId;

        StandInServer(string endpointUrl)
        {
            EndpointUrl = endpointUrl;
            NamespaceUris = new NamespaceTable(new[] { "http://opcfoundation.org/UA/", "urn:" + Dns.GetHostName() + ":StandInServer", endpointUrl });
            Description = new ApplicationDescription
            {
                ApplicationUri = NamespaceUris.GetString(1),
                ApplicationName = new LocalizedText("StandInServer"),
                ApplicationType = ApplicationType.Server,
                DiscoveryUrls = { endpointUrl },
            };
            AddStandardNodes();
            AddAggregateFunctions();
        }

        public string EndpointUrl { get; }
        /// <summary>The namespace of the nodes added with ns=2 ids.</summary>
        public NamespaceTable NamespaceUris { get; }
        /// <summary>False: the server cannot be reached (keep-alives fail, services are refused).</summary>
        public bool Running { get; set; } = true;
        /// <summary>User names and passwords accepted for user-name identities.</summary>
        public Dictionary<string, string> Users { get; } = new Dictionary<string, string>();
        /// <summary>Most references a browse returns per node, the rest behind a continuation point (0: no limit of its own).</summary>
        public uint MaxReferencesPerNode { get; set; }
        internal ApplicationDescription Description { get; }

        internal EndpointDescription Endpoint => new EndpointDescription
        {
            EndpointUrl = EndpointUrl,
            Server = Description,
            UserIdentityTokens = { new UserTokenPolicy(UserTokenType.Anonymous), new UserTokenPolicy(UserTokenType.UserName) },
        };

        /// <summary>Registers a new server at the URL, replacing one registered there before.</summary>
        public static StandInServer Register(string endpointUrl)
        {
            var server = new StandInServer(endpointUrl);
            lock (s_servers)
            {
                if (s_servers.TryGetValue(Key(endpointUrl), out StandInServer old)) old.Dispose();
                s_servers[Key(endpointUrl)] = server;
                server.Listen(new Uri(endpointUrl).Port);
            }
            return server;
        }

        /// <summary>Unregisters the server: sessions to it can no longer reach it.</summary>
        public void Dispose()
        {
            lock (s_servers)
            {
                if (s_servers.TryGetValue(Key(EndpointUrl), out StandInServer registered) && registered == this) s_servers.Remove(Key(EndpointUrl));
                m_listener?.Stop();
                m_listener = null;
            }
        }

        public NodeId AddObject(string nodeId, string name, string parentNodeId = null) =>
            AddNode(new ObjectNode { NodeClass = NodeClass.Object }, nodeId, name, parentNodeId, ObjectTypeIds.BaseObjectType);

        /// <summary>Adds a writable variable whose data type is that of the value (any type for null).</summary>
        public NodeId AddVariable(string nodeId, string name, object value, string parentNodeId = null)
        {
            TypeInfo typeInfo = TypeInfo.Construct(value);
            var node = new VariableNode
            {
                NodeClass = NodeClass.Variable,
                DataType = typeInfo == null ? DataTypeIds.BaseDataType : new NodeId((uint)typeInfo.BuiltInType),
                ValueRank = typeInfo?.ValueRank ?? -1,
                Value = new DataValue { Value = value, SourceTimestamp = DateTime.UtcNow, ServerTimestamp = DateTime.UtcNow },
            };
            NodeId id = AddNode(node, nodeId, name, parentNodeId, VariableTypeIds.BaseDataVariableType);
            Record(node, node.Value);
            return id;
        }

        /// <summary>A new value from the device; monitored items of the variable are notified.</summary>
        public void SetValue(string nodeId, object value) =>
            SetValue((VariableNode)FindNode(NodeId.Parse(nodeId)), new DataValue { Value = value, SourceTimestamp = DateTime.UtcNow });

        /// <summary>Reports an event from a node to the event items on it and on the Server object; its EventId is new unless given.</summary>
        public void ReportEvent(string sourceNodeId, string message, ushort severity, byte[] eventId = null)
        {
            NodeId source = NodeId.Parse(sourceNodeId);
            var fields = new VariantCollection
            {
                new Variant(eventId ?? Guid.NewGuid().ToByteArray()), new Variant(ObjectTypeIds.BaseEventType), new Variant(source),
                new Variant(DateTime.UtcNow), new Variant(new LocalizedText(message)), new Variant(severity),
            };
            foreach (MonitoredItem item in MonitoredItems(Attributes.EventNotifier, id => id == source || id == ObjectIds.Server))
                item.Subscription.Publish(item, new EventFieldList { EventFields = fields });
        }

        internal static StandInServer Find(string endpointUrl)
        {
            lock (s_servers) return s_servers.TryGetValue(Key(endpointUrl), out StandInServer server) ? server : null;
        }

        /// <summary>The running server at the URL; throws as an unreachable server would.</summary>
        internal static StandInServer Connect(string endpointUrl)
        {
            StandInServer server = Find(endpointUrl);
            if (server == null || !server.Running) throw new ServiceResultException(StatusCodes.BadCommunicationError, "No OPC UA server is reachable at " + endpointUrl);
            return server;
        }

        /// <summary>The servers a discovery URL answers for: the one at it, or at port 4840 those on its host.</summary>
        internal static IEnumerable<StandInServer> FindServers(Uri discoveryUrl)
        {
            lock (s_servers)
            {
                StandInServer server = Find(discoveryUrl.ToString());
                if (server != null) return new[] { server };
                if (discoveryUrl.Port == 4840) return s_servers.Values.Where(s => Host(new Uri(s.EndpointUrl)) == Host(discoveryUrl)).ToList();
            }
            throw new ServiceResultException(StatusCodes.BadCommunicationError, "No OPC UA server is reachable at " + discoveryUrl);
        }

        internal bool IsReachable => Running && Find(EndpointUrl) == this;

        internal void CheckReachable()
        {
            if (!IsReachable) throw new ServiceResultException(StatusCodes.BadServerNotConnected, "The server " + EndpointUrl + " is not reachable.");
        }

        internal void Authenticate(IUserIdentity identity)
        {
            if (identity is UserIdentity user && user.TokenType == UserTokenType.UserName &&
                !(Users.TryGetValue(user.UserName ?? string.Empty, out string password) && password == user.Password))
                throw new ServiceResultException(StatusCodes.BadUserAccessDenied, "The user name or password is not accepted.");
        }

        internal Node FindNode(NodeId nodeId)
        {
            lock (m_lock) return nodeId != null && m_nodes.TryGetValue(nodeId, out Node node) ? node : null;
        }

        internal NodeId FindSuperType(NodeId typeId) =>
            FindNode(typeId)?.References.Where(r => r.IsInverse && r.ReferenceTypeId == ReferenceTypeIds.HasSubtype).Select(r => r.TargetId).FirstOrDefault();

        bool IsTypeOf(NodeId typeId, NodeId baseTypeId)
        {
            for (NodeId id = typeId; id != null; id = FindSuperType(id)) if (id == baseTypeId) return true;
            return false;
        }

        internal DataValue Read(NodeId nodeId)
        {
            Node node = FindNode(nodeId);
            if (!(node is VariableNode variable)) return new DataValue { StatusCode = node == null ? StatusCodes.BadNodeIdUnknown : StatusCodes.BadAttributeIdInvalid };
            lock (m_lock) return Copy(variable.Value);
        }

        internal StatusCode Write(WriteValue value)
        {
            Node node = FindNode(value.NodeId);
            if (node == null) return StatusCodes.BadNodeIdUnknown;
            if (!(node is VariableNode variable) || value.AttributeId != Attributes.Value) return StatusCodes.BadAttributeIdInvalid;
            if (!variable.Writable) return StatusCodes.BadNotWritable;
            if (!Accepts(variable, value.Value?.Value)) return StatusCodes.BadTypeMismatch;
            SetValue(variable, Copy(value.Value));
            return StatusCodes.Good;
        }

        /// <summary>Whether the value has the variable's data type and value rank.</summary>
        static bool Accepts(VariableNode variable, object value)
        {
            TypeInfo actual = TypeInfo.Construct(value);
            if (actual == null || (actual.ValueRank >= 0) != (variable.ValueRank >= 0)) return false;
            switch (TypeInfo.GetBuiltInType(variable.DataType, null))
            {
                case BuiltInType.Variant: return true;
                case BuiltInType.Number: return actual.BuiltInType >= BuiltInType.SByte && actual.BuiltInType <= BuiltInType.Double;
                case BuiltInType.Integer: return actual.BuiltInType >= BuiltInType.SByte && actual.BuiltInType <= BuiltInType.Int64 && (int)actual.BuiltInType % 2 == 0;
                case BuiltInType.UInteger: return actual.BuiltInType >= BuiltInType.Byte && actual.BuiltInType <= BuiltInType.UInt64 && (int)actual.BuiltInType % 2 == 1;
                case BuiltInType expected: return actual.BuiltInType == expected;
            }
        }

        void SetValue(VariableNode variable, DataValue value)
        {
            value.ServerTimestamp = DateTime.UtcNow;
            if (value.SourceTimestamp == DateTime.MinValue) value.SourceTimestamp = value.ServerTimestamp;
            lock (m_lock) variable.Value = value;
            Record(variable, value);
            foreach (MonitoredItem item in MonitoredItems(Attributes.Value, id => id == variable.NodeId))
                item.Subscription.Publish(item, Copy(value));
        }

        static DataValue Copy(DataValue value) => new DataValue(new Variant(CopyValue(value.Value), value.WrappedValue.TypeInfo))
        {
            StatusCode = value.StatusCode, SourceTimestamp = value.SourceTimestamp, ServerTimestamp = value.ServerTimestamp, SourcePicoseconds = value.SourcePicoseconds,
        };

        /// <summary>The references of a node that the description selects.</summary>
        internal BrowseResult Browse(BrowseDescription description)
        {
            Node node = FindNode(description.NodeId);
            if (node == null) return new BrowseResult { StatusCode = StatusCodes.BadNodeIdUnknown };
            var result = new BrowseResult();
            foreach (var reference in node.References.ToList())
            {
                if (description.BrowseDirection != BrowseDirection.Both && reference.IsInverse != (description.BrowseDirection == BrowseDirection.Inverse)) continue;
                if (!NodeId.IsNull(description.ReferenceTypeId) && reference.ReferenceTypeId != description.ReferenceTypeId &&
                    !(description.IncludeSubtypes && IsTypeOf(reference.ReferenceTypeId, description.ReferenceTypeId))) continue;
                Node target = FindNode(reference.TargetId);
                if (target == null || (description.NodeClassMask != 0 && (description.NodeClassMask & (uint)target.NodeClass) == 0)) continue;
                result.References.Add(new ReferenceDescription
                {
                    NodeId = target.NodeId,
                    NodeClass = target.NodeClass,
                    BrowseName = target.BrowseName,
                    DisplayName = target.DisplayName,
                    TypeDefinition = target.References.Where(r => !r.IsInverse && r.ReferenceTypeId == ReferenceTypeIds.HasTypeDefinition).Select(r => r.TargetId).FirstOrDefault(),
                });
            }
            return result;
        }

        /// <summary>The first node reached from the source over the reference type with the browse name.</summary>
        internal Node FindTarget(NodeId source, NodeId referenceTypeId, bool isInverse, bool includeSubtypes, QualifiedName browseName)
        {
            var description = new BrowseDescription
            {
                NodeId = source, ReferenceTypeId = referenceTypeId, IncludeSubtypes = includeSubtypes,
                BrowseDirection = isInverse ? BrowseDirection.Inverse : BrowseDirection.Forward, ResultMask = (uint)BrowseResultMask.All,
            };
            return Browse(description).References.Where(r => r.BrowseName == browseName).Select(r => FindNode((NodeId)r.NodeId)).FirstOrDefault();
        }

        internal uint CreateSubscription(Subscription subscription)
        {
            lock (m_lock) { m_subscriptions.Add(subscription); return ++m_lastId; }
        }

        internal void DeleteSubscription(Subscription subscription)
        {
            lock (m_lock) m_subscriptions.Remove(subscription);
        }

        internal Subscription FindSubscription(uint id)
        {
            lock (m_lock) return m_subscriptions.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>Starts monitoring the item's node; a data item then gets the current value.</summary>
        internal StatusCode CreateMonitoredItem(MonitoredItem item)
        {
            Node node = FindNode(item.StartNodeId);
            StatusCode status = node == null ? StatusCodes.BadNodeIdUnknown
                : item.AttributeId == Attributes.Value ? (node is VariableNode ? StatusCodes.Good : StatusCodes.BadAttributeIdInvalid)
                : item.AttributeId == Attributes.EventNotifier && node.NodeClass == NodeClass.Object ? StatusCodes.Good : StatusCodes.BadAttributeIdInvalid;
            lock (m_lock)
            {
                item.Status.Error = StatusCode.IsGood(status) ? null : new ServiceResult(status);
                item.Status.Id = StatusCode.IsGood(status) ? ++m_lastId : 0;
                item.ResolvedNodeId = StatusCode.IsGood(status) ? item.StartNodeId : null;
                item.Created = StatusCode.IsGood(status);
            }
            if (item.Created && item.AttributeId == Attributes.Value) item.Subscription.Publish(item, Read(item.StartNodeId));
            return status;
        }

        List<MonitoredItem> MonitoredItems(uint attributeId, Func<NodeId, bool> monitors)
        {
            lock (m_lock)
                return m_subscriptions.SelectMany(s => s.MonitoredItems)
                    .Where(item => item.Created && item.AttributeId == attributeId && monitors(item.ResolvedNodeId)).ToList();
        }

        NodeId AddNode(Node node, string nodeId, string name, string parentNodeId, NodeId typeDefinitionId)
        {
            node.NodeId = NodeId.Parse(nodeId);
            node.BrowseName = new QualifiedName(name, node.NodeId.NamespaceIndex);
            node.DisplayName = new LocalizedText(name);
            NodeId parentId = parentNodeId == null ? ObjectIds.ObjectsFolder : NodeId.Parse(parentNodeId);
            Add(node, parentId, parentId == ObjectIds.ObjectsFolder ? ReferenceTypeIds.Organizes : ReferenceTypeIds.HasComponent);
            if (typeDefinitionId != null) AddReference(node.NodeId, ReferenceTypeIds.HasTypeDefinition, typeDefinitionId);
            return node.NodeId;
        }

        void Add(Node node, NodeId parentId, NodeId referenceTypeId)
        {
            lock (m_lock) m_nodes[node.NodeId] = node;
            if (parentId != null) AddReference(parentId, referenceTypeId, node.NodeId);
        }

        void AddReference(NodeId sourceId, NodeId referenceTypeId, NodeId targetId)
        {
            lock (m_lock)
            {
                m_nodes[sourceId].References.Add((referenceTypeId, false, targetId));
                if (m_nodes.TryGetValue(targetId, out Node target)) target.References.Add((referenceTypeId, true, sourceId));
            }
        }

        /// <summary>The root, the standard folders, the Server object and the type trees callers start from.</summary>
        void AddStandardNodes()
        {
            var standard = new (uint Id, string Name, NodeClass NodeClass, uint Parent, NodeId ReferenceType)[]
            {
                (84, "Root", NodeClass.Object, 0, null), (85, "Objects", NodeClass.Object, 84, ReferenceTypeIds.Organizes),
                (86, "Types", NodeClass.Object, 84, ReferenceTypeIds.Organizes), (87, "Views", NodeClass.Object, 84, ReferenceTypeIds.Organizes),
                (88, "ObjectTypes", NodeClass.Object, 86, ReferenceTypeIds.Organizes), (89, "VariableTypes", NodeClass.Object, 86, ReferenceTypeIds.Organizes),
                (90, "DataTypes", NodeClass.Object, 86, ReferenceTypeIds.Organizes), (91, "ReferenceTypes", NodeClass.Object, 86, ReferenceTypeIds.Organizes),
                (58, "BaseObjectType", NodeClass.ObjectType, 88, ReferenceTypeIds.Organizes), (61, "FolderType", NodeClass.ObjectType, 58, ReferenceTypeIds.HasSubtype),
                (2041, "BaseEventType", NodeClass.ObjectType, 58, ReferenceTypeIds.HasSubtype),
                (62, "BaseVariableType", NodeClass.VariableType, 89, ReferenceTypeIds.Organizes), (63, "BaseDataVariableType", NodeClass.VariableType, 62, ReferenceTypeIds.HasSubtype),
                (31, "References", NodeClass.ReferenceType, 91, ReferenceTypeIds.Organizes), (33, "HierarchicalReferences", NodeClass.ReferenceType, 31, ReferenceTypeIds.HasSubtype),
                (32, "NonHierarchicalReferences", NodeClass.ReferenceType, 31, ReferenceTypeIds.HasSubtype), (34, "HasChild", NodeClass.ReferenceType, 33, ReferenceTypeIds.HasSubtype),
                (35, "Organizes", NodeClass.ReferenceType, 33, ReferenceTypeIds.HasSubtype), (44, "Aggregates", NodeClass.ReferenceType, 34, ReferenceTypeIds.HasSubtype),
                (45, "HasSubtype", NodeClass.ReferenceType, 34, ReferenceTypeIds.HasSubtype), (46, "HasProperty", NodeClass.ReferenceType, 44, ReferenceTypeIds.HasSubtype),
                (47, "HasComponent", NodeClass.ReferenceType, 44, ReferenceTypeIds.HasSubtype), (40, "HasTypeDefinition", NodeClass.ReferenceType, 32, ReferenceTypeIds.HasSubtype),
                (24, "BaseDataType", NodeClass.DataType, 90, ReferenceTypeIds.Organizes), (26, "Number", NodeClass.DataType, 24, ReferenceTypeIds.HasSubtype),
                (27, "Integer", NodeClass.DataType, 26, ReferenceTypeIds.HasSubtype), (28, "UInteger", NodeClass.DataType, 26, ReferenceTypeIds.HasSubtype),
                (29, "Enumeration", NodeClass.DataType, 24, ReferenceTypeIds.HasSubtype), (22, "Structure", NodeClass.DataType, 24, ReferenceTypeIds.HasSubtype),
                (2253, "Server", NodeClass.Object, 85, ReferenceTypeIds.Organizes), (2268, "ServerCapabilities", NodeClass.Object, 2253, ReferenceTypeIds.HasComponent),
            };
            foreach (var n in standard)
            {
                Node node = n.NodeClass == NodeClass.Object ? new ObjectNode()
                    : n.NodeClass == NodeClass.ObjectType ? new ObjectTypeNode() : n.NodeClass == NodeClass.VariableType ? new VariableTypeNode() : new Node();
                node.NodeId = new NodeId(n.Id);
                node.NodeClass = n.NodeClass;
                node.BrowseName = new QualifiedName(n.Name);
                node.DisplayName = new LocalizedText(n.Name);
                Add(node, n.Parent == 0 ? null : new NodeId(n.Parent), n.ReferenceType);
            }
            // The built-in data types: Boolean (1) to DiagnosticInfo (25) under their abstract supertypes.
            for (uint id = 1; id <= 25; id++)
            {
                if (id == 22 || id == 24) continue;
                uint parent = id >= 2 && id <= 9 ? (id % 2 == 0 ? 27u : 28u) : id == 10 || id == 11 ? 26u : 24u;
                string name = id == 10 ? "Float" : ((BuiltInType)id).ToString();
                Add(new Node { NodeId = new NodeId(id), NodeClass = NodeClass.DataType, BrowseName = new QualifiedName(name), DisplayName = new LocalizedText(name) },
                    new NodeId(parent), ReferenceTypeIds.HasSubtype);
            }
            foreach (uint id in new uint[] { 85, 86, 87, 88, 89, 90, 91 }) AddReference(new NodeId(id), ReferenceTypeIds.HasTypeDefinition, ObjectTypeIds.FolderType);
        }

        void Listen(int port)
        {
            if (port <= 0 || s_servers.Values.Any(s => s != this && s.m_listener != null && new Uri(s.EndpointUrl).Port == port)) return;
            try
            {
                m_listener = new TcpListener(IPAddress.Loopback, port);
                m_listener.Start();
            }
            catch (SocketException)
            {
                m_listener = null;
                return;
            }
            TcpListener listener = m_listener;
            new Thread(() =>
            {
                try { while (true) listener.AcceptTcpClient().Close(); }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>The registry key of a URL: local host names and a trailing "/" or "/discovery" do not count.</summary>
        static string Key(string url)
        {
            var uri = new Uri(url.Trim());
            string path = uri.AbsolutePath.TrimEnd('/');
            if (path.EndsWith("/discovery", StringComparison.OrdinalIgnoreCase)) path = path.Substring(0, path.Length - "/discovery".Length);
            return uri.Scheme + "://" + Host(uri) + ":" + (uri.Port < 0 ? 4840 : uri.Port) + path;
        }

        static string Host(Uri uri) =>
            uri.IsLoopback || string.Equals(uri.Host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase) ? "localhost" : uri.Host.ToLowerInvariant();
    }
}
