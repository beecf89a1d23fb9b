/*
 * Declares contracts only, with no behaviour: a callback for log consumers, an internal
 * logging-core interface, two timer-element interfaces of identical shape, and bit-flag enums for
 * connection state, configuration properties and message types.
 */
using SolriTia.Logger.SDK;
using QuareLia.Core.Scheduler;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
namespace SolriTia.Logger.SDK
{
    public interface ILogUser
    {
        void OnReciveLogNotification(string Message);
    }
    internal interface ILogCore
    {
        bool IsInitialized { get; }

        void Initialize(LogConfiguration objConfiguration);

        void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp);

        void TraceSystemInformation();

        void Release();
    }
}
namespace QuareLia.Core.Scheduler
{
    /// <summary>
    /// Both timer-element interfaces declare the same Name and Notify, so a class implementing both
    /// satisfies them with one pair of members unless it implements them explicitly.
    /// </summary>
    internal interface IWaitUntilTimerElement
    {
        string Name { get; }

        void Notify(object objValue);
    }
    internal interface ITimerElement
    {
        string Name { get; }

        void Notify(object objValue);
    }
}
namespace SolriTia.Logger.SDK
{
    [Flags]
    internal enum ConnectionStatus
    {
        /// <summary>
        /// NotYet is 0 and holds no bit, so only equality detects it; HasFlag(NotYet) is true for
        /// every value.
        /// </summary>
        NotYet = 0,
        IsConnecting = 1,
        Conneted = 2,
        IsDisconnecting = 4,
        Disconnected = 8,
        NotConnected = 0x10
    };
    [Flags]
    public enum FileConfigurationProperty
    {
        /// <summary>
        /// Level is 0 here and in WindowsConfigurationProperty, so OR-ing it into a mask changes
        /// nothing.
        /// </summary>
        Level = 0,
        FileName = 1,
        HeaderFile = 2,
        MessageFormat = 4,
        FileExtension = 8,
        FolderPath = 0x10,
        FileMaxSize = 0x20,
        BufferSize = 0x40,
        AutoSaveTimeOut = 0x80,
        AutoAppend = 0x100,
        MaximumFiles = 0x200
    }
    [Flags]
    public enum WindowsConfigurationProperty
    {
        Level = 0,
        LogName = 1,
        MachineName = 2,
        RetentionDay = 4,
        MaximumSize = 8,
        OverFlowAction = 0x10,
        CreateNew = 0x20
    }
    [Flags]
    public enum MessageType
    {
        /// <summary>
        /// Control is -1 with all bits set, so OR-ing it with any type yields -1.
        /// </summary>
        Control = -1,
        Error = 0,
        Warning = 1,
        Inform = 2,
        Debug = 4
    }
}
