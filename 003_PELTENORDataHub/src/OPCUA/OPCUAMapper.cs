/*
 * Converts a stored connection configuration into the client library's UAServer description,
 * setting identity, credentials, security settings and protocol.
 */
using System;
using SolriTia.Opc.Ua.Client;

namespace PELTENOR.DataHub.OPCUA
{
    public static class OPCUAMapper
    {
        public static UAServer MapToServerFromConfiguration(this OPCUAConnectionConfiguration configuration)
        {
            var server = new UAServer
            {
                ServerName = configuration.ServerName
            };
            // Each connection type sets both the string and enum forms of the user identity and
            // copies only the credentials that type needs. Any other value, including an undefined
            // enum number, throws InvalidOperationException.
            switch (configuration.ConnectionType)
            {
                case OPCUAConnnectionTypes.Anonymous:
                    server.UserIdentityString = UserIdentityType.Anonymous.ToString();
                    server.UserIdentity = UserIdentityType.Anonymous;
                    break;

                case OPCUAConnnectionTypes.UsernamePassword:
                    server.UserIdentityString = UserIdentityType.UserName.ToString();
                    server.UserIdentity = UserIdentityType.UserName;
                    server.UserName = configuration.UserName;
                    server.UserPassword = configuration.Password;
                    break;

                case OPCUAConnnectionTypes.Certificate:
                    server.UserIdentityString = UserIdentityType.Certificate.ToString();
                    server.UserIdentity = UserIdentityType.Certificate;
                    server.CertificationPath = configuration.CertificatePath;
                    server.CertificationPassword = configuration.CertificatePassword;
                    break;

                default:
                    throw new InvalidOperationException($"Unsupported connection type {configuration.ConnectionType}");
            }

            // Only the combination of no security mode and no security policy is passed on, as the
            // text "None". Every other combination, including a mode set with no policy, leaves
            // both fields as empty strings.
            if (configuration.SecurityMode == OPCUASecurityModes.None && configuration.SecurityPolicy == OPCUASecurityPolicies.None)
            {
                server.SecurityMode = OPCUASecurityModes.None.ToString();
                server.SecurityPolicy = OPCUASecurityPolicies.None.ToString();
            }
            else
            {
                server.SecurityMode = String.Empty;
                server.SecurityPolicy = String.Empty;
            }

            // Protocol is chosen from the server name's prefix, ignoring case. A name starting
            // "OPC.TCP" gives "opc.tcp", and names starting "https" or "opc.https" both give
            // "opc.https". Any other prefix leaves Protocol unset, and a null ServerName throws
            // here.
            if (server.ServerName.StartsWith("opc.tcp", StringComparison.InvariantCultureIgnoreCase))
            {
                server.Protocol = "opc.tcp";
            }
            else if (server.ServerName.StartsWith("https", StringComparison.InvariantCultureIgnoreCase) ||
                     server.ServerName.StartsWith("opc.https", StringComparison.InvariantCultureIgnoreCase))
            {
                server.Protocol = "opc.https";
            }

            return server;
        }
    }
}
