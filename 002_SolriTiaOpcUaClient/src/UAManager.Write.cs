/*
 * Writes caller values to the Value attribute of OPC UA nodes through a session looked up by name
 * in SessionList. Before each write, the node's current value, or failing that its DataType, is
 * read to find the expected built-in type. The caller's value is then converted with
 * Convert.ChangeType, so the server receives that type. WriteValueT and WriteValue each send a
 * single node and turn any exception into a status code returned as a uint, while WriteValues
 * sends all nodes in one Write request and rethrows failures. GetSubscription searches the
 * subscriptions kept per session, and ConvertReturnStatusCode gives the uint form that the
 * single-node writes return.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Opc.Ua;
using Opc.Ua.Client;

using SolriTia.Logger.SDK;

namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        /// <summary>
        /// Write a value to OPC UA server.
        /// </summary>
        /// <param name="strSessionName">The session name.</param>
        /// <param name="strNodeId">The Node Id of the node.</param>
        /// <param name="dataValue">The data value.</param>
        /// <returns>An unsigned int that contains the integer representation of the result</returns>
        public uint WriteValueT(String strSessionName, String strNodeId, DataValue dataValue)
        {
            // Any exception below, whether from the session lookup, the read or the write call,
            // ends in the outer catch, which returns the exception's status code or Bad.
            try
            {
                // The flag check only writes a log entry, and the method carries on to the write
                // in either case.
                if (!bExpired)
                {
                    WriteLog(MessageType.Error, "The runtime demo expired. Feel free to run the application again for a new runtime demo period.");
                }
                /* Write the values to the server, returning the result for each operation.*/
                Session session = (Session)SessionList[strSessionName];
                // This is a one-element collection, and the server answers with one status per
                // element, so results[0] further down belongs to this node.
                WriteValueCollection nodesToWrite = new WriteValueCollection();
                WriteValue nodeToWrite = new WriteValue();
                nodeToWrite.NodeId = new NodeId(strNodeId);
                nodeToWrite.AttributeId = Attributes.Value;
                // A null IndexRange writes the whole value rather than a slice of an array.
                nodeToWrite.IndexRange = null;
                object VarWithValue = null;
                // default(StatusCode) has code 0, which is Good, and it stays so unless the read
                // below replaces it.
                StatusCode currentStatus = default(StatusCode);
                // Any failure in reading or converting is logged and returned before any write is
                // sent.
                try
                {
                    // The status of the node's current value is kept to decide later whether the
                    // caller's status gets replaced.
                    currentStatus = session.ReadValue(new NodeId(strNodeId)).StatusCode;
                    TypeInfo expectedType = session.ReadValue(new NodeId(strNodeId)).WrappedValue.TypeInfo;
                    // The current value's built-in type number is wrapped as a NodeId and resolved
                    // through the session type tree back to a built-in type; for example, Double
                    // is 11, so i=11 resolves to Double.
                    BuiltInType ExpectedType = TypeInfo.GetBuiltInType(new NodeId((uint)expectedType.BuiltInType), session.TypeTree);
                    // The .NET target type follows both the built-in type and the value rank; a
                    // scalar Double current value gives System.Double, so a caller's Int32 5 is
                    // sent as 5.0.
                    VarWithValue = Convert.ChangeType(dataValue.Value, TypeInfo.GetSystemType(ExpectedType, expectedType.ValueRank));
                }
                catch (Exception ex)
                {
                    WriteLog(MessageType.Error, "An error occurred when trying to write a value. Exception : " + ex.Message);
                    // Exceptions that are not ServiceResultException, such as an
                    // InvalidCastException from the conversion, become StatusCodes.Bad
                    // (0x80000000).
                    return ex is ServiceResultException ? ((ServiceResultException)ex).StatusCode : StatusCodes.Bad;
                }
                // A fresh DataValue is built, so only the converted value and a status are sent,
                // and the caller's timestamps are not copied.
                DataValue value = new DataValue();
                value.Value = VarWithValue;
                value.StatusCode = dataValue.StatusCode;
                // When the node currently reports a Bad status, that status is written in place of
                // the caller's; a Good or Uncertain current status leaves the caller's status
                // unchanged.
                if (StatusCode.IsBad(currentStatus))
                {
                    value.StatusCode = currentStatus;
                }
                nodeToWrite.Value = value;
                nodesToWrite.Add(nodeToWrite);

                /* Writes a value */
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;
                ResponseHeader responseHeader = session.Write(null, nodesToWrite, out results, out diagnosticInfos);

                /* Validate the result.*/
                Session.ValidateResponse(results, nodesToWrite);
                // These checks and the one just above raise an exception when the results or
                // diagnostics do not line up with the request, and the outer catch turns that
                // exception into a status code.
                Session.ValidateDiagnosticInfos(diagnosticInfos, nodesToWrite);
                // Only success is logged here, and a non-Good result is returned without a log
                // entry.
                if (StatusCode.IsGood(results[0]))
                {
                    WriteLog(MessageType.Inform, "Write operation of the variable [" + strNodeId + "] succeeded.");
                }
                // The uint returned is the raw status code, for example 0 for Good.
                return ConvertReturnStatusCode(results[0]);
            }
            catch (Exception e)
            {
                string strLogMessage = "An error occurred when trying to write a value. Exception : " + e.Message;
                WriteLog(MessageType.Error, strLogMessage);
                // A ServiceResultException carries the service's own status code, which is
                // returned in place of the generic Bad.
                if (e as ServiceResultException != null)
                {
                    return ((ServiceResultException)e).StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }

        /// <summary>
        /// Write a value to OPC UA server.
        /// </summary>
        /// <param name="strSessionName">The session name.</param>
        /// <param name="strNodeId">The Node Id of the node.</param>
        /// <param name="dataValue">The data value.</param>
        /// <returns>An unsigned int that contains the integer representation of the result</returns>
        public uint WriteValue(String strSessionName, String strNodeId, DataValue dataValue)
        {
            // The flow matches WriteValueT, except that the type can also come from the node's
            // DataType and the caller's own DataValue is sent with its status and timestamps.
            try
            {
                /* Write the values to the server, returning the result for each operation.*/
                Session session = (Session)SessionList[strSessionName];
                WriteValueCollection nodesToWrite = new WriteValueCollection();
                WriteValue nodeToWrite = new WriteValue();
                nodeToWrite.NodeId = new NodeId(strNodeId);
                nodeToWrite.AttributeId = Attributes.Value;
                nodeToWrite.IndexRange = null;
                object VarWithValue = null;
                #region Read current value

                try
                {
                    TypeInfo expectedType = null;
                    try
                    {
                        expectedType = session.ReadValue(new NodeId(strNodeId)).WrappedValue.TypeInfo;

                        // The type is null when the current value carries no type information, and
                        // the node's DataType is used instead.
                        if (expectedType != null)
                        {
                            BuiltInType ExpectedType = TypeInfo.GetBuiltInType(new NodeId((uint)expectedType.BuiltInType), session.TypeTree);
                            VarWithValue = Convert.ChangeType(dataValue.Value, TypeInfo.GetSystemType(ExpectedType, expectedType.ValueRank));
                        }
                        else
                        {
                            // The as-cast yields null for a node that is not a VariableNode, so
                            // reading DataType then throws, and the catch below returns Bad.
                            VariableNode node = session.ReadNode(new NodeId(strNodeId)) as VariableNode;
                            // When the current value carries no type, the node's DataType is
                            // resolved through the session's type tree to its built-in type; for
                            // example, a DataType of i=6 gives Int32.
                            BuiltInType type = TypeInfo.GetBuiltInType(node.DataType, session.TypeTree);
                            // A value rank of -1 asks for a scalar .NET type whatever the node's
                            // actual rank.
                            VarWithValue = Convert.ChangeType(dataValue.Value, TypeInfo.GetSystemType(type, -1));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the read or the conversion ends the call here, before
                        // anything is written.
                        WriteLog(MessageType.Error, "An error occurred when trying to write a value. The item has bad quality and cannot accept write operations.");
                        return ex is ServiceResultException ? ((ServiceResultException)ex).StatusCode : StatusCodes.Bad;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(MessageType.Error, "An error occurred when trying to write a value. Exception :" + ex);
                }
                #endregion
                #region Prepare value to write
                // This overwrites Value on the caller's own DataValue object, so the caller sees
                // the converted value after the call.
                dataValue.Value = VarWithValue;
                nodeToWrite.Value = dataValue;
                #endregion

                nodesToWrite.Add(nodeToWrite);

                /* Writes a value */
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                ResponseHeader responseHeader = session.Write(null,
                    nodesToWrite,
                    out results,
                    out diagnosticInfos);

                /* Validate the result.*/
                Session.ValidateResponse(results, nodesToWrite);
                Session.ValidateDiagnosticInfos(diagnosticInfos, nodesToWrite);

                if (StatusCode.IsGood(results[0]))
                {
                    WriteLog(MessageType.Inform, "Write operation of the variable [" + strNodeId + "] succeeded.");
                }
                else
                {
                    // Unlike WriteValueT, a non-Good result is logged together with the status
                    // text.
                    string strLogMessage = string.Format("An error occurred when trying to write a value. Exception : {0}", results[0]);
                    WriteLog(MessageType.Error, strLogMessage);
                }
                return ConvertReturnStatusCode(results[0]);
            }
            catch (Exception e)
            {
                String strLogMessage = string.Format("An error occurred when trying to write a value. Exception : {0}", e.Message);
                WriteLog(MessageType.Error, strLogMessage);
                if (e as ServiceResultException != null)
                {
                    return ((ServiceResultException)e).StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
        }
                
        /// <summary>
        /// Write values in OPC UA server.
        /// </summary>
        /// <param name="strSessionName">The session name</param>
        /// <param name="lstNodeId">The list of node Ids of the item to read.</param>
        /// <param name="lstValueToWrite">The list of values to write.</param>
        /// <returns>A list of unsigned ints.</returns>
        public List<uint> WriteValues(String strSessionName, List<String> lstNodeId, List<DataValue> lstValueToWrite)
        {
            // All nodes go in one Write request; request-level failures are logged and then
            // rethrown instead of being returned as codes.
            try
            {
                /* Write the values to the server, returning the result for each operation.*/
                Session session = (Session)SessionList[strSessionName];
                WriteValueCollection nodesToWrite = new WriteValueCollection();

                #region compose nodes to write
                // The loop runs over lstNodeId, so lstValueToWrite needs at least as many entries;
                // with 3 ids and 2 values, reading lstValueToWrite[2] for its status throws, and
                // that ends the whole call through the outer catch.
                for (int i = 0; i < lstNodeId.Count; i++)
                {
                    WriteValue nodeToWrite = new WriteValue();
                    nodeToWrite.NodeId = new NodeId(lstNodeId[i]);
                    nodeToWrite.AttributeId = Attributes.Value;
                    nodeToWrite.IndexRange = null;
                    //Read current value
                    object VarWithValue = null;

                    try
                    {
                        TypeInfo expectedType = null;
                        try
                        {
                            // A failed read is swallowed so that the DataType fallback below still
                            // gets a chance to supply the type.
                            expectedType = session.ReadValue(new NodeId(lstNodeId[i])).WrappedValue.TypeInfo;
                        }
                        catch (Exception)
                        {//ignore
                        }

                        if (expectedType != null)
                        {
                            BuiltInType ExpectedType = TypeInfo.GetBuiltInType(new NodeId((uint)expectedType.BuiltInType), session.TypeTree);
                            VarWithValue = Convert.ChangeType(lstValueToWrite[i].Value, TypeInfo.GetSystemType(ExpectedType, expectedType.ValueRank));
                        }
                        else
                        {
                            VariableNode node = session.ReadNode(new NodeId(lstNodeId[i])) as VariableNode;
                            BuiltInType type = TypeInfo.GetBuiltInType(node.DataType, session.TypeTree);
                            VarWithValue = Convert.ChangeType(lstValueToWrite[i].Value, TypeInfo.GetSystemType(type, -1));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here only logs; VarWithValue stays null and the node is still
                        // added, so results[i] keeps matching lstNodeId[i].
                        WriteLog(MessageType.Error, "WriteValues :: The following error occurred while trying to read the value : " + ex.Message);
                    }

                    //prepare value to write
                    DataValue value = new DataValue();
                    value.Value = VarWithValue;
                    value.StatusCode = lstValueToWrite[i].StatusCode;
                    // The caller's status and timestamps are copied onto a fresh DataValue, which
                    // leaves the caller's objects unmodified.
                    value.SourceTimestamp = lstValueToWrite[i].SourceTimestamp;
                    value.ServerTimestamp = lstValueToWrite[i].ServerTimestamp;
                    value.SourcePicoseconds = lstValueToWrite[i].SourcePicoseconds;
                    nodeToWrite.Value = value;

                    nodesToWrite.Add(nodeToWrite);
                }
                #endregion

                #region write nodes
                /* Writes a value */
                StatusCodeCollection results = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                ResponseHeader responseHeader = session.Write(null,
                    nodesToWrite,
                    out results,
                    out diagnosticInfos);

                //Validate the result.
                Session.ValidateResponse(results, nodesToWrite);
                Session.ValidateDiagnosticInfos(diagnosticInfos, nodesToWrite);
                #endregion

                #region convert result

                List<uint> nResults = new List<uint>();
                // Each StatusCode becomes its raw uint in request order, for example Good becomes
                // 0.
                foreach (StatusCode resultCode in results)
                {
                    nResults.Add(resultCode.Code);
                }

                #endregion

                return nResults;
            }
            catch (Exception e)
            {
                WriteLog(MessageType.Error, "The following error occurred while trying to writes values : " + e.Message);
                // Unlike the single-node methods, the exception reaches the caller instead of a
                // status code.
                throw e;
            }
        }


        /// <summary>
        /// Get subscription from list of subscriptions.
        /// </summary>
        /// <param name="strSessionName">The name of the session which is associated with the subscription.</param>
        /// <param name="strSubscriptionName">The name of the subscription.</param>
        /// <returns>Opc Ua Subscription.</returns>
        public Subscription GetSubscription(String strSessionName, String strSubscriptionName)
        {
            try
            {
                // The entry for the session is a sequence of dictionaries searched in order, and
                // the first one holding the name wins.
                foreach (Dictionary<String, Subscription> list in SubscriptionList[strSessionName])
                {
                    if (list.ContainsKey(strSubscriptionName))
                        return list[strSubscriptionName];
                }
                // Null means that none of the session's dictionaries holds the name.
                return null;
            }
            catch (Exception e)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to get the subscription. Exception: " + e.Message);
                // Any exception, for example a failed session lookup, is logged and reported as
                // null, just as a name that is not found would be.
                return null;
            }
        }

        /// <summary>
        /// The status code as the uint the write methods return.
        /// </summary>
        private uint ConvertReturnStatusCode(StatusCode statusCode)
        {
            // Code is the full 32-bit status whose top bits give the severity, for example 0 for
            // Good and 0x80000000 for Bad.
            return statusCode.Code;
        }

    } // End UAManager class
} // End namespace
