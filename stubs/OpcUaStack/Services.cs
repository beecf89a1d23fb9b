// Stand-in for the OPC UA stack: the requests, results and nodes of the services the callers
// use. See StandInServer.cs.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public class ReferenceDescriptionCollection : List<ReferenceDescription> { public ReferenceDescriptionCollection() { } public ReferenceDescriptionCollection(IEnumerable<ReferenceDescription> items) : base(items) { } }
    public class BrowseDescriptionCollection : List<BrowseDescription> { }
    public class BrowseResultCollection : List<BrowseResult> { }
    public class DiagnosticInfoCollection : List<DiagnosticInfo> { }
    public class WriteValueCollection : List<WriteValue> { }
    public class StatusCodeCollection : List<StatusCode> { }
    public class DataValueCollection : List<DataValue> { }
    public class VariantCollection : List<Variant> { }
    public class UInt32Collection : List<uint> { }
    public class StringCollection : List<string> { }
    public class NodeIdCollection : List<NodeId> { }
    public class DateTimeCollection : List<DateTime> { }
    public class HistoryReadValueIdCollection : List<HistoryReadValueId> { }
    public class HistoryReadResultCollection : List<HistoryReadResult> { }
    public class CallMethodRequestCollection : List<CallMethodRequest> { }
    public class CallMethodResultCollection : List<CallMethodResult> { }
    public class BrowsePathCollection : List<BrowsePath> { }
    public class BrowsePathResultCollection : List<BrowsePathResult> { }
    public class BrowsePathTargetCollection : List<BrowsePathTarget> { }
    public class RelativePathElementCollection : List<RelativePathElement> { }
    public class ArgumentCollection : List<Argument> { }
    public class SubscriptionAcknowledgementCollection : List<SubscriptionAcknowledgement> { }

    public class RequestHeader { }

    public class ResponseHeader
    {
        public StatusCode ServiceResult { get; set; }
    }

    /// <summary>Checks that a service answered each request element once.</summary>
    public abstract class ClientBase
    {
        public static void ValidateResponse(System.Collections.IList response, System.Collections.IList request)
        {
            if (response == null || response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, System.Collections.IList request)
        {
            if (response != null && response.Count > 0 && response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server forgot to fill in the DiagnosticInfos array correctly.");
        }
    }

    public interface INode
    {
        NodeId NodeId { get; }
        QualifiedName BrowseName { get; }
        LocalizedText DisplayName { get; }
        NodeClass NodeClass { get; }
    }

    /// <summary>A node of a server's address space with its references.</summary>
    public class Node : INode
    {
        public NodeId NodeId { get; internal set; }
        public QualifiedName BrowseName { get; internal set; }
        public LocalizedText DisplayName { get; internal set; }
        public NodeClass NodeClass { get; internal set; }
        internal List<(NodeId ReferenceTypeId, bool IsInverse, NodeId TargetId)> References { get; } = new List<(NodeId, bool, NodeId)>();
        public override string ToString() => DisplayName?.Text;
    }

    public class VariableNode : Node
    {
        public NodeId DataType { get; internal set; }
        public int ValueRank { get; internal set; } = -1;
        internal DataValue Value { get; set; }
        internal bool Writable { get; set; } = true;
    }

    public class ObjectNode : Node { }

    public class ObjectTypeNode : Node { }
    public class VariableTypeNode : Node { }

    public interface ITypeTable
    {
        NodeId FindSuperType(NodeId typeId);
    }

    public enum BrowseDirection { Forward, Inverse, Both }

    [Flags]
    public enum BrowseResultMask : uint
    {
        None = 0, ReferenceTypeId = 1, IsForward = 2, NodeClass = 4, BrowseName = 8, DisplayName = 16, TypeDefinition = 32, All = 63
    }

    public class ViewDescription
    {
        public NodeId ViewId { get; set; }
        public DateTime Timestamp { get; set; }
        public uint ViewVersion { get; set; }
    }

    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; }
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsForward { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
        public ExpandedNodeId TypeDefinition { get; set; }
        public override string ToString() => DisplayName?.Text;
    }

    public class BrowseResult
    {
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        public ReferenceDescriptionCollection References { get; set; } = new ReferenceDescriptionCollection();
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
        public string IndexRange { get; set; }
        public DataValue Value { get; set; }
    }

    public class MonitoringFilter { }
    public class EventFilter : MonitoringFilter { }
    public enum DataChangeTrigger { Status, StatusValue, StatusValueTimestamp }
    public enum DeadbandType { None, Absolute, Percent }

    public class DataChangeFilter : MonitoringFilter
    {
        public DataChangeTrigger Trigger { get; set; } = DataChangeTrigger.StatusValue;
        public uint DeadbandType { get; set; }
        public double DeadbandValue { get; set; }
    }

    public class MonitoredItemNotification : IEncodeable
    {
    }

    /// <summary>One event: its fields are EventId, EventType, SourceNode, Time, Message and Severity, in that order.</summary>
    public class EventFieldList : IEncodeable
    {
        public VariantCollection EventFields { get; set; } = new VariantCollection();
    }

    public class EventNotificationList : IEncodeable { }

    public class SubscriptionAcknowledgement
    {
    }

    public class HistoryReadValueId
    {
        public NodeId NodeId { get; set; }
        public byte[] ContinuationPoint { get; set; }
    }

    public class HistoryReadResult
    {
        public StatusCode StatusCode { get; set; }
        public byte[] ContinuationPoint { get; set; }
        /// <summary>A HistoryData, or a HistoryModifiedData for modified values.</summary>
        public ExtensionObject HistoryData { get; set; }
    }

    public class ReadRawModifiedDetails
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsReadModified { get; set; }
        public uint NumValuesPerNode { get; set; }
        public bool ReturnBounds { get; set; }
    }

    public class ReadAtTimeDetails
    {
        public DateTimeCollection ReqTimes { get; set; } = new DateTimeCollection();
    }

    public class ReadProcessedDetails
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public double ProcessingInterval { get; set; }
        public NodeIdCollection AggregateType { get; set; } = new NodeIdCollection();
    }

    public class CallMethodRequest
    {
        public NodeId ObjectId { get; set; }
        public NodeId MethodId { get; set; }
        public VariantCollection InputArguments { get; set; } = new VariantCollection();
    }

    public class CallMethodResult
    {
        public StatusCode StatusCode { get; set; }
        public VariantCollection OutputArguments { get; set; } = new VariantCollection();
    }

    public class BrowsePath
    {
        public NodeId StartingNode { get; set; }
        public RelativePath RelativePath { get; set; }
    }

    public class RelativePath
    {
        public RelativePathElementCollection Elements { get; set; } = new RelativePathElementCollection();

        /// <summary>Parses "/Name/2:Name": each step follows hierarchical references to a browse name.</summary>
        public static RelativePath Parse(string browsePath, ITypeTable typeTree)
        {
            var path = new RelativePath();
            foreach (string step in browsePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = step.IndexOf(':');
                QualifiedName name = colon > 0 && ushort.TryParse(step.Substring(0, colon), out ushort ns) ? new QualifiedName(step.Substring(colon + 1), ns) : new QualifiedName(step);
                path.Elements.Add(new RelativePathElement { ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences, IncludeSubtypes = true, TargetName = name });
            }
            return path;
        }
    }

    public class RelativePathElement
    {
        public NodeId ReferenceTypeId { get; set; }
        public bool IsInverse { get; set; }
        public bool IncludeSubtypes { get; set; }
        public QualifiedName TargetName { get; set; }
    }

    public class BrowsePathResult
    {
        public StatusCode StatusCode { get; set; }
        public BrowsePathTargetCollection Targets { get; set; } = new BrowsePathTargetCollection();
    }

    public class BrowsePathTarget
    {
        public ExpandedNodeId TargetId { get; set; }
        public uint RemainingPathIndex { get; set; }
    }
}
