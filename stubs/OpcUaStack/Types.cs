// Stand-in for the OPC UA stack (OPC Foundation packages are not served here): the built-in
// types of OPC UA that the toolkit and the DataHub library use. See StandInServer.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Opc.Ua
{
    /// <summary>Marks the values a notification or a structure carries.</summary>
    public interface IEncodeable { }

    /// <summary>A node id: a namespace index and a numeric, string, Guid or opaque identifier.</summary>
    public class NodeId : IEquatable<NodeId>
    {
        public NodeId(uint value) : this(value, 0) { }
        public NodeId(uint value, ushort namespaceIndex) { Identifier = value; NamespaceIndex = namespaceIndex; }
        public NodeId(string value, ushort namespaceIndex) { Identifier = value; NamespaceIndex = namespaceIndex; }
        public NodeId(object value, ushort namespaceIndex) { Identifier = value; NamespaceIndex = namespaceIndex; }

        /// <summary>Parses the text form "ns=2;s=Name", "i=85", "ns=1;g=…" or "b=…".</summary>
        public NodeId(string text)
        {
            NodeId parsed = Parse(text);
            Identifier = parsed.Identifier;
            NamespaceIndex = parsed.NamespaceIndex;
        }

        public ushort NamespaceIndex { get; }
        public object Identifier { get; }
        public static NodeId Null => new NodeId(0u);

        public static NodeId Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return Null;
            ushort ns = 0;
            string rest = text;
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int end = rest.IndexOf(';');
                if (end < 0 || !ushort.TryParse(rest.Substring(3, end - 3), out ns)) throw Invalid(text);
                rest = rest.Substring(end + 1);
            }
            if (rest.Length < 2 || rest[1] != '=') throw Invalid(text);
            string value = rest.Substring(2);
            switch (rest[0])
            {
                case 'i': return uint.TryParse(value, out uint number) ? new NodeId(number, ns) : throw Invalid(text);
                case 's': return new NodeId(value, ns);
                case 'g': return Guid.TryParse(value, out Guid guid) ? new NodeId(guid, ns) : throw Invalid(text);
                case 'b': return new NodeId(Convert.FromBase64String(value), ns);
                default: throw Invalid(text);
            }
        }

        static ServiceResultException Invalid(string text) =>
            new ServiceResultException(StatusCodes.BadNodeIdInvalid, "Invalid node id: " + text);

        public static bool IsNull(NodeId nodeId) =>
            nodeId is null || (nodeId.NamespaceIndex == 0 && (nodeId.Identifier is null || Equals(nodeId.Identifier, 0u) || Equals(nodeId.Identifier, string.Empty)));

        public static implicit operator NodeId(string text) => text == null ? null : Parse(text);
        public static implicit operator NodeId(uint value) => new NodeId(value);
        public static explicit operator NodeId(ExpandedNodeId value) => value?.InnerNodeId;

        public bool Equals(NodeId other) =>
            !(other is null) && NamespaceIndex == other.NamespaceIndex &&
            (Identifier is byte[] a && other.Identifier is byte[] b ? a.SequenceEqual(b) : Equals(Identifier, other.Identifier));
        public override bool Equals(object obj) => Equals(obj as NodeId);
        public override int GetHashCode() => NamespaceIndex ^ (Identifier is byte[] bytes ? bytes.Length : Identifier?.GetHashCode() ?? 0);
        public static bool operator ==(NodeId a, NodeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NodeId a, NodeId b) => !(a == b);

        public override string ToString()
        {
            string prefix = NamespaceIndex == 0 ? string.Empty : "ns=" + NamespaceIndex + ";";
            switch (Identifier)
            {
                case string s: return prefix + "s=" + s;
                case Guid g: return prefix + "g=" + g;
                case byte[] b: return prefix + "b=" + Convert.ToBase64String(b);
                default: return prefix + "i=" + Identifier;
            }
        }
    }

    /// <summary>A node id that may name its namespace by URI or sit on another server.</summary>
    public class ExpandedNodeId : IEquatable<ExpandedNodeId>
    {
        public ExpandedNodeId(NodeId nodeId) { InnerNodeId = nodeId; }
        public ExpandedNodeId(NodeId nodeId, string namespaceUri, uint serverIndex = 0) : this(nodeId) { NamespaceUri = namespaceUri; ServerIndex = serverIndex; }

        internal NodeId InnerNodeId { get; }
        public string NamespaceUri { get; }
        public uint ServerIndex { get; }
        public ushort NamespaceIndex => InnerNodeId?.NamespaceIndex ?? 0;
        public object Identifier => InnerNodeId?.Identifier;
        public bool IsAbsolute => NamespaceUri != null || ServerIndex > 0;

        /// <summary>The local node id, with a namespace URI looked up in the table; null when it is on another server or the URI is unknown.</summary>
        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable)
        {
            if (nodeId is null || nodeId.ServerIndex > 0) return null;
            if (nodeId.NamespaceUri == null) return nodeId.InnerNodeId;
            int index = namespaceTable?.GetIndex(nodeId.NamespaceUri) ?? -1;
            return index < 0 ? null : new NodeId(nodeId.Identifier, (ushort)index);
        }

        public static implicit operator ExpandedNodeId(NodeId nodeId) => nodeId is null ? null : new ExpandedNodeId(nodeId);

        public bool Equals(ExpandedNodeId other) =>
            !(other is null) && InnerNodeId == other.InnerNodeId && NamespaceUri == other.NamespaceUri && ServerIndex == other.ServerIndex;
        public override bool Equals(object obj) => Equals(obj as ExpandedNodeId);
        public override int GetHashCode() => InnerNodeId?.GetHashCode() ?? 0;
        public static bool operator ==(ExpandedNodeId a, ExpandedNodeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ExpandedNodeId a, ExpandedNodeId b) => !(a == b);
        public override string ToString() => (NamespaceUri == null ? string.Empty : "nsu=" + NamespaceUri + ";") + InnerNodeId;
    }

    /// <summary>A list of strings addressed by index, such as a server's namespace URIs.</summary>
    public class StringTable
    {
        readonly List<string> m_strings = new List<string>();
        public StringTable(IEnumerable<string> strings = null) { if (strings != null) m_strings.AddRange(strings); }
        public int Count => m_strings.Count;
        public int GetIndex(string value) => m_strings.IndexOf(value);
        public string GetString(uint index) => index < m_strings.Count ? m_strings[(int)index] : null;
    }

    public class NamespaceTable : StringTable
    {
        public NamespaceTable(IEnumerable<string> uris = null) : base(uris) { }
    }

    public class QualifiedName : IEquatable<QualifiedName>
    {
        public QualifiedName() : this(null, 0) { }
        public QualifiedName(string name) : this(name, 0) { }
        public QualifiedName(string name, ushort namespaceIndex) { Name = name; NamespaceIndex = namespaceIndex; }
        public string Name { get; }
        public ushort NamespaceIndex { get; }
        public static QualifiedName Null => new QualifiedName();
        public static bool IsNull(QualifiedName name) => name is null || string.IsNullOrEmpty(name.Name);
        public bool Equals(QualifiedName other) => !(other is null) && Name == other.Name && NamespaceIndex == other.NamespaceIndex;
        public override bool Equals(object obj) => Equals(obj as QualifiedName);
        public override int GetHashCode() => (Name?.GetHashCode() ?? 0) ^ NamespaceIndex;
        public static bool operator ==(QualifiedName a, QualifiedName b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(QualifiedName a, QualifiedName b) => !(a == b);
        public override string ToString() => NamespaceIndex == 0 ? Name : NamespaceIndex + ":" + Name;
    }

    public class LocalizedText
    {
        public LocalizedText(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    /// <summary>A 32-bit status: the top two bits give the severity (Good 00, Uncertain 01, Bad 10).</summary>
    public struct StatusCode : IEquatable<StatusCode>
    {
        public StatusCode(uint code) { Code = code; }
        public uint Code { get; }
        public static bool IsGood(StatusCode code) => (code.Code & 0xC0000000) == 0;
        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;
        public static bool IsUncertain(StatusCode code) => (code.Code & 0xC0000000) == 0x40000000;
        public static implicit operator StatusCode(uint code) => new StatusCode(code);
        public static explicit operator uint(StatusCode code) => code.Code;
        public bool Equals(StatusCode other) => Code == other.Code;
        public override bool Equals(object obj) => obj is StatusCode other && Equals(other);
        public override int GetHashCode() => (int)Code;
        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;
        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;
        public override string ToString() => StatusCodes.GetName(Code) ?? "0x" + Code.ToString("X8");
    }

    /// <summary>The standard status codes this stand-in and its callers use.</summary>
    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint Bad = 0x80000000;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadServerNotConnected = 0x800D0000;
        public const uint BadNothingToDo = 0x800F0000;
        public const uint BadCertificateInvalid = 0x80120000;
        public const uint BadUserAccessDenied = 0x801F0000;
        public const uint BadSessionClosed = 0x80260000;
        public const uint BadSubscriptionIdInvalid = 0x80280000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadMonitoredItemIdInvalid = 0x80420000;
        public const uint BadContinuationPointInvalid = 0x804A0000;
        public const uint BadHistoryOperationUnsupported = 0x80720000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadMethodInvalid = 0x80750000;
        public const uint BadArgumentsMissing = 0x80760000;
        public const uint BadEventIdUnknown = 0x809A0000;
        public const uint BadNoData = 0x809B0000;
        public const uint BadInvalidArgument = 0x80AB0000;
        public const uint BadConditionBranchAlreadyAcked = 0x80CF0000;
        public const uint BadConditionBranchAlreadyConfirmed = 0x80D00000;
        public const uint BadAggregateNotSupported = 0x80D50000;
        public const uint BadTooManyArguments = 0x80E50000;

        static Dictionary<uint, string> s_names;

        internal static string GetName(uint code)
        {
            s_names = s_names ?? typeof(StatusCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(field => (uint)field.GetValue(null), field => field.Name);
            return s_names.TryGetValue(code, out string name) ? name : null;
        }
    }

    /// <summary>The outcome of a service or operation; null stands for Good.</summary>
    public class ServiceResult
    {
        public ServiceResult(StatusCode code) { StatusCode = code; }
        public StatusCode StatusCode { get; }
        public static bool IsGood(ServiceResult result) => result is null || StatusCode.IsGood(result.StatusCode);
        public static bool IsNotGood(ServiceResult result) => !IsGood(result);
        public static bool IsBad(ServiceResult result) => !(result is null) && StatusCode.IsBad(result.StatusCode);
        public override string ToString() => StatusCode.ToString();
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint statusCode) : this(statusCode, new StatusCode(statusCode).ToString()) { }
        public ServiceResultException(uint statusCode, string message) : base(message) { StatusCode = statusCode; }
        public uint StatusCode { get; }

        public static ServiceResultException Create(uint code, string format, params object[] args) =>
            new ServiceResultException(code, Utils.Format(format, args));
    }

    public static class Utils
    {
        public static string Format(string text, params object[] args) => string.Format(CultureInfo.InvariantCulture, text, args);
        public static void Trace(string format, params object[] args) => System.Diagnostics.Trace.WriteLine(Format(format, args));
    }

    public enum BuiltInType
    {
        Null, Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float, Double, String, DateTime, Guid,
        ByteString, XmlElement, NodeId, ExpandedNodeId, StatusCode, QualifiedName, LocalizedText, ExtensionObject,
        DataValue, Variant, DiagnosticInfo, Number, Integer, UInteger, Enumeration
    }

    /// <summary>A built-in type with a value rank (-1 scalar, 1 one-dimensional array).</summary>
    public class TypeInfo
    {
        static readonly Type[] s_systemTypes =
        {
            null, typeof(bool), typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(string), typeof(DateTime), typeof(Guid),
            typeof(byte[]), typeof(XmlElement), typeof(NodeId), typeof(ExpandedNodeId), typeof(StatusCode),
            typeof(QualifiedName), typeof(LocalizedText), typeof(ExtensionObject), typeof(DataValue), typeof(Variant),
            typeof(DiagnosticInfo), typeof(double), typeof(long), typeof(ulong), typeof(int)
        };

        public TypeInfo(BuiltInType builtInType, int valueRank) { BuiltInType = builtInType; ValueRank = valueRank; }
        public BuiltInType BuiltInType { get; }
        public int ValueRank { get; }

        /// <summary>The type of a value; null for a null value.</summary>
        public static TypeInfo Construct(object value)
        {
            if (value == null) return null;
            Type type = value.GetType();
            int rank = -1;
            if (type.IsArray && type != typeof(byte[])) { type = type.GetElementType(); rank = 1; }
            if (type.IsEnum) return new TypeInfo(BuiltInType.Int32, rank);
            int index = Array.IndexOf(s_systemTypes, type, 1, (int)BuiltInType.DiagnosticInfo);
            return new TypeInfo(index < 0 ? BuiltInType.Variant : (BuiltInType)index, rank);
        }

        /// <summary>The built-in type of a data type node, following its supertypes up to a built-in one.</summary>
        public static BuiltInType GetBuiltInType(NodeId datatypeId, ITypeTable typeTree)
        {
            for (NodeId id = datatypeId; !NodeId.IsNull(id); id = typeTree?.FindSuperType(id))
            {
                if (id.NamespaceIndex == 0 && id.Identifier is uint number && number <= (uint)BuiltInType.Enumeration)
                    return number == (uint)BuiltInType.Enumeration ? BuiltInType.Int32 : (BuiltInType)number;
                if (typeTree == null) break;
            }
            return BuiltInType.Null;
        }

        public static Type GetSystemType(BuiltInType builtInType, int valueRank)
        {
            Type type = s_systemTypes[(int)builtInType] ?? typeof(object);
            return valueRank >= 0 ? type.MakeArrayType() : type;
        }

        /// <summary>Converts a value (or a Variant's value) to the type, element by element for arrays.</summary>
        public static object Cast(object value, TypeInfo typeInfo)
        {
            if (value is Variant variant) value = variant.Value;
            if (value == null || typeInfo == null) return value;
            Type target = GetSystemType(typeInfo.BuiltInType, -1);
            if (typeInfo.ValueRank >= 0 && value is Array source && !(value is byte[]))
            {
                Array result = Array.CreateInstance(target, source.Length);
                for (int ii = 0; ii < source.Length; ii++) result.SetValue(Cast(source.GetValue(ii), new TypeInfo(typeInfo.BuiltInType, -1)), ii);
                return result;
            }
            return target.IsInstanceOfType(value) || !(value is IConvertible) ? value : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static void Cast(ref Variant variant, object value, TypeInfo typeInfo) => variant = new Variant(Cast(value, typeInfo), typeInfo);

        public static object GetDefaultValue(NodeId dataType, int valueRank, ITypeTable typeTree)
        {
            BuiltInType builtInType = GetBuiltInType(dataType, typeTree);
            if (builtInType == BuiltInType.Null) return null;
            Type type = GetSystemType(builtInType, -1);
            if (valueRank >= 0) return Array.CreateInstance(type, 0);
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    public struct Variant
    {
        public Variant(object value) : this(value, TypeInfo.Construct(value)) { }
        public Variant(object value, TypeInfo typeInfo) { Value = value; TypeInfo = typeInfo; }
        public object Value { get; }
        public TypeInfo TypeInfo { get; }
        public override string ToString() => Value?.ToString();
    }

    public class DataValue : IEncodeable
    {
        public DataValue() { }
        public DataValue(Variant value) { WrappedValue = value; }
        public Variant WrappedValue { get; set; }
        public object Value { get => WrappedValue.Value; set => WrappedValue = new Variant(value); }
        public StatusCode StatusCode { get; set; }
        public DateTime SourceTimestamp { get; set; }
        public DateTime ServerTimestamp { get; set; }
        public ushort SourcePicoseconds { get; set; }
        public override string ToString() => Value + " (" + StatusCode + ")";
    }

    public class ExtensionObject
    {
        public ExtensionObject(object body) { Body = body; }
        public object Body { get; set; }
    }

    public class DiagnosticInfo { }

    /// <summary>An input or output argument of a method.</summary>
    public class Argument
    {
        public string Name { get; set; }
        public NodeId DataType { get; set; }
        public int ValueRank { get; set; } = -1;
        public object Value { get; set; }
        /// <summary>The value a caller gives the argument when it supplies none.</summary>
        public object DefaultValue { get; set; }
        public LocalizedText Description { get; set; }
    }

    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint EventNotifier = 12;
        public const uint Value = 13;
    }

    [Flags]
    public enum NodeClass
    {
        Unspecified = 0, Object = 1, Variable = 2, Method = 4, ObjectType = 8, VariableType = 16, ReferenceType = 32, DataType = 64, View = 128
    }

    public enum ServerState { Running, Failed, NoConfiguration, Suspended, Shutdown, Test, CommunicationFault, Unknown }
    public enum TimestampsToReturn { Source, Server, Both, Neither }

    [Flags]
    public enum DiagnosticsMasks { None = 0, All = 0x3FF }
}
