/*
 * Opens, closes and browses OPC UA client sessions for a UAManager instance. CreateSession selects
 * an endpoint for the server settings and builds a user-name, certificate-file or anonymous
 * identity, adding a matching token policy to the endpoint if it lacks one. It then opens a
 * Session and stores it in SessionList under its name; a failure is logged and returned as a
 * status code, and for some certificate errors the server certificate comes back so the caller can
 * decide to trust it. CloseSession does the reverse: it removes the subscriptions, closes the
 * session and drops the name from SessionList and SubscriptionList. SetRoot builds a Browser for
 * the chosen view and keeps it in m_browser, and the next SetRoot call reads its IncludeSubtypes
 * and reference type.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;
using Opc.Ua.Client;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using SolriTia.Logger.SDK;

namespace SolriTia.Opc.Ua.Client
{
    public partial class UAManager
    {
        #region Session Management Functions
        /// <summary>
        /// Creates Session and returns with error code
        /// </summary>
        public uint CreateSession(UAServer objUAServer, X509Certificate2 CurrentCertificateObject, string strSessionName, out X509Certificate2 objServerCertificateToTrust, out Session objSession)
        {
            // Declared outside the try so the catch block can still hand back the server
            // certificate, and the success path can assign the session after the try.
            Session session = null;
            X509Certificate2 serverCertificateToTrust = null;

            // Out parameters are set to null first, so every failure return leaves the caller with
            // null values.
            objSession = null;
            objServerCertificateToTrust = null;

            // Session creation with or without security requires serverendpoint and session endpoint configurations.
            # region Server and Session endpoint configuration
            bool bSecurity = GUIINIFilesManager._attGUIGonfigFile.config.SecurityEnabled;

            try
            {
                ApplicationConfiguration configuration = m_configuration;
                // The security flag from the GUI configuration is passed to endpoint selection
                // together with the server settings.
                EndpointDescription serverEndpointObject = UAUtils.SelectClosestEndpoint(objUAServer, bSecurity);
                EndpointConfiguration endpointConfigurationObject = EndpointConfiguration.Create(configuration);

                // The comparison ignores case, so "Binary" or "BINARY" turns binary encoding on
                // and any other text turns it off; a null MessageEncoding throws and ends in the
                // outer catch with StatusCodes.Bad.
                if (objUAServer.MessageEncoding.ToLower().Equals("binary"))
                {
                    endpointConfigurationObject.UseBinaryEncoding = true;
                }
                else
                {
                    endpointConfigurationObject.UseBinaryEncoding = false;
                }

                // Find(true) asks for the application certificate together with its private key,
                // and .Result blocks until the asynchronous lookup finishes.
                X509Certificate2 clientCertificate = m_configuration.SecurityConfiguration.ApplicationCertificate.Find(true).Result;

                // Declare UserIdentity interface variable
                IUserIdentity userIdentity;

                // check the user identity type
                if (objUAServer.UserIdentity.Equals(UserIdentityType.UserName))
                {
                    // If the selected endpoint lists no UserName token policy, one is appended to
                    // its description before the session is built from it; policies are matched by
                    // the text of their token type.
                    userIdentity = new UserIdentity(objUAServer.UserName, objUAServer.UserPassword);
                    UserTokenPolicy policy = new UserTokenPolicy(UserTokenType.UserName);
                    bool bavailable = false;
                    foreach (UserTokenPolicy availablepolicy in serverEndpointObject.UserIdentityTokens)
                    {
                        if (availablepolicy.TokenType.ToString() == policy.TokenType.ToString())
                        {
                            bavailable = true;
                            break;
                        }
                    }
                    if (!bavailable)
                        serverEndpointObject.UserIdentityTokens.Add(policy);
                }
                else if (objUAServer.UserIdentity.Equals(UserIdentityType.Certificate))
                {
                    CertificateIdentifier certificateIdentifier = new CertificateIdentifier();
                    certificateIdentifier.StoreType = "Directory";

                    // The certificate file is opened with its password; the private key goes to the machine key
                    // set and stays exportable.
                    X509Certificate2 userCertificate = new X509Certificate2(objUAServer.CertificationPath, objUAServer.CertificationPassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);

                    if (userCertificate == null)
                    {
                        throw ServiceResultException.Create(StatusCodes.BadCertificateInvalid, "Could not find certificate: {0}", certificateIdentifier.SubjectName);
                    }

                    // Same policy check as the user-name branch, this time for the Certificate
                    // token type.
                    userIdentity = new UserIdentity(userCertificate);
                    UserTokenPolicy policy = new UserTokenPolicy(UserTokenType.Certificate);
                    bool bavailable = false;
                    foreach (UserTokenPolicy availablepolicy in serverEndpointObject.UserIdentityTokens)
                    {
                        if (availablepolicy.TokenType.ToString() == policy.TokenType.ToString())
                        {
                            bavailable = true;
                            break;
                        }
                    }
                    if (!bavailable)
                    {
                        serverEndpointObject.UserIdentityTokens.Add(policy);
                    }
                }
                else
                {
                    //else use Anonymous user identity
                    userIdentity = new UserIdentity();
                    // This fallback covers every UserIdentity value other than UserName and
                    // Certificate, and adds an Anonymous policy if the endpoint lacks one.
                    UserTokenPolicy policy = new UserTokenPolicy(UserTokenType.Anonymous);
                    bool bavailable = false;
                    foreach (UserTokenPolicy availablepolicy in serverEndpointObject.UserIdentityTokens)
                    {
                        if (availablepolicy.TokenType.ToString() == policy.TokenType.ToString())
                        {
                            bavailable = true;
                            break;
                        }
                    }
                    if (!bavailable)
                    {
                        serverEndpointObject.UserIdentityTokens.Add(policy);
                    }
                }

                ConfiguredEndpoint endpoint = new ConfiguredEndpoint(null, serverEndpointObject, endpointConfigurationObject);

                ServiceMessageContext messageContext = configuration.CreateMessageContext();

                // The endpoint description is used exactly as selected and edited above, not
                // refreshed from the server before connecting.
                endpoint.UpdateBeforeConnect = false;

                // create the session object and save for later use.
                ITransportChannel channel = SessionChannel.Create(configuration, serverEndpointObject, endpointConfigurationObject, clientCertificate, messageContext);
                // The channel and the session share the same configuration, endpoint description
                // and client certificate.
                session = new Session(channel, configuration, endpoint, clientCertificate);

                // The server certificate is read before Open, so that if Open fails with a
                // certificate error the catch below can still return it to the caller.
                byte[] bytes = endpoint.Description.ServerCertificate;

                if (bytes != null)
                {
                    serverCertificateToTrust = new X509Certificate2(bytes);
                }

                // set the default diagnostic masks.
                session.ReturnDiagnostics = DiagnosticsMasks.All;

                // attach notification handler.
                session.KeepAlive += new KeepAliveEventHandler(Session_KeepAlive);

                // Open uses a 60000 ms (60 second) session timeout. If Open or the insertion into
                // SessionList throws, the session is disposed before the exception is rethrown to
                // the outer catch, so a failed session is neither kept nor listed.
                try
                {
                    // Create session.
                    session.Open(strSessionName, 60000u, userIdentity, null);

                    // Add session to the list.
                    SessionList.Add(strSessionName, session);
                }
                catch
                {
                    session.Dispose();
                    throw;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The inner message is appended only when an inner exception exists and its
                // message differs from the outer one, so the log never repeats the same text.
                if (ex.InnerException == null || ex.Message.Equals(ex.InnerException.Message))
                {
                    WriteLog(MessageType.Inform, "Session creation failed. Exception : " + ex.Message);
                }
                else
                {
                    WriteLog(MessageType.Inform, "Session creation failed. Exception : " + ex.Message + "\r\n Inner Exception : " + ex.InnerException.Message);
                }

                objSession = null;            
                
                // A ServiceResultException keeps its own status code; any other exception
                // collapses to StatusCodes.Bad.
                if (ex is ServiceResultException)
                {
                    uint uResult = ((ServiceResultException)ex).StatusCode;
                    switch (uResult)
                    {
                        // Only for BadCertificateInvalid and the listed codes does the caller
                        // receive the server certificate, which is null if the endpoint carried
                        // none; for every other code the out value stays null.
                        case StatusCodes.BadCertificateInvalid:
                        case 0x80140000:
                        case 0x80150000:
                        case 0x80160000:
                        case 0x80170000:
                        case 0x80180000:
                        case 0x80190000:
                        case 0x801A0000:
                        case 0x801B0000:
                        case 0x801C0000:
                            {
                                objServerCertificateToTrust = serverCertificateToTrust;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }

                    return ((ServiceResultException)ex).StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }

            // Reached only when no exception occurred; the returned 0 equals StatusCodes.Good.
            objSession = session;

            // return success.
            return 0;

        }

        /// <summary>
        /// Handles a Reconnect Complete event from the reconnect handler object.
        /// </summary>
        private void Server_ReconnectComplete(object sender, EventArgs e)
        {
            try
            {
                // Events from any handler other than the current m_reconnectHandler are ignored,
                // for example from a handler that has already been replaced or cleared.
                if (!ReferenceEquals(sender, m_reconnectHandler))
                {
                    return;
                }

                // The new session is taken before the handler is disposed, and the field is then
                // cleared, so later events from this handler fail the ReferenceEquals check above.
                m_session = m_reconnectHandler.Session;
                m_reconnectHandler.Dispose();
                m_reconnectHandler = null;

                // Subscribers receive the same EventArgs, with this manager as the sender.
                if (m_ReconnectComplete != null)
                {
                    m_ReconnectComplete(this, e);
                }

            }
            catch(Exception ex) 
            {
                throw ex;
            }
        }


        /// <summary>
        /// Close Session and returns with error code
        /// </summary>
        public uint CloseSession(string strSessionName)
        {
            uint res = 0;
            try
            {
                // A name that is not in SessionList throws here or on the next line, which ends in
                // the outer catch and returns StatusCodes.Bad.
                Session objSession = (Session)SessionList[strSessionName];

                // ToList copies the subscriptions, so the session's own collection is not
                // enumerated while it is being changed.
                objSession.RemoveSubscriptions(objSession.Subscriptions.ToList<Subscription>());

                StatusCode error = objSession.Close();

                // The entry is removed only after Close returns; if Close throws, the name stays
                // in SessionList.
                SessionList.Remove(strSessionName);
                // Errors in the subscription bookkeeping are swallowed, so a session that has no
                // SubscriptionList entry still returns the status from Close.
                try
                {
                    // The dictionaries are copied to a temporary list first, so listSub is not
                    // changed while the session's list is being enumerated.
                    List<Dictionary<string, Subscription>> templistSub = new List<Dictionary<string, Subscription>>();
                    foreach (Dictionary<string, Subscription> Subdict in SubscriptionList[strSessionName])
                    {
                        templistSub.Add(Subdict);
                    }
                    foreach (Dictionary<string, Subscription> Subdict in templistSub)
                    {
                        listSub.Remove(Subdict);
                    }
                    SubscriptionList.Remove(strSessionName);

                    //fire session closed.
                    m_reconnectHandler?.SessionReconnect(strSessionName,null);
                    templistSub = null;
                }
                catch (Exception)
                {
                }
                // The StatusCode returned by Close becomes the result, so a close that did not
                // throw can still report a non-zero status.
                res = (uint)error;
            }
            catch(Exception e)
            {
                string message = Utils.Format("Failed to close the session. Exception: {0}",e.Message);
                WriteLog(MessageType.Inform, message);
                if (e is ServiceResultException)
                {
                    return ((ServiceResultException)e).StatusCode;
                }
                else
                {
                    return StatusCodes.Bad;
                }
            }
            return res;
        }

        public void NotificationReceived(string strSessionName)
        { 

        }        
        #endregion

        #region Browsing Functions
        /// <summary>
        /// Sets the view of the server that is to be browsed and retrieves reference description of the root node inthat view.
        /// </summary>
        public uint SetRoot(Session objSession, BrowseViewType objBrowseViewType, NodeId objViewId, out ReferenceDescription objReferenceDescription)
        {
            try
            {
                // A null or disconnected session returns Bad with a null reference description,
                // and m_browser is left unchanged.
                if (objSession == null || !objSession.Connected)
                {
                    objReferenceDescription = null;
                    return StatusCodes.Bad;
                }
                // A new Browser is built on every call; IncludeSubtypes is copied from the
                // previous browser, or is true on the first call.
                Browser objBrowser = new Browser(objSession);
                objBrowser.BrowseDirection = BrowseDirection.Forward;
                objBrowser.ReferenceTypeId = null;
                if (m_browser == null)
                {
                    objBrowser.IncludeSubtypes = true;
                }
                else
                {
                    objBrowser.IncludeSubtypes = m_browser.IncludeSubtypes;
                }
                // A limit of 0 means no per-node limit on returned references. With
                // ContinueUntilDone off, continuation is left to the MoreReferences handler
                // attached in the private SetRoot.
                objBrowser.MaxReferencesReturned = 0;
                objBrowser.ContinueUntilDone = false;

                // RootFolder is the start node for All, and for any view type not handled in the
                // switch.
                NodeId bNodeId = Objects.RootFolder;

                switch (objBrowseViewType)
                {
                    // All reuses the previous browser's reference type. For example, an
                    // ObjectTypes call followed by All browses RootFolder with HasChild, not
                    // HierarchicalReferences.
                    case BrowseViewType.All:
                        {
                            if (m_browser == null)
                            {
                                objBrowser.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                            }
                            else
                            {
                                objBrowser.ReferenceTypeId = m_browser.ReferenceTypeId;
                            }
                            break;
                        }
                    // The folder views follow hierarchical references from their folder, and the
                    // type views below follow HasChild from their base type.
                    case BrowseViewType.Objects:
                        {
                            bNodeId = Objects.ObjectsFolder;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                            break;
                        }
                    case BrowseViewType.Types:
                        {
                            bNodeId = Objects.TypesFolder;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences;
                            break;
                        }
                    case BrowseViewType.ObjectTypes:
                        {
                            bNodeId = ObjectTypes.BaseObjectType;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HasChild;
                            break;
                        }
                    case BrowseViewType.EventTypes:
                        {
                            bNodeId = ObjectTypes.BaseEventType;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HasChild;
                            break;
                        }
                    case BrowseViewType.DataTypes:
                        {
                            bNodeId = DataTypeIds.BaseDataType;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HasChild;
                            break;
                        }
                    case BrowseViewType.ReferenceTypes:
                        {
                            bNodeId = ReferenceTypeIds.References;
                            objBrowser.ReferenceTypeId = ReferenceTypeIds.HasChild;
                            break;
                        }
                    // The view id is both the start node and the browse filter; ReferenceTypeId
                    // stays null. A null view id makes the private SetRoot fall back to
                    // RootFolder.
                    case BrowseViewType.Views:
                        {
                            bNodeId = objViewId;
                            objBrowser.View = new ViewDescription();
                            objBrowser.View.ViewId = objViewId;
                            break;
                        }
                }

                // Success is reported even when the private overload returns null, because the
                // node was not cached or the session dropped, so callers must also check the out
                // value.
                objReferenceDescription = SetRoot(objBrowser, bNodeId);
                return 0;
            }
            catch (Exception e)
            {
                string message = Utils.Format("Failed to set the root view. Exception : {0}", e.Message);
                WriteLog(MessageType.Inform, message);
                objReferenceDescription = null;
                if (e is ServiceResultException)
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
        /// Sets the root view, a node to start the browsing and returns the homogeneous reference descrition for the root node
        /// 
        /// Browse object	objBrowser
        /// NodeId	rootId
        /// </summary>
        private ReferenceDescription SetRoot(Browser objBrowser, NodeId rootId)
        {
            try
            {
                // The browser is stored before any check, so even a call that returns null changes
                // the settings that the next public SetRoot reads.
                m_browser = objBrowser;

                if (m_browser != null)
                {
                    // The MoreReferences handler is attached to each new browser, as every public
                    // call creates one.
                    m_browser.MoreReferences += m_BrowserMoreReferences;
                }

                // not connected.
                if (m_browser == null || !m_browser.Session.Connected)
                {
                    return null;
                }

                // default rootid.
                if (NodeId.IsNull(rootId))
                {
                    rootId = ObjectIds.RootFolder;
                }

                if (m_browser != null)
                {
                    // find the node in the address space.
                    INode node = m_browser.Session.NodeCache.Find(rootId);

                    if (node == null)
                    {
                        return null;
                    }

                    // fetch the references.
                    ReferenceDescription reference = new ReferenceDescription();

                    reference.ReferenceTypeId = ReferenceTypeIds.References;
                    reference.IsForward = true;
                    reference.NodeId = node.NodeId;
                    reference.BrowseName = node.BrowseName;
                    reference.DisplayName = node.DisplayName;
                    reference.NodeClass = node.NodeClass;
                    reference.TypeDefinition = null;

                    return reference;
                }
                return null;
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a null result, which the public SetRoot
                // still reports as 0.
                WriteLog(MessageType.Inform, e.Message);
                return null;
            }
        }
        #endregion
    }
}
