namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     Security policy of a connection.
    /// </summary>
    public enum OPCUASecurityPolicies
    {
        None = 0,
        Basic128Rsa15 = 1,
        Basic256 = 2,
        Basic256Sha256 = 3,
        Aes128_Sha256_RsaOaep = 4,
        Aes256_Sha256_RsaPss = 5
    }
}
