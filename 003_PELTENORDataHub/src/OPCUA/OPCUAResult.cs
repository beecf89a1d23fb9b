namespace PELTENOR.DataHub.OPCUA
{
    /// <summary>
    ///     Outcome of a client call: Success, the value read or written, or the reason for a failure.
    /// </summary>
    public class OPCUAResult
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string Result { get; set; }
    }
}
