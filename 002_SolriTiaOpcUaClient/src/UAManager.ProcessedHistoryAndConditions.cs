/*
 * Reads aggregated (processed) history and handles alarm conditions over sessions that UAManager
 * keeps by name in SessionList. ReadProcessed turns an aggregate name into a standard aggregate
 * function id and sends one HistoryRead for all requested nodes. It returns one status code per
 * node and hands back the raw results through an out parameter. ConstructIdForCondition builds a
 * string NodeId for a condition through EscapeAndAppendString and Construct. Acknowledge and
 * Confirm call the standard condition methods and report failures as numeric status codes, while
 * ReadProcessed logs and rethrows.
 */
namespace SolriTia.Opc.Ua.Client;

using System;
using System.Collections.Generic;
using System.Text;
using SolriTia.Logger.SDK;
using global::Opc.Ua;
using global::Opc.Ua.Client;

public partial class UAManager
{
    /// <summary>
    /// ReadProcessed
    /// </summary>
    public List<uint> ReadProcessed(
            DateTime dateStartDateTime,
            DateTime dateEndDateTime,
            int iProcessInterval,
            string strAggregate,
            List<string> lstNodeId,
            string strSessionName,
            out HistoryReadResultCollection? objHistoryReadResult)
    {
        try
        {
            // A single details object carries the time range, interval and aggregate, and one
            // HistoryRead applies it to every node in lstNodeId.
            ReadProcessedDetails objReadProcess = new ReadProcessedDetails();

            objReadProcess.StartTime = OpcUaHelper.Ua2netDateTime(ref dateStartDateTime);
            objReadProcess.EndTime = OpcUaHelper.Ua2netDateTime(ref dateEndDateTime);

            // The int interval is implicitly widened to the details' floating-point
            // ProcessingInterval.
            objReadProcess.ProcessingInterval = iProcessInterval;

            // Average is preset so a name that no case matches still yields a valid aggregate.
            NodeId objAggrigateId = ObjectIds.AggregateFunction_Average;

            // Matching is exact and case-sensitive: "average" or "MAX" fall to the default and
            // give Average, as does a null name.
            switch (strAggregate)
            {
                case "Interpolative":
                    objAggrigateId = ObjectIds.AggregateFunction_Interpolative;
                    break;
                case "TimeAverage":
                    objAggrigateId = ObjectIds.AggregateFunction_TimeAverage;
                    break;
                case "Average":
                    objAggrigateId = ObjectIds.AggregateFunction_Average;
                    break;
                case "Count":
                    objAggrigateId = ObjectIds.AggregateFunction_Count;
                    break;
                case "Maximum":
                    objAggrigateId = ObjectIds.AggregateFunction_Maximum;
                    break;
                case "Minimum":
                    objAggrigateId = ObjectIds.AggregateFunction_Minimum;
                    break;
                case "Total":
                    objAggrigateId = ObjectIds.AggregateFunction_Total;
                    break;
                case "AnnotationCount":
                    objAggrigateId = ObjectIds.AggregateFunction_AnnotationCount;
                    break;
                case "Delta":
                    objAggrigateId = ObjectIds.AggregateFunction_Delta;
                    break;
                case "DeltaBounds":
                    objAggrigateId = ObjectIds.AggregateFunction_DeltaBounds;
                    break;
                case "DurationBad":
                    objAggrigateId = ObjectIds.AggregateFunction_DurationBad;
                    break;
                case "DurationGood":
                    objAggrigateId = ObjectIds.AggregateFunction_DurationGood;
                    break;
                case "DurationInStateNonZero":
                    objAggrigateId = ObjectIds.AggregateFunction_DurationInStateNonZero;
                    break;
                case "DurationInStateZero":
                    objAggrigateId = ObjectIds.AggregateFunction_DurationInStateZero;
                    break;
                case "End":
                    objAggrigateId = ObjectIds.AggregateFunction_End;
                    break;
                case "EndBound":
                    objAggrigateId = ObjectIds.AggregateFunction_EndBound;
                    break;
                case "Maximum2":
                    objAggrigateId = ObjectIds.AggregateFunction_Maximum2;
                    break;
                case "MaximumActualTime":
                    objAggrigateId = ObjectIds.AggregateFunction_MaximumActualTime;
                    break;
                case "MaximumActualTime2":
                    objAggrigateId = ObjectIds.AggregateFunction_MaximumActualTime2;
                    break;
                case "Minimum2":
                    objAggrigateId = ObjectIds.AggregateFunction_Minimum2;
                    break;
                case "MinimumActualTime":
                    objAggrigateId = ObjectIds.AggregateFunction_MinimumActualTime;
                    break;
                case "MinimumActualTime2":
                    objAggrigateId = ObjectIds.AggregateFunction_MinimumActualTime2;
                    break;
                case "NumberOfTransitions":
                    objAggrigateId = ObjectIds.AggregateFunction_NumberOfTransitions;
                    break;
                case "PercentBad":
                    objAggrigateId = ObjectIds.AggregateFunction_PercentBad;
                    break;
                case "PercentGood":
                    objAggrigateId = ObjectIds.AggregateFunction_PercentGood;
                    break;
                case "Range":
                    objAggrigateId = ObjectIds.AggregateFunction_Range;
                    break;
                case "Range2":
                    objAggrigateId = ObjectIds.AggregateFunction_Range2;
                    break;
                case "StandardDeviationPopulation":
                    objAggrigateId = ObjectIds.AggregateFunction_StandardDeviationPopulation;
                    break;
                case "StandardDeviationSample":
                    objAggrigateId = ObjectIds.AggregateFunction_StandardDeviationSample;
                    break;
                case "Start":
                    objAggrigateId = ObjectIds.AggregateFunction_Start;
                    break;
                case "StartBound":
                    objAggrigateId = ObjectIds.AggregateFunction_StartBound;
                    break;
                case "TimeAverage2":
                    objAggrigateId = ObjectIds.AggregateFunction_TimeAverage2;
                    break;
                case "Total2":
                    objAggrigateId = ObjectIds.AggregateFunction_Total2;
                    break;
                case "VariancePopulation":
                    objAggrigateId = ObjectIds.AggregateFunction_VariancePopulation;
                    break;
                case "VarianceSample":
                    objAggrigateId = ObjectIds.AggregateFunction_VarianceSample;
                    break;
                case "WorstQuality":
                    objAggrigateId = ObjectIds.AggregateFunction_WorstQuality;
                    break;
                case "WorstQuality2":
                    objAggrigateId = ObjectIds.AggregateFunction_WorstQuality2;
                    break;
                default:
                    objAggrigateId = ObjectIds.AggregateFunction_Average;
                    break;
            }
            // Only one aggregate id is added, whatever the number of nodes.
            objReadProcess.AggregateType.Add(objAggrigateId);

            HistoryReadValueIdCollection objNodesToRead = new HistoryReadValueIdCollection();
            // Each id string becomes its own request entry with no continuation point or index
            // range, so results come back in the same order as lstNodeId; an empty list sends a
            // request with no nodes.
            foreach (var strId in lstNodeId)
            {
                HistoryReadValueId objValueId = new HistoryReadValueId();
                objValueId.NodeId = new NodeId(strId);
                objNodesToRead.Add(objValueId);
            }
            // The session is looked up by name and cast to Session; a session that is not a
            // Session throws here and reaches the catch below.
            Session objSession = (Session)SessionList[strSessionName];
            // read the history from the server.
            HistoryReadResultCollection? objHistoryResults = null;
            DiagnosticInfoCollection? objDiagnosticInfos;

            // A null request header lets the session fill in defaults; source timestamps are
            // requested, and continuation points are not released.
            ResponseHeader responseHeader = objSession.HistoryRead(
                null,
                new ExtensionObject(objReadProcess),
                TimestampsToReturn.Source,
                false,
                objNodesToRead,
                out objHistoryResults,
                out objDiagnosticInfos);
            // These library checks throw when the server returns a different number of results or
            // diagnostics than nodes requested, so the status loop below can assume one result per
            // node.
            Session.ValidateResponse(objHistoryResults, objNodesToRead);
            Session.ValidateDiagnosticInfos(objDiagnosticInfos, objNodesToRead);
            // The out value is set only after validation; when an exception is rethrown, the
            // caller gets no results.
            objHistoryReadResult = objHistoryResults;

            List<uint> lstStatusCode=new List<uint>();

            // For two nodes where the first succeeds and the second is unknown, the list holds the
            // Good code (0) followed by the second node's bad code, in request order.
            foreach (var objHistoryResult in objHistoryResults)
            {
                lstStatusCode.Add(objHistoryResult.StatusCode.Code);
            }
            return lstStatusCode;

        }
        catch (Exception ex)
        {
            // Every failure is logged at Debug level with the full exception text and then
            // rethrown to the caller.
            string strMessage = string.Format("An error occurred when trying to read processed. Exception : {0}", ex.ToString());
            WriteLog(MessageType.Debug, strMessage);
            throw ex;
        }
    }

    /// <summary>
    /// ConstructIdForCondition
    /// </summary>
    public NodeId ConstructIdForCondition(string strSourceId, int iCategoryId, string strConditionName, ushort usNamespaceIndex)
    {
        // The identifier text is sourceId, category and condition name joined by ':'; only the
        // source id is escaped, so a ':' inside the condition name stays as it is.
        StringBuilder buffer = new StringBuilder();

        // With '0' as the escape character, each ':' in the source id becomes "0:" and each '0'
        // becomes "00". For example, source "Tank:0", category 3 and name "High" give
        // "Tank0:00:3:High".
        EscapeAndAppendString(buffer, strSourceId, '0', ':');
        buffer.Append(':');
        buffer.Append(iCategoryId);
        buffer.Append(':');
        buffer.Append(strConditionName);

        // Root type 7 and no component path are passed, so the example above ends as the string
        // identifier "7:Tank0:00:3:High" in the given namespace.
        NodeId nodeId = Construct(7, buffer.ToString(), null, usNamespaceIndex);

        return nodeId;
    }
    /// <summary>
    /// EscapeAndAppendString
    /// </summary>
    private static void EscapeAndAppendString(StringBuilder buffer, string text, params char[] specialChars)
    {
        // A null text appends nothing, so a null source id leaves the buffer starting with ':'.
        if (text == null)
        {
            return;
        }

        for (int ii = 0; ii < text.Length; ii++)
        {
            char c = text[ii];

            // specialChars[0] acts as the escape character and is itself one of the escaped
            // characters, so it is doubled. specialChars is only indexed after a match, so an
            // empty array copies the text unchanged.
            for (int jj = 0; jj < specialChars.Length; jj++)
            {
                // A character that appears twice in specialChars would get two escape characters.
                if (specialChars[jj] == c)
                {
                    buffer.Append(specialChars[0]);
                }
            }

            buffer.Append(c);
        }
    }
    /// <summary>
    /// Construct
    /// </summary>
    private static NodeId Construct(int rootType, string rootId, string? componentPath, ushort namespaceIndex)
    {
        StringBuilder buffer = new StringBuilder();

        // The result has the form "rootType:escapedRootId", with '&' and '?' in the root id
        // prefixed by '&' so that a later '?' can separate the component path.
        buffer.Append(rootType);
        buffer.Append(':');
        EscapeAndAppendString(buffer, rootId, '&', '?');

        // A null or empty path adds no '?' suffix; a non-empty path is appended without escaping.
        if (!String.IsNullOrEmpty(componentPath))
        {
            buffer.Append('?');
            buffer.Append(componentPath);
        }

        return new NodeId(buffer.ToString(), namespaceIndex);
    }

    /// <summary>
    /// Acknowledge
    /// </summary>
    public uint Acknowledge(string strSessionName, NodeId objConditionId, byte[] yArrEventId, string strComment)
    {
        try
        {
            // An unknown name or a non-Session entry throws, and the catch below turns that into
            // StatusCodes.Bad.
            Session? objSession = (Session)SessionList[strSessionName];
            LocalizedText objComment = new LocalizedText(strComment);
            NodeId conditionId = objConditionId;
            // The condition node is the object of the call, and the event id and comment are the
            // two input arguments of the standard Acknowledge method.
            NodeId acknowledgeMethodId = MethodIds.AcknowledgeableConditionType_Acknowledge;

            IList<object> acknowledgeOutputArguments = objSession.Call(
                conditionId,
                acknowledgeMethodId,
                yArrEventId,
                objComment);

            // The output arguments are discarded, and 0 (Good) signals success.
            return 0;
        }
        catch (Exception ex)
        {
            // A server-side rejection is returned as its own status code and is not logged.
            if ((ex as ServiceResultException) != null)
            {
                return ((ServiceResultException)(ex)).StatusCode;
            }

            // Any other exception is logged and reduced to the generic Bad code, so callers cannot
            // tell these failures apart by the return value.
            WriteLog(MessageType.Debug, "An error occurred when trying to acknowledge the alarm. Exception: " + ex.ToString());
            return StatusCodes.Bad;
        }
    }

    /// <summary>
    /// Confirm
    /// </summary>
    public uint Confirm(string strSessionName, NodeId objConditionId, byte[] yArrEventId, string strComment)
    {
        try
        {
            Session? objSession = (Session)SessionList[strSessionName];
            LocalizedText objComment = new LocalizedText(strComment);
            NodeId conditionId = objConditionId;
            // Confirm uses the same call shape as Acknowledge, only with the standard Confirm
            // method id.
            NodeId confirmMethodId = MethodIds.AcknowledgeableConditionType_Confirm;

            IList<object> confirmOutputArguments = objSession.Call(
                conditionId,
                confirmMethodId,
                yArrEventId,
                objComment);

            return 0;
        }
        catch (Exception ex)
        {
            // As in Acknowledge, service errors return their status code without logging, and
            // other errors are logged and return StatusCodes.Bad.
            if ((ex as ServiceResultException) != null)
            {
                return ((ServiceResultException)(ex)).StatusCode;
            }
            WriteLog(MessageType.Debug, "An error occurred when trying to acknowledge the alarm. Exception: " + ex.ToString());
            return StatusCodes.Bad;
        }
    }
}
