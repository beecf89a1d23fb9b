namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     How a connection identifies its user.
    /// </summary>
    public enum OPCUAConnnectionTypes
    {
        Anonymous = 0,
        UsernamePassword = 1,
        Certificate = 2
    }
}
