using System;
using Opc.Ua;

namespace SolriTia.Opc.Ua.Client
{
    /// <summary>
    /// URL and endpoint helpers of the toolkit.
    /// </summary>
    public static class UAUtils
    {
        /// <summary>
        /// The URL text as a Uri, without surrounding blanks.
        /// </summary>
        public static Uri FixUrl(string strUrl)
        {
            return new Uri(strUrl.Trim());
        }

        /// <summary>
        /// Asks the server for its endpoints and returns the one with the URL's scheme, or its first.
        /// bUseSecurity is not applied.
        /// </summary>
        public static EndpointDescription SelectClosestEndpoint(UAServer objUAServer, bool bUseSecurity)
        {
            Uri url = FixUrl(objUAServer.ServerName);
            DiscoveryClient client = DiscoveryClient.Create(url, EndpointConfiguration.Create());
            try
            {
                EndpointDescriptionCollection endpoints = client.GetEndpoints(null);
                return endpoints.Find(endpoint => endpoint.EndpointUrl.StartsWith(url.Scheme + ":", StringComparison.OrdinalIgnoreCase)) ?? endpoints[0];
            }
            finally
            {
                client.Dispose();
            }
        }
    }

    /// <summary>
    /// Conversions between OPC UA and .NET values.
    /// </summary>
    public static class OpcUaHelper
    {
        /// <summary>
        /// A UA time as a .NET UTC time: UA's earliest time (1601-01-01) or before becomes DateTime.MinValue.
        /// </summary>
        public static DateTime Ua2netDateTime(ref DateTime dateTime)
        {
            if (dateTime <= new DateTime(1601, 1, 1))
            {
                dateTime = DateTime.MinValue;
            }
            else if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }
            return dateTime;
        }
    }

    /// <summary>
    /// The settings of the toolkit's GUI configuration file: security is off unless it is set.
    /// </summary>
    internal class GUIINIFilesManager
    {
        internal static readonly GUIINIFilesManager _attGUIGonfigFile = new GUIINIFilesManager();
        internal readonly GUIConfiguration config = new GUIConfiguration();

        internal class GUIConfiguration
        {
            internal bool SecurityEnabled;
        }
    }
}
