namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     Message security mode of a connection.
    /// </summary>
    public enum OPCUASecurityModes
    {
        None = 0,
        Sign = 1,
        SignAndEncrypt = 2
    }
}
