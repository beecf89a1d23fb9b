/*
 * Returns a success flag, error text and result string to COM clients. ErrorMessage and Result
 * start as empty strings, so an unset field reads as empty rather than null.
 */
using PELTENOR.DataHub.OPCUA;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    [Guid("DA1031E1-8884-4CDB-8FED-197F2B1712F2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUAResult : IQWOPCUAResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
        public string Result { get; set; } = string.Empty;

        /// <summary>
        /// Overwrites all three fields from the library result, so null values there replace the
        /// empty defaults.
        /// </summary>
        [ComVisible(false)]
        public QWOPCUAResult FromOPCUAResult(DataHub.OPCUA.OPCUAResult result)
        {
            Success = result.Success;
            ErrorMessage = result.ErrorMessage;
            Result = result.Result;
            return this;
        }
    }
}
