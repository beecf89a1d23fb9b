/*
 * Keeps two pieces of process-wide static state, a call counter and an initialized flag, that
 * every caller shares with no required call order. A second namespace holds stateless
 * single-purpose helpers. Each one wraps one language operation: casting an object to an OPC UA or
 * system type, allocating an array, reading an array length as nuint, fetching a runtime type
 * handle, or resetting a task awaiter to its default. The TryCast helpers return null on a
 * mismatch, while the Cast helpers throw.
 */
namespace SolriTia.Opc.Ua.Client
{
    internal class ShowLicense
    {
        public ShowLicense() { }

        /// <summary>
        /// Shared by every caller in the process. It starts at 0, so the first ShowPermission call
        /// returns 1, the second returns 2, and so on.
        /// </summary>
        private static int permission = 0;
        /// <summary>
        /// Starts true, so IsUAManagerInitialized reports true until SetUAManagerInitialized(false)
        /// is called.
        /// </summary>
        private static bool bUAManagerInitialized = true;

        /// <summary>
        /// Increments the shared counter before returning it, so the result equals the number of
        /// calls made so far in this process.
        /// </summary>
        public static int ShowPermission()
        {
            permission++;
            return permission;
        }

        public static bool IsUAManagerInitialized()
        {
            return bUAManagerInitialized;
        }

        /// <summary>
        /// Overwrites the shared flag. The last caller wins, and every later IsUAManagerInitialized
        /// call sees that value.
        /// </summary>
        public static void SetUAManagerInitialized(bool b)
        {
            bUAManagerInitialized = b;
        }
    }
}

namespace StreamCodec {
    internal sealed class ObjectTypeNodeCast {
        /// <summary>
        /// Uses the as operator, so a null or non-matching value yields null instead of throwing;
        /// callers must check the result.
        /// </summary>
        internal static Opc.Ua.ObjectTypeNode TryCast(object value) {
            return value as Opc.Ua.ObjectTypeNode;
        }
    }
    internal sealed class VariableTypeNodeCast {
        internal static Opc.Ua.VariableTypeNode TryCast(object value) {
            return value as Opc.Ua.VariableTypeNode;
        }
    }
    internal sealed class ByteJaggedArrayFactory {
        /// <summary>
        /// Allocates only the outer array, so each of its length slots is null until assigned. A
        /// negative length throws OverflowException.
        /// </summary>
        internal static byte[][] CreateArray(int length) {
            return new byte[length][];
        }
    }
    internal sealed class BoolTaskAwaiterReset {
        /// <summary>
        /// Assigns the default awaiter through the ref parameter, which drops the reference it held
        /// to its task.
        /// </summary>
        internal static void Reset(ref System.Runtime.CompilerServices.TaskAwaiter<bool> awaiter) {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<bool>);
        }
    }
    internal sealed class EventFilterTypeHandle {
        /// <summary>
        /// Returns the same handle that typeof(EventFilter).TypeHandle gives at the call site.
        /// </summary>
        internal static System.RuntimeTypeHandle GetTypeHandle() {
            return typeof(Opc.Ua.EventFilter).TypeHandle;
        }
    }
    internal sealed class OpCodeArrayFactory {
        internal static System.Reflection.Emit.OpCode[] CreateArray(int length) {
            return new System.Reflection.Emit.OpCode[length];
        }
    }
    internal sealed class ObjectArrayLength {
        /// <summary>
        /// Array.Length is never negative, so the conversion to nuint keeps the value; for example,
        /// a 5-element array gives 5.
        /// </summary>
        internal static nuint GetLength(object[] array) {
            return (nuint)array.Length;
        }
    }
    internal sealed class MonitoredItemNotificationCast {
        internal static Opc.Ua.MonitoredItemNotification TryCast(object value) {
            return value as Opc.Ua.MonitoredItemNotification;
        }
    }
    internal sealed class DataValueArrayLength {
        internal static nuint GetLength(Opc.Ua.DataValue[] array) {
            return (nuint)array.Length;
        }
    }
    internal sealed class SystemTypeCast {
        internal static System.Type TryCast(object value) {
            return value as System.Type;
        }
    }
    internal sealed class UIntArrayCast {
        /// <summary>
        /// Uses a direct cast: a null value returns null, but an object of any other type throws
        /// InvalidCastException, unlike the TryCast helpers.
        /// </summary>
        internal static uint[] Cast(object value) {
            return (uint[])value;
        }
    }
    internal sealed class SubscriptionAcknowledgementCollectionCast {
        internal static Opc.Ua.SubscriptionAcknowledgementCollection Cast(object value) {
            return (Opc.Ua.SubscriptionAcknowledgementCollection)value;
        }
    }
    internal sealed class ArgumentCollectionTypeHandle {
        internal static System.RuntimeTypeHandle GetTypeHandle() {
            return typeof(Opc.Ua.ArgumentCollection).TypeHandle;
        }
    }
    internal sealed class EncodeableCast {
        internal static Opc.Ua.IEncodeable TryCast(object value) {
            return value as Opc.Ua.IEncodeable;
        }
    }
    internal sealed class ObjectArrayFactory {
        internal static object[] CreateArray(int length) {
            return new object[length];
        }
    }
    internal sealed class SessionTaskAwaiterReset {
        internal static void Reset(ref System.Runtime.CompilerServices.TaskAwaiter<Opc.Ua.Client.Session> awaiter) {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<Opc.Ua.Client.Session>);
        }
    }
    internal sealed class ByteArrayCast {
        internal static byte[] TryCast(object value) {
            return value as byte[];
        }
    }
    internal sealed class DataValueArrayFactory {
        internal static Opc.Ua.DataValue[] CreateArray(int length) {
            return new Opc.Ua.DataValue[length];
        }
    }
    internal sealed class UIntArrayTypeHandle {
        internal static System.RuntimeTypeHandle GetTypeHandle() {
            return typeof(uint[]).TypeHandle;
        }
    }
    internal sealed class NodeIdTypeHandle {
        internal static System.RuntimeTypeHandle GetTypeHandle() {
            return typeof(Opc.Ua.NodeId).TypeHandle;
        }
    }
    internal sealed class ExtensionObjectArrayLength {
        internal static nuint GetLength(Opc.Ua.ExtensionObject[] array) {
            return (nuint)array.Length;
        }
    }
    internal sealed class ObjectArrayCast {
        internal static object[] Cast(object value) {
            return (object[])value;
        }
    }
    internal sealed class SubscriptionStateChangedHandlerCast {
        /// <summary>
        /// Delegate types do not convert into each other, so a handler of a different delegate type
        /// throws here even if its signature matches.
        /// </summary>
        internal static Opc.Ua.Client.SubscriptionStateChangedEventHandler Cast(object value) {
            return (Opc.Ua.Client.SubscriptionStateChangedEventHandler)value;
        }
    }
    internal sealed class ExtensionObjectArrayCast {
        internal static Opc.Ua.ExtensionObject[] TryCast(object value) {
            return value as Opc.Ua.ExtensionObject[];
        }
    }
    internal sealed class EventNotificationListCast {
        internal static Opc.Ua.EventNotificationList TryCast(object value) {
            return value as Opc.Ua.EventNotificationList;
        }
    }
    internal sealed class StringConcatenator {
        /// <summary>
        /// The + operator treats null as empty text, so Concat("a", null, "b", "c") returns "abc".
        /// </summary>
        internal static string Concat(string first, string second, string third, string fourth) {
            return first + second + third + fourth;
        }
    }
    internal sealed class SystemTypeArrayFactory {
        internal static System.Type[] CreateArray(int length) {
            return new System.Type[length];
        }
    }
    internal sealed class X509CertificateTaskAwaiterReset {
        internal static void Reset(ref System.Runtime.CompilerServices.TaskAwaiter<System.Security.Cryptography.X509Certificates.X509Certificate2> awaiter) {
            awaiter = default(System.Runtime.CompilerServices.TaskAwaiter<System.Security.Cryptography.X509Certificates.X509Certificate2>);
        }
    }
    internal sealed class EventFieldListCast {
        internal static Opc.Ua.EventFieldList TryCast(object value) {
            return value as Opc.Ua.EventFieldList;
        }
    }
    internal sealed class ByteArrayFactory {
        internal static byte[] CreateArray(int length) {
            return new byte[length];
        }
    }
    internal sealed class FileConfigurationCast {
        internal static SolriTia.Opc.Ua.Client.Log_Manager.FileConfiguration Cast(object value) {
            // Throws InvalidCastException for any non-null object that is not the logging
            // configuration type.
            return (SolriTia.Opc.Ua.Client.Log_Manager.FileConfiguration)value;
        }
    }
    internal sealed class ServiceResultExceptionCast {
        internal static Opc.Ua.ServiceResultException Cast(object value) {
            return (Opc.Ua.ServiceResultException)value;
        }
    }
}
