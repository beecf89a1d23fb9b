/*
 * Discovers OPC UA servers and opens client sessions. It lists the host names of workstations and
 * servers on the local network through the Windows NetServerEnum call, then asks a host's
 * discovery service on port 4840 for the server URLs it knows. It can keep only those endpoints of
 * a discovery URL whose EndpointUrl contains that URL, and it opens a named session that is stored
 * in SessionList for GetSession to return. The three discovery methods return 0 on success,
 * otherwise the ServiceResultException status code or StatusCodes.Bad, and assign their out list
 * on both paths, so a caller still gets whatever was gathered before a failure.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using SolriTia.Logger.SDK;
using Opc.Ua;
using Opc.Ua.Client;

namespace SolriTia.Opc.Ua.Client
{
  public partial class UAManager
  {      
    /// <summary>
    /// Fills lstHosts with one name per enumerated machine. The placeholder entry is added only on
    /// the non-exception path, when the call failed or found nothing.
    /// </summary>
    public  uint BrowseLocalNetwork(out List<string> lstHosts)
    {
      List<string> DiscoveredUrls = new List<string>();

      // OR'd together to 3, so one enumeration returns both workstation and server entries.
      const int SV_TYPE_WORKSTATION = 1;
      const int SV_TYPE_SERVER = 2;

      IntPtr pBuf = IntPtr.Zero;
      IntPtr pRead = IntPtr.Zero;

      int read = 0, total = 0, resume = 0;

      // Stride between consecutive records in the unmanaged array that NetServerEnum returns.
      int sizeof_SERVER_INFO_100 = System.Runtime.InteropServices.Marshal.SizeOf(typeof(_SERVER_INFO_100));

        try
        {
            // Level 100 asks for name-only records, and -1 lets the call allocate a buffer as
            // large as it needs. A non-zero result skips both loops, which leaves the list empty
            // and leads to the placeholder.
            if (NetServerEnum(null, 100, ref pBuf, -1, out read, out total, SV_TYPE_WORKSTATION | SV_TYPE_SERVER, null, out resume) == 0)
            {
                // The address arithmetic must use the process pointer width; ToInt32 on a 64-bit
                // pointer could overflow. For example, record 2 is read at pBuf + 2 *
                // sizeof_SERVER_INFO_100.
                if (IntPtr.Size == 8)
                {
                    for (int i = 0; i < total; i++)
                    {
                        _SERVER_INFO_100 svrInfo = (_SERVER_INFO_100)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(pBuf.ToInt64() + (i * sizeof_SERVER_INFO_100)), typeof(_SERVER_INFO_100));
                        DiscoveredUrls.Add(svrInfo.sv100_name);
                    }
                }

                else
                {
                    for (int i = 0; i < total; i++)
                    {
                        _SERVER_INFO_100 svrInfo = (_SERVER_INFO_100)System.Runtime.InteropServices.Marshal.PtrToStructure(new IntPtr(pBuf.ToInt32() + (i * sizeof_SERVER_INFO_100)), typeof(_SERVER_INFO_100));
                        DiscoveredUrls.Add(svrInfo.sv100_name);
                    }
                }
            }

            if (DiscoveredUrls.Count == 0)
            {
                DiscoveredUrls.Add("<No Hosts Found>");
            }

        }
        catch (Exception exc)
        {
            string msg = string.Format("Failed to browse the local network. Exception: {0}", exc.Message);
            WriteLog(MessageType.Error, msg);
            // An out parameter must be assigned before returning, so the names read so far are
            // handed back with the error code.
            lstHosts = DiscoveredUrls;

            if (exc is ServiceResultException)
            {
                return ((ServiceResultException)exc).StatusCode;
            }
            return StatusCodes.Bad;
        }

        finally
        {
            // Runs on both paths, after every name has been copied into managed strings; there is a
            // buffer to free only when the enumeration allocated one.
            if (pBuf != IntPtr.Zero)
            {
                NetApiBufferFree(pBuf);
            }
        }

      lstHosts = DiscoveredUrls;
      return 0;
    }

    public  uint GetEndpoints(string strHostName, out List<string> lstDiscoveredUrls)
    {
      List<string> DiscoveredUrls = new List<string>();

      try
      {
        //Create a discovery client
        EndpointConfiguration config = EndpointConfiguration.Create(m_configuration);
        // Operation timeout in milliseconds for the discovery calls.
        config.OperationTimeout = 20000;

        //Discover available endpoints based on the host name
        string strUrl = string.Format("opc.tcp://{0}:4840", strHostName);
        ApplicationDescriptionCollection servers;
        System.Uri discoveryUrl = UAUtils.FixUrl(strUrl);

        DiscoveryClient client = DiscoveryClient.Create(discoveryUrl, config);
        try
        {
          servers = client.FindServers(null);
          for (int i = 0; i < servers.Count; i++)
          {
            // Discovery servers are skipped, so only the URLs of actual servers are reported.
            if (servers[i].ApplicationType != ApplicationType.DiscoveryServer)
            {
              for (int j = 0; j < servers[i].DiscoveryUrls.Count; j++)
              {
                string strAddress = servers[i].DiscoveryUrls[j];
                if (strAddress.EndsWith("/discovery"))
                {
                  strAddress = strAddress.Substring(0, strAddress.Length - "/discovery".Length);
                }
                    // Add URLs which are not already in the list (as now discovering from consequent hosts)
                if (!DiscoveredUrls.Contains(strAddress))
                {
                  DiscoveredUrls.Add(strAddress);
                }
              }
            }
          }
        }
        finally
        {
          // Disposal in finally releases the client even when FindServers throws; the exception
          // then reaches the outer catch.
          if (client != null) {  client.Dispose(); }
        }
      }
      catch (Exception exc)
      {
        string msg = string.Format("Failed to get the endpoints. Exception: {0}", exc.Message);
        WriteLog(MessageType.Error, msg);
        lstDiscoveredUrls = DiscoveredUrls;

        if (exc is ServiceResultException)
        {
         return ((ServiceResultException)exc).StatusCode;
        }
        return StatusCodes.Bad;
      }

      lstDiscoveredUrls = DiscoveredUrls;
      return 0u;
    }

    /// <summary>
    /// Calls GetEndpoints on the given discovery URL and returns only the endpoints whose URL text
    /// contains the normalised address. Endpoints advertised under other host names are dropped.
    /// </summary>
    public uint GetEndpointScheme(string strdiscoveryUrl, out EndpointDescriptionCollection lstEndpointsScheme)
    {
      EndpointDescriptionCollection discoveredEndpoints = new EndpointDescriptionCollection();

      try
      {
        if (!strdiscoveryUrl.Contains("opc.tcp"))
        {
          if (!strdiscoveryUrl.Contains("https"))
          {
            if (!strdiscoveryUrl.EndsWith("/discovery"))
            {
              strdiscoveryUrl += "/discovery";
            }
          }
        }
                Uri discoveryUrl = UAUtils.FixUrl(strdiscoveryUrl);
                EndpointConfiguration config = EndpointConfiguration.Create();
        config.OperationTimeout = 5000;
        // For https URLs, the 5000 ms timeout set above is replaced by 0.
        if (strdiscoveryUrl.Contains("https")) { config.OperationTimeout = 0; }
        DiscoveryClient client = DiscoveryClient.Create(discoveryUrl, config);

      try
      {
       EndpointDescriptionCollection endpoints = client.GetEndpoints(null);
       // The normalised discovery URL without the discovery suffix, which endpoint URLs do not carry.
       string strEndpointUrl = discoveryUrl.ToString();
       if (strEndpointUrl.EndsWith("/discovery")) { strEndpointUrl = strEndpointUrl.Substring(0, strEndpointUrl.Length - "/discovery".Length); }

       for (int i = 0; i < endpoints.Count; i++)
       {
        EndpointDescription endpoint = endpoints[i];

        // Keeps only endpoints whose URL text contains the normalised URL.
        if (endpoint.EndpointUrl.Contains(strEndpointUrl))
        {
         discoveredEndpoints.Add(endpoint);
        }
       }
      }
      finally
      {
        if (client != null) { client.Dispose(); }
      }
      }
        catch (Exception exc)
        {
          string msg = string.Format("Failed to get the endpoints scheme. Exception: {0}", exc.Message);
          WriteLog(MessageType.Error, msg);
          lstEndpointsScheme = discoveredEndpoints;

          if (exc is ServiceResultException)
          {
            return ((ServiceResultException)exc).StatusCode;
          }
          return StatusCodes.Bad;
      }

      lstEndpointsScheme = discoveredEndpoints;
      return 0u;
    }

    /// <summary>
    /// Returns the session that CreateSession stored under this name. Any exception from the lookup
    /// or the cast is logged and yields null.
    /// </summary>
    public  Session GetSession(string strSessionName)
    {
      try
      {
         return (Session)SessionList[strSessionName];
      }

      catch (Exception exc)
      {
       WriteLog(MessageType.Error, "Get session failed. Exception : " + exc.Message);
       return null;
      }
    }

    /// <summary>
    /// Picks an endpoint with UAUtils.SelectClosestEndpoint and builds the user identity. It makes
    /// sure the endpoint lists a token policy for that identity type, then opens the session and
    /// stores it in SessionList. On success it returns 0 with objSession set. A
    /// ServiceResultException is rethrown after logging, and any other exception returns
    /// StatusCodes.Bad.
    /// </summary>
    public uint CreateSession(UAServer objUAServer,string strSessionName,out  X509Certificate2 objServerCertificateToTrust, out Session objSession)
	{
		Session objNewSession = null;
		X509Certificate2 UntrustedCertificate = null;
		// Both out parameters are assigned up front, so every exit path, including a throw, leaves
		// defined values.
		objServerCertificateToTrust = UntrustedCertificate;
		objSession = null;
		bool useSecurity = GUIINIFilesManager._attGUIGonfigFile.config.SecurityEnabled;

			try
			{                
				ApplicationConfiguration config = m_configuration;
				EndpointDescription endpoint = UAUtils.SelectClosestEndpoint(objUAServer, useSecurity);
				EndpointConfiguration endpointConfiguration = EndpointConfiguration.Create(config);
                // The comparison ignores case, so "Binary" and "BINARY" both select binary
                // encoding, and any other value selects non-binary. A null MessageEncoding throws
                // here and ends in the outer catch.
                if (objUAServer.MessageEncoding.ToLower().Equals("binary"))
                {
                   endpointConfiguration.UseBinaryEncoding = true;
                }
                else
                {
                    endpointConfiguration.UseBinaryEncoding = false;
                }
				// Result blocks until the asynchronous certificate lookup finishes.
				X509Certificate2 clientCertificate = config.SecurityConfiguration.ApplicationCertificate.Find(true).Result;
				UserIdentityType UserType = objUAServer.UserIdentity;
				IUserIdentity identity;
				// There are three branches: UserName uses name and password, Certificate loads a
				// certificate file, and any other identity type falls through to anonymous.
				if (UserType.Equals(UserIdentityType.UserName))
				{
					identity = new UserIdentity(objUAServer.UserName, objUAServer.UserPassword);

					UserTokenPolicy userIdentity = new UserTokenPolicy(UserTokenType.UserName);
					UserTokenType enumValue;
					bool isExist = false;
					// Token policies are compared by the name of their token type. If the endpoint
					// description lacks a user-name policy, one is added to it in place.
					using (List<UserTokenPolicy>.Enumerator enumerator = endpoint.UserIdentityTokens.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							enumValue = enumerator.Current.TokenType;
							if (enumValue.ToString()==userIdentity.TokenType.ToString())
							{
								isExist = true;
								break;
							}
						}
					}
					if (!isExist)
					{
						endpoint.UserIdentityTokens.Add(userIdentity);
					}
				}
				else
				{
					UserType = objUAServer.UserIdentity;
					if (UserType.Equals(UserIdentityType.Certificate))
					{
                     CertificateIdentifier certificateIdentifier = new CertificateIdentifier();
                     certificateIdentifier.StoreType="Directory";
                     X509Certificate2 X509Cert = null;
                     // If no certificate is loaded, BadCertificateInvalid is thrown. That code is
                     // in the list below, but objServerCertificateToTrust then stays null, because
                     // the server certificate is captured only after this point.
                     X509Cert = CertificateStoreIdentifier.LoadCertificate(objUAServer.CertificationPath, objUAServer.CertificationPassword, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.MachineKeySet);

                     if(X509Cert == null)
                     {

                        throw ServiceResultException.Create(StatusCodes.BadCertificateInvalid, "Could not find certificate: {0}", new object[]
                        {
							certificateIdentifier.StoreType
                        });
                     }
                     identity = new UserIdentity(X509Cert);

                     var userIdentity = new UserTokenPolicy(UserTokenType.Certificate);
                     bool isExist = false;
                     using (List<UserTokenPolicy>.Enumerator enumerator = endpoint.UserIdentityTokens.GetEnumerator())
                     {
                        while (enumerator.MoveNext())
                        {
                           UserTokenType enumValue = enumerator.Current.TokenType;
                           if (enumValue.ToString()==userIdentity.TokenType.ToString())
                           {
                              isExist = true;
                              break;
                           }
                        }
                     }
                     if (!isExist)
                     {
                        endpoint.UserIdentityTokens.Add(userIdentity);
                     }
                  }
					else
					{
						identity = new UserIdentity();

						var userIdentity = new UserTokenPolicy(UserTokenType.Anonymous);
       bool isExist = false;
       using (List<UserTokenPolicy>.Enumerator enumerator = endpoint.UserIdentityTokens.GetEnumerator())
       {
        while (enumerator.MoveNext())
        {
         UserTokenType enumValue = enumerator.Current.TokenType;
         if (enumValue.ToString()==userIdentity.TokenType.ToString())
         {
          isExist = true;
          break;
         }
        }
       }
       if (!isExist)
       {
        endpoint.UserIdentityTokens.Add(userIdentity);
       }
      }
     }
   ConfiguredEndpoint configuredEndpoint = new ConfiguredEndpoint(null, endpoint, endpointConfiguration);
   ServiceMessageContext messageContext = config.CreateMessageContext();
   configuredEndpoint.UpdateBeforeConnect = false;
   objNewSession = new Session(SessionChannel.Create(config, endpoint, endpointConfiguration, clientCertificate, messageContext), config, configuredEndpoint, clientCertificate);

					// The server certificate bytes are kept so that a failed open can hand them
					// back for trusting. They are null when the endpoint description carries none.
					byte[] thumbnail = configuredEndpoint.Description.ServerCertificate;
					if (thumbnail != null)
					{
	          				UntrustedCertificate = new X509Certificate2(thumbnail);
	      			}

        objNewSession.ReturnDiagnostics = DiagnosticsMasks.All;
        objNewSession.KeepAlive += new KeepAliveEventHandler(Session_KeepAlive);

				try
				{
					// Session timeout of 60000 ms. The session is registered by name only after
					// Open succeeds.
					objNewSession.Open(strSessionName, 60000u, identity, null);
					SessionList[strSessionName] = objNewSession;
				}
				catch (Exception)
				{
					// A session that failed to open is disposed before the exception is rethrown,
					// and it never reaches SessionList.
					objNewSession.Dispose();
					throw;
				}
     
			}
			catch (Exception exc)
			{
				// The inner message is appended only when it differs from the outer message.
				if (exc.InnerException == null || exc.Message.Equals(exc.InnerException.Message))
    {
     WriteLog(MessageType.Error, "Session creation failed. Exception : " + exc.Message);
    }                
    else
    {
     WriteLog(MessageType.Error, "Session creation failed. Exception : " + exc.Message + "\r\n Inner Exception : " + exc.InnerException.Message);
    }

					objSession = null;

				if (exc is ServiceResultException)
      {
       uint errorCode = ((ServiceResultException)exc).StatusCode;
					// For BadCertificateInvalid and the listed codes, the captured server
					// certificate is handed back. Any other code leaves
					// objServerCertificateToTrust null.
					switch (errorCode)
					{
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
      
						objServerCertificateToTrust = UntrustedCertificate;
						break;
					}
					// An out parameter is passed by reference, so the caller's variable already
					// holds the certificate even though the method ends with this throw.
					throw new ServiceResultException(((ServiceResultException)exc).StatusCode, exc.Message);
				}
				// Exceptions that are not a ServiceResultException end here with objSession null.
				return StatusCodes.Bad;
			}
			objSession = objNewSession;
			return 0u;
		}
  }
}
