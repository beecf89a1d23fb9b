// Stand-in for the OPC UA stack: the history of the stand-in servers' variables. Every value a
// variable takes is recorded by its source timestamp; sessions read it raw or modified, at given
// times, or processed with the aggregates the server lists under
// Server_ServerCapabilities_AggregateFunctions. See StandInServer.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Opc.Ua
{
    public class HistoryData
    {
        public DataValueCollection DataValues { get; set; } = new DataValueCollection();
    }

    /// <summary>The values that later values with the same source timestamp replaced.</summary>
    public class HistoryModifiedData : HistoryData { }

    public sealed partial class StandInServer
    {
        /// <summary>The aggregates the server computes, in the order it lists them.</summary>
        static readonly (NodeId Id, string Name, Func<List<DataValue>, object> Compute)[] s_aggregates =
        {
            (ObjectIds.AggregateFunction_Average, "Average", values => values.Average(Number)),
            (ObjectIds.AggregateFunction_Count, "Count", values => values.Count),
            (ObjectIds.AggregateFunction_Minimum, "Minimum", values => values.Min(Number)),
            (ObjectIds.AggregateFunction_Maximum, "Maximum", values => values.Max(Number)),
            (ObjectIds.AggregateFunction_Range, "Range", values => values.Max(Number) - values.Min(Number)),
            (ObjectIds.AggregateFunction_Start, "Start", values => values[0].Value),
            (ObjectIds.AggregateFunction_End, "End", values => values[values.Count - 1].Value),
            (ObjectIds.AggregateFunction_Delta, "Delta", values => Number(values[values.Count - 1]) - Number(values[0])),
        };

        readonly Dictionary<NodeId, (List<DataValue> Values, List<DataValue> Replaced)> m_history = new Dictionary<NodeId, (List<DataValue>, List<DataValue>)>();
        readonly Dictionary<string, (List<DataValue> Values, uint Max, bool Modified)> m_historyContinuationPoints = new Dictionary<string, (List<DataValue>, uint, bool)>();

        /// <summary>A value from the device at the given time (UTC); it is recorded, and replaces a recorded value with that time.</summary>
        public void SetValue(string nodeId, object value, DateTime sourceTimestamp) =>
            SetValue((VariableNode)FindNode(NodeId.Parse(nodeId)), new DataValue { Value = value, SourceTimestamp = sourceTimestamp });

        void Record(VariableNode variable, DataValue value)
        {
            lock (m_lock)
            {
                if (!m_history.TryGetValue(variable.NodeId, out var history)) m_history[variable.NodeId] = history = (new List<DataValue>(), new List<DataValue>());
                int index = history.Values.FindIndex(v => v.SourceTimestamp == value.SourceTimestamp);
                if (index < 0) history.Values.Insert(history.Values.FindLastIndex(v => v.SourceTimestamp < value.SourceTimestamp) + 1, Copy(value));
                else
                {
                    history.Replaced.Add(history.Values[index]);
                    history.Values[index] = Copy(value);
                }
            }
        }

        /// <summary>
        /// Reads a variable's history as the details ask: raw (or modified) values from StartTime to
        /// EndTime, both included (an unset time is open; backward when EndTime is the earlier), at
        /// most NumValuesPerNode (0: all) per read with the rest behind a continuation point; the
        /// value at each of ReqTimes (the last one recorded at or before it); or for each
        /// ProcessingInterval from StartTime to EndTime the aggregate of its good values (one
        /// aggregate for all nodes, or one per node).
        /// </summary>
        internal HistoryReadResult HistoryRead(object details, bool releaseContinuationPoint, HistoryReadValueId nodeToRead, int index)
        {
            if (nodeToRead.ContinuationPoint != null)
            {
                (List<DataValue> Values, uint Max, bool Modified) rest;
                lock (m_lock)
                {
                    if (!m_historyContinuationPoints.TryGetValue(Convert.ToBase64String(nodeToRead.ContinuationPoint), out rest)) return new HistoryReadResult { StatusCode = StatusCodes.BadContinuationPointInvalid };
                    m_historyContinuationPoints.Remove(Convert.ToBase64String(nodeToRead.ContinuationPoint));
                }
                return releaseContinuationPoint ? new HistoryReadResult() : Page(rest.Values, rest.Max, rest.Modified);
            }
            Node node = FindNode(nodeToRead.NodeId);
            if (!(node is VariableNode)) return new HistoryReadResult { StatusCode = node == null ? StatusCodes.BadNodeIdUnknown : StatusCodes.BadHistoryOperationUnsupported };
            List<DataValue> recorded, replaced;
            lock (m_lock)
            {
                m_history.TryGetValue(node.NodeId, out var history);
                recorded = history.Values?.Select(Copy).ToList() ?? new List<DataValue>();
                replaced = history.Replaced?.Select(Copy).ToList() ?? new List<DataValue>();
            }
            switch (details)
            {
                case ReadRawModifiedDetails raw:
                {
                    bool backward = raw.EndTime != DateTime.MinValue && raw.EndTime < raw.StartTime;
                    DateTime from = backward ? raw.EndTime : raw.StartTime, to = backward ? raw.StartTime : raw.EndTime;
                    List<DataValue> source = raw.IsReadModified ? replaced : recorded;
                    List<DataValue> values = source.Where(v => v.SourceTimestamp >= from && (to == DateTime.MinValue || v.SourceTimestamp <= to)).ToList();
                    if (raw.ReturnBounds)
                    {
                        values.InsertRange(0, source.Where(v => v.SourceTimestamp < from).Reverse().Take(1));
                        values.AddRange(source.Where(v => to != DateTime.MinValue && v.SourceTimestamp > to).Take(1));
                    }
                    if (backward) values.Reverse();
                    return Page(values, raw.NumValuesPerNode, raw.IsReadModified);
                }
                case ReadAtTimeDetails atTime:
                    return Page(atTime.ReqTimes.Select(time => ValueAt(recorded, time)).ToList(), 0, false);
                case ReadProcessedDetails processed:
                {
                    NodeId aggregateId = processed.AggregateType.Count == 0 ? null : processed.AggregateType[Math.Min(index, processed.AggregateType.Count - 1)];
                    var aggregate = s_aggregates.FirstOrDefault(a => a.Id == aggregateId);
                    if (aggregate.Compute == null) return new HistoryReadResult { StatusCode = StatusCodes.BadAggregateNotSupported };
                    var values = new List<DataValue>();
                    DateTime start = processed.StartTime;
                    do
                    {
                        DateTime end = processed.ProcessingInterval > 0 ? new DateTime(Math.Min(start.AddMilliseconds(processed.ProcessingInterval).Ticks, processed.EndTime.Ticks)) : processed.EndTime;
                        List<DataValue> interval = recorded.Where(v => v.SourceTimestamp >= start && v.SourceTimestamp < end && StatusCode.IsGood(v.StatusCode)).ToList();
                        values.Add(interval.Count == 0 && aggregate.Name != "Count"
                            ? new DataValue { StatusCode = StatusCodes.BadNoData, SourceTimestamp = start }
                            : new DataValue { Value = aggregate.Compute(interval), SourceTimestamp = start });
                        start = end;
                    }
                    while (start < processed.EndTime);
                    return Page(values, 0, false);
                }
                default:
                    return new HistoryReadResult { StatusCode = StatusCodes.BadHistoryOperationUnsupported };
            }
        }

        /// <summary>The value at the time: the last one recorded at or before it, stamped with the time.</summary>
        static DataValue ValueAt(List<DataValue> recorded, DateTime time)
        {
            DataValue value = recorded.LastOrDefault(v => v.SourceTimestamp <= time);
            if (value == null) return new DataValue { StatusCode = StatusCodes.BadNoData, SourceTimestamp = time };
            value.SourceTimestamp = time;
            return value;
        }

        HistoryReadResult Page(List<DataValue> values, uint max, bool modified)
        {
            var data = modified ? new HistoryModifiedData() : new HistoryData();
            data.DataValues.AddRange(max == 0 ? values : values.Take((int)Math.Min(max, int.MaxValue)));
            var result = new HistoryReadResult { HistoryData = new ExtensionObject(data) };
            if (max == 0 || values.Count <= max) return result;
            result.ContinuationPoint = Guid.NewGuid().ToByteArray();
            lock (m_lock) m_historyContinuationPoints[Convert.ToBase64String(result.ContinuationPoint)] = (values.Skip((int)max).ToList(), max, modified);
            return result;
        }

        static double Number(DataValue value) => Convert.ToDouble(value.Value, CultureInfo.InvariantCulture);

        /// <summary>The AggregateFunctions folder of the server's capabilities, listing the aggregates it computes.</summary>
        void AddAggregateFunctions()
        {
            Add(new ObjectTypeNode { NodeId = ObjectTypeIds.AggregateFunctionType, NodeClass = NodeClass.ObjectType, BrowseName = new QualifiedName("AggregateFunctionType"), DisplayName = new LocalizedText("AggregateFunctionType") },
                ObjectTypeIds.BaseObjectType, ReferenceTypeIds.HasSubtype);
            Add(new ObjectNode { NodeId = ObjectIds.Server_ServerCapabilities_AggregateFunctions, NodeClass = NodeClass.Object, BrowseName = new QualifiedName("AggregateFunctions"), DisplayName = new LocalizedText("AggregateFunctions") },
                ObjectIds.Server_ServerCapabilities, ReferenceTypeIds.HasComponent);
            AddReference(ObjectIds.Server_ServerCapabilities_AggregateFunctions, ReferenceTypeIds.HasTypeDefinition, ObjectTypeIds.FolderType);
            foreach (var aggregate in s_aggregates)
            {
                Add(new ObjectNode { NodeId = aggregate.Id, NodeClass = NodeClass.Object, BrowseName = new QualifiedName(aggregate.Name), DisplayName = new LocalizedText(aggregate.Name) },
                    ObjectIds.Server_ServerCapabilities_AggregateFunctions, ReferenceTypeIds.Organizes);
                AddReference(aggregate.Id, ReferenceTypeIds.HasTypeDefinition, ObjectTypeIds.AggregateFunctionType);
            }
        }
    }
}
