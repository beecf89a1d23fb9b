/*
 * Wraps an OPC UA client session with browse, read and write calls that return status codes as
 * uint instead of throwing. Each public method first looks up a Session by name in SessionList,
 * then builds the service request, calls the session and maps the reply to a status code. Except
 * in ReadValues, failures are logged through WriteLog and turned into the status code carried by a
 * ServiceResultException, or StatusCodes.Bad otherwise. Paged browsing needs a fixed order:
 * BrowseNumberofChildren returns the first batch with a continuation point, and each BrowseNext
 * call consumes that point and replaces it with the next one. When m_browser is set, it supplies
 * the reference type and subtype flag used by both child-browse methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolriTia.Logger.SDK;
using Opc.Ua;
using Opc.Ua.Client;

namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        // Gets the descripion of the specified target node.
        public string GetTargetText(ReferenceDescription objReferenceDescription)
        {
            // The NodeId text is preferred. The display name is used only when the NodeId is null
            // or prints as empty, and null is returned when neither is usable.
            if (objReferenceDescription != null)
            {
                if (objReferenceDescription.NodeId != null)
                {
                    if (string.IsNullOrEmpty(objReferenceDescription.NodeId.ToString()) == false)
                    {
                        return objReferenceDescription.NodeId.ToString();
                    }
                }

                if (objReferenceDescription.DisplayName != null)
                {
                    return objReferenceDescription.DisplayName.Text;
                }
            }

            return null;
        }

        // Browses the children of the specified ReferenceDescription.
        public uint BrowseChildren(ReferenceDescription objReferenceDescription, string strSessionName, out ReferenceDescriptionCollection objReferenceDescriptionCollection)            
        {
            // create the browse request.
            try
            {
                Session objSession;

                // The session lookup runs before any argument check. A lookup or cast failure
                // therefore lands in the catch block and comes back as a status code.
                objSession = (Session)SessionList[strSessionName];                

                if (objReferenceDescription == null)
                {
                    objReferenceDescriptionCollection = null;
                    return StatusCodes.Bad;
                }

                BrowseDescription objBrowseDescription = new BrowseDescription();

                // The reference's expanded id is resolved against this session's namespace table,
                // so its namespace index matches the server being browsed.
                objBrowseDescription.NodeId = ExpandedNodeId.ToNodeId(objReferenceDescription.NodeId, objSession.NamespaceUris);
                objBrowseDescription.BrowseDirection = BrowseDirection.Forward;

                // Without a configured browser, the method falls back to all hierarchical
                // references, subtypes included. This returns the usual child nodes such as folder
                // members and components.
                if (m_browser != null)
                {
                    objBrowseDescription.ReferenceTypeId = m_browser.ReferenceTypeId;
                }
                else
                {
                    objBrowseDescription.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                }

                if (m_browser != null)
                {
                    objBrowseDescription.IncludeSubtypes = m_browser.IncludeSubtypes;
                }
                else
                {
                    objBrowseDescription.IncludeSubtypes = true;
                }

                // A node class mask of 0 asks the server for references to nodes of every class.
                objBrowseDescription.NodeClassMask = 0;
                // Only the fields named here are filled in each returned ReferenceDescription.
                // Callers such as GetTargetText read NodeId and DisplayName from them.
                objBrowseDescription.ResultMask = ((uint)(BrowseResultMask.TypeDefinition | BrowseResultMask.DisplayName | BrowseResultMask.BrowseName | BrowseResultMask.NodeClass | BrowseResultMask.ReferenceTypeId | BrowseResultMask.IsForward));

                BrowseDescriptionCollection objBrowseDescriptionCollection = new BrowseDescriptionCollection();
                objBrowseDescriptionCollection.Add(objBrowseDescription);

                ViewDescription objViewDescription = new ViewDescription();

                // A minimum timestamp and version 0 with no view id browse the whole address space
                // rather than a named view.
                objViewDescription.Timestamp = DateTime.MinValue;
                objViewDescription.ViewVersion = 0;

                // fetch references from the server.
                BrowseResultCollection objBrowseResultCollection = new BrowseResultCollection();
                DiagnosticInfoCollection objOpcDiagnosticInfoCollection = new DiagnosticInfoCollection();

                // Passing 0 as the maximum reference count places no client-side limit on how many
                // references the server returns per node.
                ResponseHeader objResponseHeader = objSession.Browse(
                    null,
                    objViewDescription,                    
                    0,
                    objBrowseDescriptionCollection,
                    out objBrowseResultCollection,
                    out objOpcDiagnosticInfoCollection);

                if (objBrowseResultCollection == null)
                {
                    objReferenceDescriptionCollection = null;
                    return StatusCodes.Bad;
                }

                // Exactly one browse description was sent, so any result count other than one is
                // reported as Bad. Otherwise the single result's own bad code is passed back.
                if (objBrowseResultCollection.Count != 1 || StatusCode.IsBad(objBrowseResultCollection[0].StatusCode))
                {
                    objReferenceDescriptionCollection = null;
                    return objBrowseResultCollection.Count != 1 ? StatusCodes.Bad : (uint)objBrowseResultCollection[0].StatusCode;
                }

                // process results.
                objReferenceDescriptionCollection = objBrowseResultCollection[0].References;
                // Non-bad codes, including uncertain ones, reach the caller together with the
                // references.
                return (uint)objBrowseResultCollection[0].StatusCode;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format("Failed to browse the children. Exception : {0}", ex);

                WriteLog(MessageType.Error, strErrorMessage);

                objReferenceDescriptionCollection = null;

                // A service fault keeps the server's specific code, such as an invalid node id,
                // instead of the generic Bad.
                if (ex is ServiceResultException)
                {
                    return ((ServiceResultException)ex).StatusCode;
                }

                return StatusCodes.Bad;                
            }            
        }

        // Browses the childrenwith given data points
        public uint BrowseNumberofChildren(ReferenceDescription objReferenceDescription, string strSessionName, uint maxRequestedItems, out ReferenceDescriptionCollection objReferenceDescriptionCollection, out byte[] yArrContinuationPoint)
        {
            // create the browse request.
            try
            {
                Session objSession;

                // This method builds the same request as BrowseChildren. The only differences are
                // the caller-chosen reference limit and the continuation point it hands back.
                objSession = (Session)SessionList[strSessionName];

                if (objReferenceDescription == null)
                {
                    objReferenceDescriptionCollection = null;
                    yArrContinuationPoint = null;
                    return StatusCodes.Bad;
                }

                BrowseDescription objBrowseDescription = new BrowseDescription();

                objBrowseDescription.NodeId = ExpandedNodeId.ToNodeId(objReferenceDescription.NodeId, objSession.NamespaceUris);
                objBrowseDescription.BrowseDirection = BrowseDirection.Forward;

                if (m_browser != null)
                {
                    objBrowseDescription.ReferenceTypeId = m_browser.ReferenceTypeId;
                }
                else
                {
                    objBrowseDescription.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                }

                if (m_browser != null)
                {
                    objBrowseDescription.IncludeSubtypes = m_browser.IncludeSubtypes;
                }
                else
                {
                    objBrowseDescription.IncludeSubtypes = true;
                }

                objBrowseDescription.NodeClassMask = 0;
                objBrowseDescription.ResultMask = ((uint)(BrowseResultMask.TypeDefinition | BrowseResultMask.DisplayName | BrowseResultMask.BrowseName | BrowseResultMask.NodeClass | BrowseResultMask.ReferenceTypeId | BrowseResultMask.IsForward));

                BrowseDescriptionCollection objBrowseDescriptionCollection = new BrowseDescriptionCollection();
                objBrowseDescriptionCollection.Add(objBrowseDescription);

                ViewDescription objViewDescription = new ViewDescription();

                objViewDescription.Timestamp = DateTime.MinValue;
                objViewDescription.ViewVersion = 0;

                // fetch references from the server.
                BrowseResultCollection objBrowseResultCollection = new BrowseResultCollection();
                DiagnosticInfoCollection objOpcDiagnosticInfoCollection = new DiagnosticInfoCollection();

                ResponseHeader objResponseHeader = objSession.Browse(
                    null,
                    objViewDescription,
                    maxRequestedItems,
                    objBrowseDescriptionCollection,
                    out objBrowseResultCollection,
                    out objOpcDiagnosticInfoCollection);

                if (objBrowseResultCollection == null)
                {
                    objReferenceDescriptionCollection = null;
                    yArrContinuationPoint = null;
                    return StatusCodes.Bad;
                }

                if (objBrowseResultCollection.Count != 1 || StatusCode.IsBad(objBrowseResultCollection[0].StatusCode))
                {
                    objReferenceDescriptionCollection = null;
                    yArrContinuationPoint = null;
                    return objBrowseResultCollection.Count != 1 ? StatusCodes.Bad : (uint)objBrowseResultCollection[0].StatusCode;
                }

                // process results.
                objReferenceDescriptionCollection = objBrowseResultCollection[0].References;
                // A null or empty continuation point means the server has no more references.
                // Otherwise the point must be passed to BrowseNext to get the following batch.
                yArrContinuationPoint = objBrowseResultCollection[0].ContinuationPoint;
                return (uint)objBrowseResultCollection[0].StatusCode;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format("Failed to browse the children. Exception : {0}", ex);

                WriteLog(MessageType.Error, strErrorMessage);

                objReferenceDescriptionCollection = null;
                yArrContinuationPoint = null;

                if (ex is ServiceResultException)
                {
                    return ((ServiceResultException)ex).StatusCode;
                }

                return StatusCodes.Bad;
            }
        }

        // Browses next children
        public uint BrowseNext(string strSessionName, ref byte[] yArrContinuationPoint, out ReferenceDescriptionCollection objReferenceDescriptionCollection)
        {
            // create the browse request.
            try
            {
                Session objSession;

                ReferenceDescriptionCollection objReferenceDescriptionCollectionChild;
                
                objSession = (Session)SessionList[strSessionName];

                // The out value is cleared first so it has a value if the call below throws.
                // Passing false for release asks for the next batch rather than discarding the
                // server-side point. The same ref variable supplies the old point and receives the
                // new one, so repeated calls walk through the pages.
                objReferenceDescriptionCollection = null;
                // continue browse.

                objSession.BrowseNext(
                    null, 
                    false, 
                    yArrContinuationPoint, 
                    out yArrContinuationPoint, 
                out objReferenceDescriptionCollectionChild);

                WriteLog(MessageType.Inform, "Browse next succeeded");
                
                objReferenceDescriptionCollection = objReferenceDescriptionCollectionChild;

                // 0 is StatusCodes.Good. Failures never reach this line, because the session call
                // throws and the catch block returns the fault's code.
                return 0;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format("Failed to browse the children. Exception : {0}", ex);

                WriteLog(MessageType.Error, strErrorMessage);

                objReferenceDescriptionCollection = null;

                if (ex is ServiceResultException)
                {
                    return ((ServiceResultException)ex).StatusCode;
                }

                return StatusCodes.Bad;
            }            
        }

        // Read method
        public uint ReadValue(string strSessionName, string strNodeId, out DataValue objDataValue)
        {
            try
            {
                Session objSession;

                objSession = (Session)SessionList[strSessionName];
                
                DataValue objDataValueIn;

                // The out parameter is assigned before the call so it stays defined if the read
                // throws.
                objDataValue = null;
                
                // The string id is converted to a NodeId by implicit parsing, for example
                // "ns=2;s=Tag1". The returned code is the read's own status, which can be bad
                // without an exception.
                StatusCode objStatusCode = objSession.ReadValue(strNodeId, out objDataValueIn);

                objDataValue = objDataValueIn;

                return (uint)objStatusCode;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format("An error occurred when trying to read the item value. Exception : {0}", ex);

                WriteLog(MessageType.Error, strErrorMessage);

                objDataValue = null;

                if (ex is ServiceResultException)
                {
                    return ((ServiceResultException)ex).StatusCode;
                }

                return StatusCodes.Bad;
            }            
        }

        // Read Discrete to get multiple data points.
        public List<uint> ReadValues(string strSessionName, List<string> lstNodeId, out List<DataValue> lstDataValue)
        {
            try
            {
                Session objSession;

                objSession = (Session)SessionList[strSessionName];
                
                List<NodeId> lstOpcUaNodeId = new List<NodeId>(); 

                foreach(string strNode in lstNodeId)
                {
                    // Each string is parsed into a NodeId by implicit conversion. A malformed id
                    // throws and ends the whole batch.
                    lstOpcUaNodeId.Add(strNode);
                }

                DataValueCollection objDataValueCollectionOut;

                List<ServiceResult> objServiceResultOut;

                // The data values and service results come back in the same order as the requested
                // ids. The two output lists are therefore parallel by index.
                objSession.ReadValues(lstOpcUaNodeId, out objDataValueCollectionOut, out objServiceResultOut);

                lstDataValue = objDataValueCollectionOut.ToList();

                List<uint> lstOpcStatusCode = new List<uint>();

                foreach (ServiceResult objServiceResult in objServiceResultOut)
                {
                    // Each per-node result is flattened to its numeric code, so status i belongs
                    // to lstDataValue[i].
                    lstOpcStatusCode.Add((uint)objServiceResult.StatusCode);
                }

                return lstOpcStatusCode;
            }
            catch (Exception exception)
            {
                WriteLog(MessageType.Error, "An error occurred when trying to read the item values. Exception: " + exception);
                // Unlike the single-value methods, this one logs and rethrows instead of returning
                // a status code, so callers must catch.
                throw exception;
            }
        }

        /// <summary>
        /// Writes one Value attribute. The supplied value is first converted to the data type and
        /// value rank the node currently holds, so the server receives a matching type.
        /// </summary>
        public uint WriteValueW(string strSessionName, string strNodeId, DataValue dataValue)
        {
            Session objSession;

            try
            {
                objSession = (Session)SessionList[strSessionName];
                
                WriteValueCollection objWriteValueCollectionIn = new WriteValueCollection();

                WriteValue objWriteValue = new WriteValue();

                objWriteValue.NodeId = strNodeId;

                objWriteValue.AttributeId = Attributes.Value;

                objWriteValue.Value = new DataValue();

                StatusCode objStatusCode = new StatusCode();
                object objValue = new object();

                try
                {
                    // The node is read to get its current status, and read again to get the
                    // wrapped value whose type information drives the conversion.
                    objStatusCode = objSession.ReadValue(strNodeId).StatusCode;

                    Variant objVariant = objSession.ReadValue(strNodeId).WrappedValue;

                    TypeInfo objTypeInfo = objVariant.TypeInfo;

                    // The current value's built-in type id is mapped through the session's type
                    // tree to the BuiltInType used for the conversion target.
                    BuiltInType objBuiltInType = TypeInfo.GetBuiltInType(new NodeId((uint)objTypeInfo.BuiltInType), objSession.TypeTree);

                    // The caller's value is converted to that type. For example, a Double 3.0 sent
                    // to a node holding an Int32 becomes Int32 3, and a value that cannot be
                    // converted throws.
                    objValue = TypeInfo.Cast(dataValue.WrappedValue, new TypeInfo(objBuiltInType, objTypeInfo.ValueRank));
                }
                catch (Exception ex)
                {
                    // A read or conversion failure aborts the write. The status is logged only
                    // when the first read had already returned a bad code.
                    if (StatusCode.IsBad(objStatusCode))
                    {
                        WriteLog(MessageType.Error, "NodeId:" + strNodeId + " ,StatusCode:" + objStatusCode);
                    }                                      

                    return ex is ServiceResultException ? ((ServiceResultException)ex).StatusCode : StatusCodes.Bad;
                }

                // The caller's DataValue is changed in place, with its value replaced by the
                // converted one.
                dataValue.Value = objValue;

                // A bad status from the earlier read is copied onto the value being written.
                if (StatusCode.IsBad(objStatusCode))
                {
                    dataValue.StatusCode = objStatusCode;
                }

                objWriteValue.Value = dataValue;

                objWriteValueCollectionIn.Add(objWriteValue);

                StatusCodeCollection objStatusCodeCollection = new StatusCodeCollection();

                DiagnosticInfoCollection objDiagnosticInfoCollection = new DiagnosticInfoCollection();

                objSession.Write(null, objWriteValueCollectionIn, out objStatusCodeCollection, out objDiagnosticInfoCollection);

                // These checks throw when the result or diagnostics count does not match the
                // single write sent. The outer catch then turns that into a status code.
                ClientBase.ValidateResponse(objStatusCodeCollection, objWriteValueCollectionIn);

                ClientBase.ValidateDiagnosticInfos(objDiagnosticInfoCollection, objWriteValueCollectionIn);

                // Both outcomes are logged, but the caller learns the result only from the
                // returned code.
                if (StatusCode.IsGood(objStatusCodeCollection[0]))
                {
                    WriteLog(MessageType.Inform, "Write operation of the variable [" + strNodeId + "] succeeded.");
                }
                else
                {
                    var strErrorMessage = string.Format("An error occurred when trying to write a value. Exception : {0}", objStatusCodeCollection[0]);
                    WriteLog(MessageType.Error, strErrorMessage);
                }

                // The status of the one write request is returned as a uint.
                return (uint)objStatusCodeCollection[0];
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format("An error occurred when trying to write a value. Exception : {0}", ex);

                WriteLog(MessageType.Error, strErrorMessage);

                if (ex is ServiceResultException)
                {
                    return ((ServiceResultException)ex).StatusCode;
                }

                return StatusCodes.Bad;                
            }             
        }
    }
}
