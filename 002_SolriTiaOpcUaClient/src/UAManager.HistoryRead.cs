/*
 * Wraps OPC UA history reads on a named session: raw or modified values over a time range, with or
 * without continuation points, and values at one timestamp. Each method builds a details object
 * and one HistoryReadValueId per node, sends a single HistoryRead call on the session looked up in
 * SessionList, and checks the response. It returns one status code per node and hands the full
 * results back through the out parameter. Any exception is logged through WriteLog and thrown
 * again to the caller.
 */
using System;
using Opc.Ua;
using Opc.Ua.Client;
using System.Collections.Generic;
using IOL = SolriTia.Logger.SDK;

namespace SolriTia.Opc.Ua.Client
{
   public partial class UAManager
   {

      /// <summary>
      /// Reads history for a list of node id strings and returns their status codes in request
      /// order. For example, two nodes where both reads succeed give [0, 0], since Good is zero.
      /// The decoded values are only in objHistoryReadResult.
      /// </summary>
      public List<uint> ReadRaw(bool bIsReadModified, DateTime dateStartDateTime, DateTime dateEndDateTime, int iMaxReturnVal, bool bReturnBounds, List<string> lstNodeId, string strSessionName, out HistoryReadResultCollection objHistoryReadResult)


      {
         try
         {
            ReadRawModifiedDetails oReadRawModifiedDetails = new ReadRawModifiedDetails();
            oReadRawModifiedDetails.StartTime = System.DateTime.MinValue;
            oReadRawModifiedDetails.EndTime = System.DateTime.MinValue;
            // The same details object serves raw and modified reads. Only this flag tells the
            // server which one is meant, and it also picks the wording of the error log below.
            oReadRawModifiedDetails.IsReadModified = bIsReadModified;
            oReadRawModifiedDetails.NumValuesPerNode = 0;
            oReadRawModifiedDetails.ReturnBounds = bReturnBounds;
            // Both bounds go through OpcUaHelper.Ua2netDateTime before they are stored. This
            // replaces the MinValue placeholders set just above.
            oReadRawModifiedDetails.StartTime = OpcUaHelper.Ua2netDateTime(ref dateStartDateTime);
            oReadRawModifiedDetails.EndTime = OpcUaHelper.Ua2netDateTime(ref dateEndDateTime);
            // The int is cast straight to uint. A zero passes through as zero, which the OPC UA
            // standard treats as no per-node limit.
            oReadRawModifiedDetails.NumValuesPerNode = (uint)iMaxReturnVal;
            HistoryReadValueIdCollection objHistoryReadValueIdCollection = new HistoryReadValueIdCollection();
            // NodeId.Parse throws on a string it cannot parse. The catch below then logs that
            // failure as a read error.
            foreach (string strNode in lstNodeId)
            {
               HistoryReadValueId objHistoryReadValueId = new HistoryReadValueId();
               objHistoryReadValueId.NodeId = NodeId.Parse(strNode);
               objHistoryReadValueIdCollection.Add(objHistoryReadValueId);
            }
            // The cast to Session fails if the stored object is a different type. The resulting
            // exception goes through the same log-and-rethrow path.
            Session objSession = (Session)SessionList[strSessionName];
            objHistoryReadResult = new HistoryReadResultCollection();
            DiagnosticInfoCollection objDiagnosticInfo = new DiagnosticInfoCollection();
            // Timestamps are requested as source time, and releaseContinuationPoints is false. A
            // server that cuts a node's data short can therefore return a continuation point for
            // the next call.
            ResponseHeader objResponseHeader = objSession.HistoryRead(null, new ExtensionObject(oReadRawModifiedDetails), TimestampsToReturn.Source, false, objHistoryReadValueIdCollection, out objHistoryReadResult, out objDiagnosticInfo);
            // These checks throw if the server returns a different number of results or
            // diagnostics than nodes requested. This keeps the status list aligned with the input
            // order.
            ClientBase.ValidateResponse(objHistoryReadResult, objHistoryReadValueIdCollection);
            ClientBase.ValidateDiagnosticInfos(objDiagnosticInfo, objHistoryReadValueIdCollection);
            // Only the numeric status codes are copied here. A caller needing values or
            // continuation points must read objHistoryReadResult.
            List<uint> ReturnData = new List<uint>();
            foreach (HistoryReadResult ReadResult in objHistoryReadResult)
            {
               ReturnData.Add((uint)ReadResult.StatusCode);
            }
            return ReturnData;

         }
         catch (Exception ex)
         {
            string strError = String.Format("An error occurred when trying to read raw. Exception : {0}", ex);
            if (bIsReadModified)
            {
               strError = String.Format("An error occurred when trying to read modified. Exception : {0}", ex);
            }
            WriteLog(IOL.MessageType.Error, strError);

            // The exception is passed on after logging, so the caller still sees the failure.
            throw ex;
         }
      }
      /// <summary>
      /// Continues or starts raw or modified reads, pairing each node id key with a continuation
      /// point value. The request follows the dictionary's enumeration order, so the returned codes
      /// line up with that same order.
      /// </summary>
      public List<uint> ReadRaw(bool bIsReadModified, DateTime dateStartDateTime, DateTime dateEndDateTime, int iMaxReturnVal, bool bReturnBounds, Dictionary<string, byte[]> lstNodesWithContinuationPoint, string strSessionName, out HistoryReadResultCollection objHistoryReadResult)
      {
         try
         {
            ReadRawModifiedDetails oReadRawModifiedDetails = new ReadRawModifiedDetails();
            oReadRawModifiedDetails.StartTime = System.DateTime.MinValue;
            oReadRawModifiedDetails.EndTime = System.DateTime.MinValue;
            oReadRawModifiedDetails.IsReadModified = bIsReadModified;
            oReadRawModifiedDetails.NumValuesPerNode = 0;
            oReadRawModifiedDetails.ReturnBounds = bReturnBounds;
            oReadRawModifiedDetails.StartTime = OpcUaHelper.Ua2netDateTime(ref dateStartDateTime);
            oReadRawModifiedDetails.EndTime = OpcUaHelper.Ua2netDateTime(ref dateEndDateTime);
            oReadRawModifiedDetails.NumValuesPerNode = (uint)iMaxReturnVal;
            HistoryReadValueIdCollection objHistoryReadValueIdCollection = new HistoryReadValueIdCollection();
            foreach (KeyValuePair<string, byte[]> eachNode in lstNodesWithContinuationPoint)
            {
               HistoryReadValueId objHistoryReadValueId = new HistoryReadValueId();
               objHistoryReadValueId.NodeId = NodeId.Parse(eachNode.Key);
               // This is typically the continuation point from an earlier result for the same
               // node. The server then resumes that node's read instead of starting over.
               objHistoryReadValueId.ContinuationPoint = eachNode.Value;
               objHistoryReadValueIdCollection.Add(objHistoryReadValueId);
            }
            Session objSession = (Session)SessionList[strSessionName];
            objHistoryReadResult = new HistoryReadResultCollection();
            DiagnosticInfoCollection objDiagnosticInfo = new DiagnosticInfoCollection();
            ResponseHeader objResponseHeader = objSession.HistoryRead(null, new ExtensionObject(oReadRawModifiedDetails), TimestampsToReturn.Source, false, objHistoryReadValueIdCollection, out objHistoryReadResult, out objDiagnosticInfo);
            ClientBase.ValidateResponse(objHistoryReadResult, objHistoryReadValueIdCollection);
            ClientBase.ValidateDiagnosticInfos(objDiagnosticInfo, objHistoryReadValueIdCollection);
            // The codes match the dictionary's enumeration order, not any sorted order of node
            // ids.
            List<uint> ReturnData = new List<uint>();
            foreach (HistoryReadResult ReadResult in objHistoryReadResult)
            {
               ReturnData.Add((uint)ReadResult.StatusCode);
            }
            return ReturnData;

         }
         catch (Exception ex)
         {
            string strError = String.Format("An error occurred when trying to read raw. Exception : {0}", ex);
            if (bIsReadModified)
            {
               strError = String.Format("An error occurred when trying to read modified. Exception : {0}", ex);
            }
            WriteLog(IOL.MessageType.Error, strError);

            throw ex;
         }

      }
      /// <summary>
      /// Asks the server for each node's value at a single requested time. The result format is the
      /// same as for the raw reads.
      /// </summary>
      public List<uint> ReadAtTime(DateTime dateStartDateTime, List<string> lstNodeId, string strSessionName, out HistoryReadResultCollection objHistoryReadResult)
      {
         try
         {
            ReadAtTimeDetails oReadAtTimeDetails = new ReadAtTimeDetails();
            DateTimeCollection ReqTimes = new DateTimeCollection();
            // Only one timestamp is placed in ReqTimes. Each node therefore gets data for just
            // this instant.
            ReqTimes.Add(OpcUaHelper.Ua2netDateTime(ref dateStartDateTime));
            oReadAtTimeDetails.ReqTimes = ReqTimes;

            HistoryReadValueIdCollection objHistoryReadValueIdCollection = new HistoryReadValueIdCollection();
            foreach (string strNode in lstNodeId)
            {
               HistoryReadValueId objHistoryReadValueId = new HistoryReadValueId();
               objHistoryReadValueId.NodeId = NodeId.Parse(strNode);
               objHistoryReadValueIdCollection.Add(objHistoryReadValueId);
            }
            Session objSession = (Session)SessionList[strSessionName];
            objHistoryReadResult = new HistoryReadResultCollection();
            DiagnosticInfoCollection objDiagnosticInfo = new DiagnosticInfoCollection();
            ResponseHeader objResponseHeader = objSession.HistoryRead(null, new ExtensionObject(oReadAtTimeDetails), TimestampsToReturn.Source, false, objHistoryReadValueIdCollection, out objHistoryReadResult, out objDiagnosticInfo);
            ClientBase.ValidateResponse(objHistoryReadResult, objHistoryReadValueIdCollection);
            ClientBase.ValidateDiagnosticInfos(objDiagnosticInfo, objHistoryReadValueIdCollection);
            List<uint> ReturnData = new List<uint>();
            foreach (HistoryReadResult ReadResult in objHistoryReadResult)
            {
               ReturnData.Add((uint)ReadResult.StatusCode);
            }
            return ReturnData;

         }
         catch (Exception ex)
         {
            // Unlike the raw overloads, this message has one fixed wording, because there is no
            // modified flag to choose between.
            string strError = String.Format("An error occurred when trying to read at time. Exception : {0}", ex);
            WriteLog(IOL.MessageType.Error, strError);

            throw ex;
         }
      }

   }
}
