using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    /// <summary>
    /// One queued value change from a subscription. Value and Timestamp are strings so that VBA can
    /// read them directly.
    /// </summary>
    [Guid("966EA5D0-8278-4B27-9FED-F083DE99A7A3")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUAItemChangeInfo : IQWOPCUAItemChangeInfo
    {
        //Subscription item client handle, integer but an unsigned int is just too big for VBA
        //VBA Integers are signed and unsigned longs are getting translated to doubles so we use int.
        public int ClientHandle { get; set; }
        public string NodeId { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Raw timestamp text from the subscription. GetListOfItemChangeInfo rewrites it as local
        /// time in "yyyy-MM-dd HH:mm:ss" when it can be parsed.
        /// </summary>
        public string Timestamp { get; set; }
        public int Quality { get; set; }
    }
}
