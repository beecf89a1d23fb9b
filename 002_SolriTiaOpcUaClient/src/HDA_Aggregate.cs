using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;

namespace SolriTia.Opc.Ua.Client
{
    /// <summary>
    /// Stores information about a historical data access aggregate.
    /// </summary>
    internal class HDA_Aggregate
    {
        /// <summary>
        /// Set by GetSupportedAggregates. GetRemoteBrowsePaths and the namespace mapping methods
        /// read it, so they need a prior call to that method.
        /// </summary>
        Session _session;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="HDA_Aggregate"/> class.
        /// </summary>
        public HDA_Aggregate()
        {
        }
        #endregion

        private object m_lock = new object();
        public List<string> _aggregates; 

        #region Public Methods

        /// <summary>
        /// Returns the names of the standard aggregates the server exposes and keeps them in
        /// _aggregates. The list is empty when nothing matches.
        /// </summary>
        public List<string> GetSupportedAggregates(Session session)
        {
            // Must be stored before the lookup below, because building the browse path reads the
            // type tree and namespace table from this session.
            _session = session;
            return _aggregates = GetAggregateFunctions(session, GetAggregateFunctionsObjectId(session));
        }

        /// <summary>
        /// Returns the node id of the folder holding the aggregate functions supported by the server.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>

        private NodeId GetAggregateFunctionsObjectId(Session session)
        {
            // The AggregateFunctions folder should be located under HistoryServerCapabilities. However,
            // the node has moved around in the specification. To deal with this, we look at the targets
            // returned for the path and prefer one outside the base namespace.
            BrowsePathResultCollection results = null;
            DiagnosticInfoCollection diagnosticInfos = null;
            BrowsePathCollection browsePaths = GetRemoteBrowsePaths(
                ObjectIds.Server_ServerCapabilities,
                "/HistoryServerCapabilities/AggregateFunctions");
            ResponseHeader responseHeader = session.TranslateBrowsePaths(
                null,
                browsePaths,
                out results,
                out diagnosticInfos);

            ClientBase.ValidateResponse(results, browsePaths);
            ClientBase.ValidateDiagnosticInfos(diagnosticInfos, browsePaths);

            // These standard NodeIds are used as a fallback if the server doesn't provide the HistoryServerCapabilities object.
            NodeId aggregateFunctionsObjectId = ObjectIds.Server_ServerCapabilities_AggregateFunctions;

            // Go through each result, choosing the target to use.
            for (int ii = 0; ii < results.Count; ii++)
            {
                // A bad status or an empty target list skips this result and keeps the fallback id
                // or an earlier pick.
                if (StatusCode.IsBad(results[ii].StatusCode))
                {
                    Utils.Trace("HistoryServer does not provide the ServerCapabilities object.");
                    continue;
                }

                if (results[ii].Targets.Count == 0)
                {
                    Utils.Trace("HistoryServer does not provide the AggregateFunctions folder.");
                    continue;
                }

                // Starts with the first target. The loop below replaces it with the first target
                // outside namespace 0, because the folder may be reported both at a standard and
                // at a server-specific node.
                BrowsePathTarget target = results[ii].Targets[0];

                foreach (BrowsePathTarget target2 in results[ii].Targets)
                {
                    if (target2.TargetId.NamespaceIndex != 0)
                    {
                        target = target2;
                        break;
                    }
                }

                // check if default path was returned.
                if (target.RemainingPathIndex != uint.MaxValue || target.TargetId.IsAbsolute)
                {
                    // A RemainingPathIndex other than uint.MaxValue means the path resolved only
                    // partway. An absolute id refers to another server. Either way the target is
                    // skipped.
                    Utils.Trace("HistoryServer does not provide the AggregateFunctions folder.");
                    continue;
                }

                // When several results are usable, the last one wins. The expanded id is resolved
                // against the session's namespace table.
                aggregateFunctionsObjectId = ExpandedNodeId.ToNodeId(target.TargetId, session.NamespaceUris);
            }

            return aggregateFunctionsObjectId;
        }

        /// <summary>
        /// Returns the browse paths to access a set of nodes on a remote server.
        /// </summary>
        /// <param name="localNodeId">The local node id.</param>
        /// <param name="relativePaths">The relative paths.</param>
        /// <returns></returns>
        public BrowsePathCollection GetRemoteBrowsePaths(NodeId localNodeId, params string[] relativePaths)
        {
            BrowsePathCollection browsePaths = new BrowsePathCollection();

            if (relativePaths != null)
            {
                for (int ii = 0; ii < relativePaths.Length; ii++)
                {
                    BrowsePath browsePath = new BrowsePath();

                    // parse the relative path: each entry is separated by a slash.:
                    browsePath.RelativePath = RelativePath.Parse(relativePaths[ii], _session.TypeTree);

                    // set the starting node.
                    browsePath.StartingNode = GetRemoteNodeId(localNodeId);

                    // Each element's name and reference type are translated separately, since
                    // either may be outside namespace 0.
                    for (int jj = 0; jj < browsePath.RelativePath.Elements.Count; jj++)
                    {
                        // change the type id of the nodes in the path to the equivalent remote node id.
                        QualifiedName name = browsePath.RelativePath.Elements[jj].TargetName;
                        name = GetRemoteQualifiedName(name);
                        browsePath.RelativePath.Elements[jj].TargetName = name;

                        // change the reference type id to the equivalent remote node id.
                        NodeId nodeId = browsePath.RelativePath.Elements[jj].ReferenceTypeId;
                        nodeId = GetRemoteNodeId(nodeId);
                        browsePath.RelativePath.Elements[jj].ReferenceTypeId = nodeId;
                    }

                    browsePaths.Add(browsePath);
                }
            }

            return browsePaths;
        }

        /// <summary>
        /// Namespace 0 ids pass through unchanged because that index is fixed on every server. The
        /// same instance is returned when the index maps to itself, so a new NodeId is built only
        /// when the index differs.
        /// </summary>
        public NodeId GetRemoteNodeId(NodeId localId)
        {
            // check for null.
            if (NodeId.IsNull(localId) || localId.NamespaceIndex == 0)
            {
                return localId;
            }

            // get the remote namespace index.
            ushort index = GetRemoteNamespaceIndex(localId.NamespaceIndex);

            if (index == localId.NamespaceIndex)
            {
                return localId;
            }

            return new NodeId(localId.Identifier, index);
        }

        /// <summary>
        /// Indexes 0 and 1 are returned as is. A local index with no remote entry yields
        /// UInt16.MaxValue.
        /// </summary>
        public ushort GetRemoteNamespaceIndex(ushort localIndex)
        {
            // The mapping is rebuilt on every call from an empty local list. Initialize fills that
            // list with the remote URIs from index 2 on, so local and remote indexes coincide.
            // With 4 remote URIs, both arrays are [0, 1, 2, 3] and local index 3 maps to remote
            // index 3.
            StringTableMapping mapping = new StringTableMapping();
            mapping.Initialize(new List<string>(), _session.NamespaceUris);

            if (localIndex < 2)
            {
                return localIndex;
            }

            // The lock covers only the array read; the mapping itself belongs to this call.
            lock (m_lock)
            {
                int index = mapping.LocalToRemote[localIndex];

                if (index < 0)
                {
                    return UInt16.MaxValue;
                }

                return (ushort)index;
            }
        }

        /// <summary>
        /// Follows the same rules as GetRemoteNodeId, applied to browse names.
        /// </summary>
        public QualifiedName GetRemoteQualifiedName(QualifiedName localName)
        {
            // check for null.
            if (QualifiedName.IsNull(localName) || localName.NamespaceIndex == 0)
            {
                return localName;
            }

            // get the remote namespace index.
            ushort index = GetRemoteNamespaceIndex(localName.NamespaceIndex);

            if (index == localName.NamespaceIndex)
            {
                return localName;
            }

            return new QualifiedName(localName.Name, index);
        }
        #endregion

        private List<string> GetAggregateFunctions(Session session, NodeId objectId)
        {
            // browse the aggregate node to discover the standard and vendor defined aggregates.
            Browser browser = new Browser(session);
            browser.BrowseDirection = BrowseDirection.Forward;
            browser.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
            browser.IncludeSubtypes = true;
            // One reference per request. ContinueUntilDone keeps following continuation points
            // until all references arrive, so there is one request for each reference in the
            // folder.
            browser.MaxReferencesReturned = 1;
            browser.NodeClassMask = (int)(NodeClass.Object | NodeClass.ObjectType | NodeClass.VariableType | NodeClass.ReferenceType);
            browser.ContinueUntilDone = true;

            ReferenceDescriptionCollection references = browser.Browse(objectId);

            List<string> aggregates = new List<string>();

            for (int ii = 0; ii < references.Count; ii++)
            {
                ReferenceDescription reference = references[ii];

                // the reference better be to an aggregate function.
                if (reference.TypeDefinition != ObjectTypeIds.AggregateFunctionType)
                {
                    // Skips references whose type definition is not AggregateFunctionType.
                    continue;
                }

                // Converted without a namespace table. The checks below compare against standard
                // ids in namespace 0.
                NodeId nodeId = (NodeId)reference.NodeId;

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_AnnotationCount)
                {
                    // Only standard aggregates named in this list are returned. Any other
                    // aggregate function, including server-specific ones, is dropped without a
                    // trace. Names follow the browse order, and a repeated reference gives a
                    // repeated name.
                    aggregates.Add("AnnotationCount");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Average)
                {
                    aggregates.Add("Average");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Count)
                {
                    aggregates.Add("Count");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Delta)
                {
                    aggregates.Add("Delta");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_DeltaBounds)
                {
                    aggregates.Add("DeltaBounds");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_DurationBad)
                {
                    aggregates.Add("DurationBad");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_DurationGood)
                {
                    aggregates.Add("DurationGood");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_DurationInStateNonZero)
                {
                    aggregates.Add("DurationInStateNonZero");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_DurationInStateZero)
                {
                    aggregates.Add("DurationInStateZero");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_End)
                {
                    aggregates.Add("End");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_EndBound)
                {
                    aggregates.Add("EndBound");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Interpolative)
                {
                    aggregates.Add("Interpolative");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Maximum)
                {
                    aggregates.Add("Maximum");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Maximum2)
                {
                    aggregates.Add("Maximum2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_MaximumActualTime)
                {
                    aggregates.Add("MaximumActualTime");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_MaximumActualTime2)
                {
                    aggregates.Add("MaximumActualTime2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Minimum)
                {
                    aggregates.Add("Minimum");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Minimum2)
                {
                    aggregates.Add("Minimum2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_MinimumActualTime)
                {
                    aggregates.Add("MinimumActualTime");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_MinimumActualTime2)
                {
                    aggregates.Add("MinimumActualTime2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_NumberOfTransitions)
                {
                    aggregates.Add("NumberOfTransitions");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_PercentBad)
                {
                    aggregates.Add("PercentBad");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_PercentGood)
                {
                    aggregates.Add("PercentGood");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Range)
                {
                    aggregates.Add("Range");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Range2)
                {
                    aggregates.Add("Range2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_StandardDeviationPopulation)
                {
                    aggregates.Add("StandardDeviationPopulation");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_StandardDeviationSample)
                {
                    aggregates.Add("StandardDeviationSample");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Start)
                {
                    aggregates.Add("Start");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_StartBound)
                {
                    aggregates.Add("StartBound");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_TimeAverage)
                {
                    aggregates.Add("TimeAverage");
                    continue;
                }
                // look up the aggregate by its identifier.
                else if (nodeId == ObjectIds.AggregateFunction_TimeAverage2)
                {
                    aggregates.Add("TimeAverage2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Total)
                {
                    aggregates.Add("Total");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_Total2)
                {
                    aggregates.Add("Total2");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_VariancePopulation)
                {
                    aggregates.Add("VariancePopulation");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_VarianceSample)
                {
                    aggregates.Add("VarianceSample");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_WorstQuality)
                {
                    aggregates.Add("WorstQuality");
                    continue;
                }

                // look up the aggregate by its identifier.
                if (nodeId == ObjectIds.AggregateFunction_WorstQuality2)
                {
                    aggregates.Add("WorstQuality2");
                    continue;
                }
            }
            return aggregates;
        }

        /// <summary>
        /// Maps namespace indexes between a local URI list and a server string table. Positions 0
        /// and 1 are fixed slots and are never looked up.
        /// </summary>
        private class StringTableMapping
        {
            private int[] m_remoteToLocal;
            private int[] m_localToRemote;

            public int[] LocalToRemote
            {
                get { return m_localToRemote; }
            }

            public int[] RemoteToLocal
            {
                get { return m_remoteToLocal; }
            }

            public void Initialize(
                List<string> localTable,
                StringTable remoteTable)
            {
                // Must run first: it appends every remote URI missing from localTable, and the
                // local-to-remote map built next is built from that list.
                m_remoteToLocal = InitializeRemoteToLocalMapping(localTable, remoteTable);
                m_localToRemote = InitializeLocalToRemoteMapping(localTable, remoteTable);
            }

            private int[] InitializeLocalToRemoteMapping(
                List<string> localTable,
                StringTable remoteTable)
            {
                List<int> map = new List<int>();
                // Slot 0 maps to itself. Slot 1 is added only when a remote table is given.
                map.Add(0);

                if (remoteTable != null)
                {
                    map.Add(1);
                }

                for (int ii = 0; ii < localTable.Count; ii++)
                {
                    // GetIndex gives the URI's position in the remote table, or -1 when it is
                    // absent. GetRemoteNamespaceIndex treats -1 as unmapped.
                    int index = remoteTable.GetIndex(localTable[ii]);
                    map.Add(index);
                }

                return map.ToArray();
            }

            private int[] InitializeRemoteToLocalMapping(
                List<string> localTable,
                StringTable remoteTable)
            {
                List<int> map = new List<int>();
                map.Add(0);

                if (remoteTable != null)
                {
                    map.Add(1);
                }

                // Offset is 2 when a remote table is given, so remote index 2 lines up with local
                // list entry 0. Local index = list position + offset.
                int offset = map.Count;

                for (int ii = offset; ii < remoteTable.Count; ii++)
                {
                    string literal = remoteTable.GetString((uint)ii);

                    bool found = false;

                    for (int jj = 0; jj < localTable.Count; jj++)
                    {
                        if (localTable[jj] == literal)
                        {
                            found = true;
                            map.Add(jj + offset);
                            break;
                        }
                    }

                    if (!found)
                    {
                        // Unknown URIs are appended to the caller's list, so Initialize changes
                        // localTable.
                        localTable.Add(literal);
                        map.Add((localTable.Count - 1) + offset);
                    }
                }

                return map.ToArray();
            }
        }
    }
}
