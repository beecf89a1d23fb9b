/*
 * Handles keep-alive notifications for named OPC UA sessions and calls server methods on them. The
 * keep-alive handler compares each notification's server state with the state last stored on the
 * session. It reports changes through the iCloseSession callback under m_lock and puts a newer
 * session object into SessionList when the server runs again. On a bad status it either closes the
 * session or starts a SessionReconnectHandler. CallMethod and FetchArgumentForMethod both find the
 * session by name in SessionList; the first lets MethodCalled subscribers veto a call before
 * sending it, the second reads a method's argument property to describe its parameters, and both
 * log failures through WriteLog instead of throwing.
 */
using SolriTia.Logger.SDK;
using Opc.Ua;
using Opc.Ua.Client;
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;


namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        #region Private Functions
        /// <summary>
        /// Runs for each keep-alive of a session. Example: the stored and event sessions are the
        /// same object and the state changes with a bad status. The first block records the new
        /// state and calls iCloseSession, and the second block is then skipped because the states
        /// now match. The bad status then starts a reconnect when m_reconnectPeriod is positive and
        /// no handler exists yet.
        /// </summary>
        void Session_KeepAlive(Session session, KeepAliveEventArgs e)
        {
            // Resolve the stored instance for this session name; it may differ from the event's
            // session after a reconnect.
            m_session = null;
            if (session != null)
            {
                m_session = SessionList[session.SessionName] as Session;
            }
            try
            {
                // A state change is recorded here only when the status is not good, so this
                // callback reports losing the server; a change with a good status falls through to
                // the next check.
                if (session.LastStatus != e.CurrentState)
                {
                    if (ServiceResult.IsNotGood(e.Status))
                    {
                        session.LastStatus = e.CurrentState;
                        if (iCloseSession != null)
                        {
                            lock (m_lock)
                            {
                                iCloseSession(m_session);
                            }
                        }
                    }
                }

                // Checks against the stored session's state. When the server reports Running again
                // and the event comes from a different session object than the stored one, that
                // object replaces the entry in SessionList so later lookups by name find it.
                if (m_session.LastStatus != e.CurrentState)
                {
                    if (e.CurrentState == ServerState.Running)
                    {
                        if (m_session != session)
                        {
                            SessionList[session.SessionName] = session;
                            m_session = session;
                        }
                        session.LastStatus = e.CurrentState;
                        if (iCloseSession != null)
                        {
                            lock (m_lock)
                            {
                                iCloseSession(m_session);
                            }
                        }
                    }
                }

                // Past this point only the session held in SessionList is acted on; keep-alives
                // from any other session object end here.
                if (!ReferenceEquals(session, m_session))
                {
                    return;

                }

                if (ServiceResult.IsNotGood(e.Status))
                {
                    // A reconnect period of zero or less turns reconnection off, so a bad status
                    // simply closes the session.
                    if (m_reconnectPeriod <= 0)
                    {
                        session.Close();
                        return;
                    }
                    // A non-null handler means a reconnect was already started, so further bad
                    // keep-alives start no second one; Server_ReconnectComplete receives the
                    // outcome.
                    if (m_reconnectHandler == null)
                    {
                        if (m_ReconnectStarting != null)
                        {
                            m_ReconnectStarting(this, e);
                        }
                        m_reconnectHandler = new SessionReconnectHandler();
                        // The reconnect period is in milliseconds, as the handler takes it.
                        m_reconnectHandler.BeginReconnect(m_session, m_reconnectPeriod, new EventHandler(Server_ReconnectComplete));
                    }
                    return;
                }

                // Raised only for a good status from the stored session.
                if (m_KeepAliveComplete != null)
                {
                    m_KeepAliveComplete(this, e);
                }

            }
            catch (Exception ex)
            {
                throw ex;
              
            }
               
        }
        #endregion


        #region public Function
        /// <summary>
        /// Wraps the m_MethodCalled delegate that CallMethod raises before each call.
        /// </summary>
        public event MethodCalledEventHandler MethodCalled
        {
            add
            {
                m_MethodCalled += value;
            }
            remove
            {
                m_MethodCalled -= value;
            }
        }

        /// <summary>
        /// Returns a status code rather than throwing. Checks run in order: the method reference
        /// must exist and be of NodeClass Method, and its parent reference must exist. A missing
        /// reference returns 0x805C0000 and a wrong node class returns BadMethodInvalid.
        /// </summary>
        public uint CallMethod(string strSessionName, ReferenceDescription methodReference, ReferenceDescription methodParentReference, object[] objValues, out VariantCollection outputArguments)
        {
            try
            {
                Session session = SessionList[strSessionName] as Session;

                if (methodReference == null)
                {
                    outputArguments = null;
                    return 0x805C0000u;
                }

                if (methodReference.NodeClass != NodeClass.Method)
                {
                    outputArguments = null;
                    return StatusCodes.BadMethodInvalid;
                }

                if (methodParentReference == null)
                {
                    outputArguments = null;
                    return 0x805C0000u;
                }

                NodeId methodId = (NodeId)methodReference.NodeId;
                NodeId objectId = (NodeId)methodParentReference.NodeId;
                if (m_MethodCalled != null)
                {
                    MethodCalledEventArgs arg = new MethodCalledEventArgs(session, objectId, methodId);
                    m_MethodCalled(this, arg);
                    // A subscriber can cancel the call by setting Handled, giving the same status
                    // as a missing reference.
                    if (arg.Handled)
                    {
                        outputArguments = null;
                        return 0x805C0000u;
                    }
                }

                // Update turns objValues into the VariantCollection sent as input arguments, given
                // the session and method id.
                VariantCollection ioInputArguments = Update(session, methodId, objValues);

                CallMethodRequest request = new CallMethodRequest();
                request.ObjectId = objectId;
                request.MethodId = methodId;
                request.InputArguments = ioInputArguments;

                CallMethodRequestCollection requests = new CallMethodRequestCollection();
                requests.Add(request);

                CallMethodResultCollection results;
                DiagnosticInfoCollection diagnosticInfos;

                // Only one request is sent, so the result for it is at index 0; the request header
                // is passed as null.
                ResponseHeader responseHeader = session.Call(
                    null,
                    requests,
                    out results,
                    out diagnosticInfos);


                // Any bad result is returned as the generic Bad, not the server's specific code,
                // and no output arguments are passed back.
                if (StatusCode.IsBad(results[0].StatusCode))
                {
                    outputArguments = null;
                    return StatusCodes.Bad;
                }
                outputArguments = results[0].OutputArguments;
                return StatusCodes.Good;
            }
            catch (Exception ex)
            {
                // Any exception is logged as an error and reported as Bad with null outputs, so
                // callers never see it thrown.
                outputArguments = null;
                string strError = "Call Method failed. Exception:" + ex.ToString();
                WriteLog(MessageType.Error, strError);
                return StatusCodes.Bad;
            }

        }

        /// <summary>
        /// Describes the input or output arguments of a method node as three parallel arrays of
        /// type text, description and name. All three stay null when the node isn't found through
        /// the session's NodeCache, when it has no matching argument property, or when the
        /// property's value isn't an ExtensionObject array; the catch also nulls them.
        /// </summary>
        public void FetchArgumentForMethod(string sessionName, string methodId, bool bInput, out object[] dataypes, out object[] names, out object[] desc)
        {

            try
            {

                names = null;
                desc = null;
                dataypes = null;



                Session session = SessionList[sessionName] as Session;


                NodeId node = new NodeId(methodId);

                Node iNode = session.NodeCache.Find(node) as Node;
                if (iNode == null)
                {
                    return;
                }

                QualifiedName name = new QualifiedName();

                if (bInput)
                {
                    name = new QualifiedName("InputArguments");
                }
                else
                {
                    name = new QualifiedName("OutputArguments");
                }

                // Follows a forward HasProperty reference, subtypes included, to the property
                // named InputArguments or OutputArguments as bInput selects.
                VariableNode variable = session.NodeCache.Find(node, ReferenceTypeIds.HasProperty, false, true, name) as VariableNode;

                if (variable == null)
                    return;

                Argument[] arguments = new Argument[0];
                ExtensionObject[] extensionObject = session.ReadValue(variable.NodeId).Value as ExtensionObject[];
                if (extensionObject != null)
                {
                    arguments = new Argument[extensionObject.Length];

                    names = new Object[extensionObject.Length];
                    desc = new Object[extensionObject.Length];
                    dataypes = new Object[extensionObject.Length];


                    for (int ii = 0; ii < extensionObject.Length; ii++)
                    {
                        Argument argument = extensionObject[ii].Body as Argument;
                        INode iNodeVariable = session.NodeCache.Find(argument.DataType);
                        string strDataType = string.Empty;

                        // Uses the data type node's text when the cache finds it, otherwise the
                        // text of the NodeId itself.
                        if (iNodeVariable != null)
                        {
                            strDataType = (string.Format("{0}", iNodeVariable));
                        }
                        else
                        {
                            strDataType = string.Format("{0}", argument.DataType);
                        }


                        // A ValueRank of zero or more marks an array, so the type text gains
                        // brackets: a ValueRank of 1 on a type shown as Int32 gives Int32[], while
                        // -1 keeps Int32.
                        if (argument.ValueRank >= 0)
                        {
                            strDataType = strDataType + "[]";
                        }

                        // An argument without a value gets a default from the session's type tree
                        // for its data type and rank.
                        if (argument.Value == null)
                        {
                            argument.Value = TypeInfo.GetDefaultValue(argument.DataType, argument.ValueRank, session.TypeTree);

                            if (argument.Value == null)
                            {

                                Type typeArguement = session.MessageContext.Factory.GetSystemType(argument.DataType);

                                if (typeArguement == typeof(Enum))
                                {
                                    if (argument.ValueRank == -1)
                                    {
                                        argument.Value = new ExtensionObject(Activator.CreateInstance(typeArguement));
                                    }
                                    else
                                    {
                                        argument.Value = new ExtensionObject[0];
                                    }
                                }
                            }


                        }
                        dataypes[ii] = strDataType;
                        desc[ii] = argument.Description;
                        names[ii] = argument.Name;
                        arguments[ii] = argument;
                    }


                }


            }
            catch (Exception ex)
            {
                string strError = "FetchInputArgumentForMethod failed. Exception:" + ex.ToString();
                WriteLog(MessageType.Error, strError);
                names = null;
                desc = null;
                dataypes = null;
            }
        }
        #endregion
    }
}
