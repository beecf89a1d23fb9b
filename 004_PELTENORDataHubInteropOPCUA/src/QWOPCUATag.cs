using PELTENOR.DataHub.OPCUA;
using System;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    /// <summary>
    /// One tag to subscribe to. Macro code chooses ClientHandle, and it comes back on every change
    /// for that tag.
    /// </summary>
    [Guid("9FAAD372-5ECB-417C-9BA7-58D9DD0866F2")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUATag : IQWOPCUATag
    {
        public string TagPath { get; set; }
        public string DisplayName { get; set; }

        //Subscription item client handle, integer but an unsigned int is just too big for VBA
        //VBA Integers are signed and unsigned longs are getting translated to doubles so we use int.
        public int ClientHandle { get; set; }

        [ComVisible(false)]
        public OPCUATag ToOPCUATag()
        {
            // Converting the signed handle to unsigned throws OverflowException for negative
            // values. Handles from 0 to int.MaxValue pass through unchanged.
            return new OPCUATag(TagPath, DisplayName, Convert.ToUInt32(ClientHandle));
        }

    }
}
