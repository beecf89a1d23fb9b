// Stand-in for the OPC UA stack: conditions (alarms) of the stand-in servers, acknowledged and
// confirmed through the methods of AcknowledgeableConditionType. See StandInServer.cs.
using System;
using System.Linq;

namespace Opc.Ua
{
    public sealed partial class StandInServer
    {
        /// <summary>
        /// Adds a condition of a source node under the id the clients construct for it: an object with
        /// the variables EventId, AckedState, ConfirmedState and Comment, on which the Acknowledge and
        /// Confirm methods are called with the EventId of its last event and a comment.
        /// </summary>
        public NodeId AddCondition(string nodeId, string name, string sourceNodeId)
        {
            NodeId conditionId = AddObject(nodeId, name, sourceNodeId);
            string Child(string child) => ChildId(conditionId, child).ToString();
            AddVariable(Child("EventId"), "EventId", new byte[0], nodeId);
            AddVariable(Child("AckedState"), "AckedState", true, nodeId);
            AddVariable(Child("ConfirmedState"), "ConfirmedState", true, nodeId);
            AddVariable(Child("Comment"), "Comment", new LocalizedText(string.Empty), nodeId);
            var inputs = new[]
            {
                new Argument { Name = "EventId", DataType = new NodeId((uint)BuiltInType.ByteString) },
                new Argument { Name = "Comment", DataType = new NodeId((uint)BuiltInType.LocalizedText) },
            };
            Func<object[], object[]> Change(string state, uint alreadyDone) => values =>
            {
                if (!((byte[])values[0]).SequenceEqual((byte[])Read(ChildId(conditionId, "EventId")).Value)) throw new ServiceResultException(StatusCodes.BadEventIdUnknown);
                if ((bool)Read(ChildId(conditionId, state)).Value) throw new ServiceResultException(alreadyDone);
                SetValue(Child(state), true);
                SetValue(Child("Comment"), values[1]);
                return new object[0];
            };
            AddMethod(conditionId, MethodIds.AcknowledgeableConditionType_Acknowledge, inputs, Change("AckedState", StatusCodes.BadConditionBranchAlreadyAcked));
            AddMethod(conditionId, MethodIds.AcknowledgeableConditionType_Confirm, inputs, Change("ConfirmedState", StatusCodes.BadConditionBranchAlreadyConfirmed));
            return conditionId;
        }

        /// <summary>
        /// Raises the condition: it is unacknowledged and unconfirmed again, and an event with a new
        /// EventId is reported from its source (see ReportEvent). Returns the EventId.
        /// </summary>
        public byte[] RaiseCondition(string nodeId, string message, ushort severity)
        {
            NodeId conditionId = NodeId.Parse(nodeId);
            string Child(string child) => ChildId(conditionId, child).ToString();
            byte[] eventId = Guid.NewGuid().ToByteArray();
            SetValue(Child("EventId"), eventId);
            SetValue(Child("AckedState"), false);
            SetValue(Child("ConfirmedState"), false);
            NodeId sourceId = FindNode(conditionId).References.First(r => r.IsInverse && r.ReferenceTypeId == ReferenceTypeIds.HasComponent).TargetId;
            ReportEvent(sourceId.ToString(), message, severity, eventId);
            return eventId;
        }
    }
}
