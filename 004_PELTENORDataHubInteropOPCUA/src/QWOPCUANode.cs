/*
 * Carries a browsed node's display name, node id and class to COM clients, converting to and from
 * the library's OPCUANode by copying those three properties.
 */
using PELTENOR.DataHub.OPCUA;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    [Guid("00B734DF-D95C-426B-8BB1-ACDC3C287CC8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUANode : IQWOPCUANode
    {
        public string DisplayName { get; set; }
        public string NodeId { get; set; }
        public string Class { get; set; }
        [ComVisible(false)]
        public OPCUANode ToOPCUANode()
        {
            return new OPCUANode() {DisplayName  = DisplayName, NodeId = NodeId, Class = Class};    
        }
        /// <summary>
        /// Hidden from COM because it takes a .NET type. It returns this so Browse can chain new
        /// QWOPCUANode().FromOPCUANode(x).
        /// </summary>
        [ComVisible(false)]
        public QWOPCUANode FromOPCUANode(OPCUANode node)
        {
            DisplayName = node.DisplayName;
            NodeId = node.NodeId;
            Class = node.Class;
            return this;
        }
    }
}
