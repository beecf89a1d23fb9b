/*
 * Holds the settings for one OPC UA server connection as plain get/set properties behind a COM
 * interface, so COM clients can fill them in.
 */
using System;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    [Guid("70D20A31-E49D-4BF5-A56E-0EE43F2E5E14")]
    [ComVisible(true)]
    public interface IQWOPCUAConnectionConfiguration
    {
        string ServerName { get; set; }
        int ConnectionType { get; set; }
        string CertificatePath { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
    }

    /// <summary>
    /// The properties store whatever is assigned, including null. ConnectionType is an
    /// unconstrained int here.
    /// </summary>
    [Guid("60AE906A-C52D-482A-9F55-D40F665B073C")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUAConnectionConfiguration : IQWOPCUAConnectionConfiguration
    {
        public string ServerName { get; set; }
        public int ConnectionType { get; set; }
        public string CertificatePath { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
