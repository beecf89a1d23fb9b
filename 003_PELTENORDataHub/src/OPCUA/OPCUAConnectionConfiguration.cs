namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     Saved connection settings for one server. ServerName is the endpoint URL, and the key
    ///     its sessions are kept under. The property names and enum values are the saved file's format.
    /// </summary>
    public class OPCUAConnectionConfiguration
    {
        public string ServerName { get; set; }

        public OPCUAConnnectionTypes ConnectionType { get; set; }

        public OPCUASecurityModes SecurityMode { get; set; }

        public OPCUASecurityPolicies SecurityPolicy { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        ///     Path of the user's certificate file (.pfx).
        /// </summary>
        public string CertificatePath { get; set; }

        public string CertificatePassword { get; set; }
    }
}
