using System;
using System.Diagnostics;

namespace SolriTia.Logger.SDK
{
    /// <summary>
    /// Writes a log's traces to the event log named by its <see cref="WindowsLogConfiguration"/>,
    /// with the log's name as the event source. Under Mono, set MONO_EVENTLOG_TYPE=local:FOLDER to
    /// keep the entries in files.
    /// </summary>
    internal class CoreWindowsEventLog : ILogCore
    {
        private IOLog objLog = null;
        private WindowsLogConfiguration objWindowsConfig = null;
        private EventLog objEventLog = null;
        private bool bIsInitialized = false;

        public CoreWindowsEventLog(IOLog objLog)
        {
            this.objLog = objLog;
        }

        public bool IsInitialized
        {
            get { return bIsInitialized; }
        }

        /// <summary>
        /// Registers the event source when it is new. Without a configuration the log stays
        /// uninitialized and traces nothing.
        /// </summary>
        public void Initialize(LogConfiguration objConfiguration)
        {
            objWindowsConfig = objConfiguration as WindowsLogConfiguration;
            if (objWindowsConfig == null) return;
            try
            {
                if (!EventLog.SourceExists(objLog.LogName, objWindowsConfig.MachineName))
                {
                    EventSourceCreationData objSource = new EventSourceCreationData(objLog.LogName, objWindowsConfig.LogName);
                    objSource.MachineName = objWindowsConfig.MachineName;
                    EventLog.CreateEventSource(objSource);
                }
                objEventLog = new EventLog(objWindowsConfig.LogName, objWindowsConfig.MachineName, objLog.LogName);
                bIsInitialized = true;
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Initialize Event Log Failed! Error: ", ex.Message));
            }
        }

        /// <summary>
        /// Errors and warnings become entries of the same type, all other types information
        /// entries. The event ID must lie between 0 and 65535.
        /// </summary>
        public void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            if (!bIsInitialized || enumMessageType > objWindowsConfig.Level) return;
            EventLogEntryType enumEntryType = enumMessageType == MessageType.Error ? EventLogEntryType.Error
                : enumMessageType == MessageType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information;
            try
            {
                objEventLog.WriteEntry(string.Format("[{0}] {1} :: {2}", strTimeStamp, strSource, strMessage), enumEntryType, iID);
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Trace Event Failed! Error: ", ex.Message));
            }
        }

        public void TraceSystemInformation()
        {
            TraceLog("TraceSystemInformations", FileLog.GetSystemInformation(), MessageType.Control, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public void Release()
        {
            bIsInitialized = false;
            if (objEventLog != null) objEventLog.Close();
        }
    }
}
