using System;
using System.Runtime.InteropServices;
using Opc.Ua;
using Opc.Ua.Client;

namespace SolriTia.Opc.Ua.Client
{

    public partial class UAManager
    {
        /// <summary>
        /// Converts a Datatype name to the UA built-in type
        /// </summary>
        /// <param name="typeName"> Datatype name </param>
        /// <returns>UA built-in type </returns>
        public static BuiltInType GetBuiltInTypefromDatatypeName(string typeName)
        {

            // The match is exact and case-sensitive, so "boolean" or " Int32" falls through to
            // Null; a null name also reaches the default.
            switch (typeName)
            {
                case "Boolean": return BuiltInType.Boolean;
                case "SByte": return BuiltInType.SByte;
                case "Byte": return BuiltInType.Byte;
                case "Int16": return BuiltInType.Int16;
                case "UInt16": return BuiltInType.UInt16;
                case "Int32": return BuiltInType.Int32;
                case "UInt32": return BuiltInType.UInt32;
                case "Int64": return BuiltInType.Int64;
                case "UInt64": return BuiltInType.UInt64;
                case "Float": return BuiltInType.Float;
                // Aliases: Single maps to Float, and Uuid (below) maps to Guid.
                case "Single": return BuiltInType.Float;
                case "Double": return BuiltInType.Double;
                case "String": return BuiltInType.String;
                case "DateTime": return BuiltInType.DateTime;
                case "Guid": return BuiltInType.Guid;
                case "Uuid": return BuiltInType.Guid;
                case "ByteString": return BuiltInType.ByteString;
                case "XmlElement": return BuiltInType.XmlElement;
                case "NodeId": return BuiltInType.NodeId;
                case "ExpandedNodeId": return BuiltInType.ExpandedNodeId;
                case "LocalizedText": return BuiltInType.LocalizedText;
                case "QualifiedName": return BuiltInType.QualifiedName;
                case "StatusCode": return BuiltInType.StatusCode;
                case "DiagnosticInfo": return BuiltInType.DiagnosticInfo;
                case "DataValue": return BuiltInType.DataValue;
                case "Variant": return BuiltInType.Variant;
                case "ExtensionObject": return BuiltInType.ExtensionObject;
                // Object is widened to Variant, since a Variant can carry any built-in value.
                case "Object": return BuiltInType.Variant;
                // The abstract Integer and UInteger names map to the 64-bit types so that any
                // concrete integer width fits.
                case "Integer": return BuiltInType.Int64;
                case "UInteger": return BuiltInType.UInt64;
                // Null signals an unknown name. Callers must check for it rather than expect an
                // exception.
                default: return BuiltInType.Null;
            }
        }

        #region Private Members
        /// <summary>
        /// Event arguments for the MethodCalled event.
        /// </summary>
        public class MethodCalledEventArgs : EventArgs
        {
            /// <summary>
            /// The session that triggered the event.
            /// </summary>
            private Session m_session;

            /// <summary>
            /// The object id.
            /// </summary>
            private NodeId m_objectId;

            /// <summary>
            /// The method id.
            /// </summary>
            private NodeId m_methodId;

            /// <summary>
            /// Should the core stack assume the event is handled.
            /// </summary>
            private bool m_handled;

            /// <summary>
            /// Initializes a new instance of the MethodCalledEventArgs class.
            /// </summary>
            /// <param name="session">The session.</param>
            /// <param name="objectId">The object id.</param>
            /// <param name="methodId">The method id.</param>
            internal MethodCalledEventArgs(Session session, NodeId objectId, NodeId methodId)
            {
                // The references are stored as given, with no null check or copy.
                m_session = session;
                m_objectId = objectId;
                m_methodId = methodId;
            }

            /// <summary>
            /// Gets the session.
            /// </summary>
            /// <value>The session.</value>
            public Session Session => m_session;

            /// <summary>
            /// Gets the object id.
            /// </summary>
            /// <value>The object id.</value>
            public NodeId ObjectId => m_objectId;

            /// <summary>
            /// Gets the method id.
            /// </summary>
            /// <value>The method id.</value>
            public NodeId MethodId => m_methodId;

            /// <summary>
            /// Gets or sets a value indicating whether the event is handled.
            /// </summary>
            /// <value><c>true</c> if event is handled; otherwise, <c>false</c>.</value>
            public bool Handled
            {
                // Handled starts false, so the event counts as unhandled unless a subscriber sets
                // it.
                get { return m_handled; }
                set { m_handled = value; }
            }
        }

        /// <summary>
        /// The event handler that is called when the specified method is called on the server.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MethodCalledEventArgs"/> instance containing the event data.</param>
        public delegate void MethodCalledEventHandler(object sender, MethodCalledEventArgs e);

        #endregion
        #region Unmanaged Wrappers

        /// <summary>
        /// Holds the platform id and the name of a server.
        /// </summary>
        private struct _SERVER_INFO_100
        {
            /// <summary>
            /// Field order and types mirror an unmanaged structure. Reordering or retyping fields
            /// breaks marshaling of the sequential layout.
            /// </summary>
            internal int sv100_platform_id;

            /// <summary>
            /// Marshaled as a pointer to a null-terminated UTF-16 string, not as an inline buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }
        #endregion
    }

}
