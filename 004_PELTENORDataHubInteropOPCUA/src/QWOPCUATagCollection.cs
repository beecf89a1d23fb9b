/*
 * Collects QWOPCUATag objects added one at a time from COM and gives .NET callers a copy through
 * Tags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace PELTENOR.DataHub.Interop.OPCUA
{
    [Guid("5EF5D7C4-4E2E-47FC-BB5D-8CE088F2A6C9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class QWOPCUATagCollection : IQWOPCUATagCollection
    {
        public void Add(QWOPCUATag tag)
        {
            _tags.Add(tag);
        }
        /// <summary>
        /// Hidden from COM. Each read returns a new list, so changes to it never reach _tags.
        /// </summary>
        [ComVisible(false)]
        public IList<QWOPCUATag> Tags { get { return _tags.ToList(); } }

        private List<QWOPCUATag> _tags = new List<QWOPCUATag>();
    }
}
