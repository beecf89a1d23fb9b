using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace SolriTia.Logger.SDK
{
    /// <summary>
    /// The <see cref="IOLog"/> instance that manages the traces of the Logger.
    /// </summary>
    public sealed partial class IOLog
    {
        #region Variables
        #region Private
        /// <summary>
        /// Initialize accepts a license only when its MD5 hash, written as 32 lowercase hex digits,
        /// equals this value exactly; the comparison is ordinal and case-sensitive.
        /// </summary>
        private const string INTERNAL_LICENSE = "614bcc7981b2d9f13c8fb060636aee9e";
        private const string LOCAL_HOST_IP = "127.0.0.1";
        /// <summary>
        /// Ends every packet sent to the service. Field values are not escaped, so a source or
        /// message containing this sequence or "#|#" goes into the packet unchanged.
        /// </summary>
        private const string PACKET_SEPARATOR = "<>#<>";
        /// <summary>
        /// Separates the fields inside one packet. Several packet builders below write the literal
        /// "#|#" instead of this constant, so changing the value here does not change those
        /// packets.
        /// </summary>
        internal const string MESSAGE_SEPARATOR = "#|#";
        /// <summary>
        /// Each read fills at most 512 bytes, which is 256 UTF-16 characters. A longer reply from
        /// the service arrives over several callbacks, and each piece is passed to ExternalLog on
        /// its own.
        /// </summary>
        private const int RECIEVE_BUFFER_SIZE = 512;

        /// <summary>
        /// Shared by every instance. Once the license check sets it to true, nothing shown sets it
        /// back, and every static trace overload that checks it returns silently while it is false.
        /// </summary>
        private static bool bIsInitialized = false;
        private Socket objSocket = null;
        internal bool bUserRequireInternalLog = false;
        /// <summary>
        /// One receive buffer for each log, reused by every BeginReceive on that log's socket.
        /// </summary>
        private byte[] arrBufferBytes = new byte[RECIEVE_BUFFER_SIZE];
        /// <summary>
        /// Starts at NotYet. Code that needs the service treats every status other than Conneted as
        /// not connected and waits only while it is IsConnecting.
        /// </summary>
        private ConnectionStatus enumConnectionStatus = ConnectionStatus.NotYet;
        private ILogUser objUserApplication = null;
        /// <summary>
        /// Set by each new-named log whose constructor starts while the license has not yet been
        /// accepted. The last log built that way stays the main log, and the overloads that take no
        /// log name write to it, so it is null until the first such log has registered.
        /// </summary>
        private static IOLog objMainLog = null;

        private FileLogConfiguration objFileConfiguration = null;
        private WindowsLogConfiguration objWindowsConfiguration = null;

        /// <summary>
        /// Both dictionaries are created by the first constructor call and are null before it.
        /// dicAllLogs maps log names to logs; dicPortLogNameMapping maps both "HandleN" keys and
        /// socket-handle strings to log names.
        /// </summary>
        private static Dictionary<string, IOLog> dicAllLogs = null;
        private static Dictionary<string, string> dicPortLogNameMapping = null;

        /// <summary>
        /// Set once a core file or event logger reports that it initialized locally.
        /// </summary>
        private bool bIsAutoInitialized = false;

        private ILogCore objCoreFileLogger = null;
        private ILogCore objCoreWindowsLogger = null;
        /// <summary>
        /// Incremented under the lock on dicAllLogs, so each registered log gets a different handle
        /// number.
        /// </summary>
        private static int nbrLogs = 0;

        /// <summary>
        /// True for an instance built with a name that was already registered.
        /// </summary>
        private bool bIsReleased = false;
        private string strLogName = "";

        /// <summary>
        /// Read only when a constructor call is made. Changing DefaultPortNumber affects logs built
        /// later, not logs that already exist.
        /// </summary>
        private static int nbrDefaultPortNumber = 8000;

        #endregion
        #endregion

        #region Constructor/Distructor
        private string strHandle = "";
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig) : this(strLicense, objILogUser, objFileConfig, null, nbrDefaultPortNumber) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, bool bUserRequireInternalLog) : this(strLicense, objILogUser, objFileConfig, null, nbrDefaultPortNumber, bUserRequireInternalLog) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrDefaultPortNumber) { }
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, bool bUserRequireInternalLog) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrDefaultPortNumber, bUserRequireInternalLog) { }
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, int nbrTCPPort) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrTCPPort, false) { }

        /// <summary>
        /// A log built without a name is named after the process.
        /// </summary>
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, int nbrTCPPort, bool bUserRequireInternalLog) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrTCPPort, bUserRequireInternalLog, System.Diagnostics.Process.GetCurrentProcess().ProcessName) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, string strName) : this(strLicense, objILogUser, objFileConfig, null, nbrDefaultPortNumber, strName) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, bool bUserRequireInternalLog, string strName) : this(strLicense, objILogUser, objFileConfig, null, nbrDefaultPortNumber, bUserRequireInternalLog, strName) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, string strName) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrDefaultPortNumber, strName) { }

        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, bool bUserRequireInternalLog, string strName) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrDefaultPortNumber, bUserRequireInternalLog, strName) { }
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, int nbrTCPPort, string strName) : this(strLicense, objILogUser, objFileConfig, objWindowsConfig, nbrTCPPort, false, strName) { }

        /// <summary>
        /// Main constructor that every other overload leads to. A name already present in
        /// DefinedLogs gives an instance that is only marked released: it is not registered, keeps
        /// no configuration and never connects. The license check runs before the null check on the
        /// file configuration, so a throw still leaves the license state updated.
        /// </summary>
        public IOLog(string strLicense, ILogUser objILogUser, FileLogConfiguration objFileConfig, WindowsLogConfiguration objWindowsConfig, int nbrTCPPort, bool bUserRequireInternalLog, string strName)
        {
            bool bFirstlog = false;
            if (!bIsInitialized)
            {
                Initialize(strLicense);
                bFirstlog = true;
            }

#region handle the multiple logger
            if (dicAllLogs == null)
            {
                dicAllLogs = new Dictionary<string, IOLog>();
                dicPortLogNameMapping = new Dictionary<string, string>();
            }
            // Dictionary lookups throw ArgumentNullException on a null key, so a null name fails
            // here before anything is registered.
            if (dicAllLogs.ContainsKey(strName))
            {
                bIsReleased = true;
            }
            else
            {
                // Only checked for new names; a duplicate name returns earlier without this check.
                if (objFileConfig == null)
                {
                    throw new ArgumentNullException("The file log configuration cannot be null.");
                }

                strLogName = strName;
                // Registration happens before the connection starts, so the socket callbacks can
                // find this instance through the two dictionaries.
                lock (dicAllLogs)
                {
                    dicAllLogs[strName] = this;
                    // The counter gives each registered log its own key, for example "Handle0" for
                    // the first log and "Handle1" for the second.
                    strHandle = "Handle" + (nbrLogs++).ToString();
                    dicPortLogNameMapping[strHandle] = strLogName;
                }

                // Only when this constructor call found the license not yet accepted.
                if (bFirstlog) { objMainLog = this; }
#endregion
                objUserApplication = objILogUser;
                objFileConfiguration = objFileConfig;
                objWindowsConfiguration = objWindowsConfig;

                // Internal logging and the TCP service are alternatives. With internal logging the
                // log never opens a socket and its status stays NotYet. Otherwise Connect returns
                // at once if the license was refused, which also leaves the status at NotYet.
                if (bUserRequireInternalLog)
                {
                    // The constructor parameter with the same name hides this field, which is why
                    // the assignment uses this.
                    this.bUserRequireInternalLog = true;
                    InitializeTheFileLog(this, objFileConfig);
                    InitializeTheWindowsLog(this, objWindowsConfig);
                }
                else
                {
                    Connect(nbrTCPPort, this);
                }
            }
        }
        #endregion

        #region Properties
        public FileLogConfiguration FileConfiguration { get { return objFileConfiguration; } }
        public string LogName { get { return strLogName; } }
        public WindowsLogConfiguration WindowsConfiguration { get { return objWindowsConfiguration; } }
        public static int DefaultPortNumber { get { return nbrDefaultPortNumber; } set { nbrDefaultPortNumber = value; } }
        /// <summary>
        /// Returns the live shared dictionary itself, or null before any log has been constructed.
        /// </summary>
        public static Dictionary<string, IOLog> DefinedLogs { get { return dicAllLogs; } }
        #endregion

        #region Methods
        /// <summary>
        /// Tracing the system informations. The system will be inform which application is the sources
        /// of the traces and what is its file log name, event log name that is receiving the informations.
        /// </summary>
        public static void TraceSystemInformations()
        {
            // The main log is null until a log has been registered, which the called overload
            // receives as is.
            TraceSystemInformations(objMainLog);
        }

        /// <summary>
        /// Tracing the system informations with a predefined log
        /// </summary>
        /// <param name="strName">the name of the log to trace the information</param>
        public static void TraceSystemInformations(string strName)
        {
            // An unknown name is ignored silently, and a null name throws from ContainsKey.
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strName))
            {
                TraceSystemInformations(dicAllLogs[strName]);
            }
        }

        /// <summary>
        /// While connected the service traces the system information itself; otherwise the core
        /// loggers of the log do. A null or released log is ignored, and so is every log while the
        /// license has not been accepted.
        /// </summary>
        private static void TraceSystemInformations(IOLog objLog)
        {
            if (!bIsInitialized) return;
            if (objLog == null || objLog.bIsReleased) return;
            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(objLog, GetTraceSystemInformation());
            }
            else
            {
                if (objLog.objCoreFileLogger != null) objLog.objCoreFileLogger.TraceSystemInformation();
                if (objLog.objCoreWindowsLogger != null) objLog.objCoreWindowsLogger.TraceSystemInformation();
            }
        }

        /// <summary>
        /// Ends this log: the service is told and the connection closed, the core loggers save and
        /// close their output, and later traces to this log are dropped. The name stays taken.
        /// </summary>
        public void Release()
        {
            if (bIsReleased) return;
            bIsReleased = true;
            if (enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(this, GetRelease());
                // The service then closes its side, and the pending receive closes the socket.
                objSocket.Shutdown(SocketShutdown.Send);
            }
            if (objCoreFileLogger != null) objCoreFileLogger.Release();
            if (objCoreWindowsLogger != null) objCoreWindowsLogger.Release();
        }

        #region Log
        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the system log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType)
        {
            // Every static overload with this check drops the trace silently while the license has
            // not been accepted.
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, 0, DateTime.Now);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the system log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, idMessage, DateTime.Now);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the system log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="date">the time at wich the traces occure</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, System.DateTime date)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, 0, date);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="date">the date and time at wich the traces occure</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage, System.DateTime date)
        {
            if (!bIsInitialized) return;
            // The timestamp is sent as text with seconds precision and no time zone; sub-second
            // parts are dropped.
            TraceLog(objMainLog, strSource, strMessage, enumMessageType, idMessage, date.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in file log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, long lTimeStamp)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, 0, lTimeStamp);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in file log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage, long lTimeStamp)
        {
            if (!bIsInitialized) return;
            // FromBinary restores the DateTime together with its Kind, as written by ToBinary.
            TraceLog(strSource, strMessage, enumMessageType, idMessage, DateTime.FromBinary(lTimeStamp));
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the shared log
        /// </summary>
        /// <param name="strName">The name of the log in the dictionary of logger</param>
        /// <param name="strSource">The file name of the journal that contains the code of the traces</param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="iID">Identifier of the trace, generally an integer</param>
        /// <param name="strTimeStamp">The string that represent the moment at wich the traces happen</param>
        public static void TraceLog(string strName, string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            // An unknown log name drops the trace without any error.
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strName))
            {
                TraceLog(dicAllLogs[strName], strSource, strMessage, enumMessageType, iID, strTimeStamp);
            }
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, string strName)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType,0, DateTime.Now, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage, string strName)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, idMessage, DateTime.Now, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="date">the time at wich the traces occure</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, System.DateTime date, string strName)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, 0, date, strName);
        }
	
        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, long lTimeStamp, string strName)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, 0, lTimeStamp, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage, long lTimeStamp, string strName)
        {
            if (!bIsInitialized) return;
            TraceLog(strSource, strMessage, enumMessageType, idMessage, DateTime.FromBinary(lTimeStamp), strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Log for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="date">The <see cref="DateTime"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int idMessage, System.DateTime date, string strName)
        {
            if (!bIsInitialized) return;
            // Same timestamp text as the overloads that target the main log, so every log receives
            // one format.
            string strTimeStamp = date.ToString("yyyy-MM-dd HH:mm:ss");
            TraceLog(strName, strSource, strMessage, enumMessageType, idMessage, strTimeStamp);
        }

        /// <summary>
        /// While connected the trace goes to the service; otherwise the core file logger writes it.
        /// A null or released log drops the trace, and so does every log while the license has not
        /// been accepted.
        /// </summary>
        private static void TraceLog(IOLog objLog, string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            if (!bIsInitialized) return;
            if (objLog == null || objLog.bIsReleased) return;
            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(objLog, GetTraceLog(strSource, strMessage, enumMessageType, iID, strTimeStamp));
            }
            else if (objLog.objCoreFileLogger != null)
            {
                objLog.objCoreFileLogger.TraceLog(strSource, strMessage, enumMessageType, iID, strTimeStamp);
            }
        }
        #endregion
        #region Event
        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the event log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, DateTime.Now);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the event log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, idMessage, DateTime.Now);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the event log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="date">the time at wich the traces occure</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, System.DateTime date)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, date);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="date">the date and time at wich the traces occure</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage, System.DateTime date)
        {
            if (!bIsInitialized) return;
            TraceEvent(objMainLog, strSource, strMessage, enumMessageType, idMessage, date.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the event log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, long lTimeStamp)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, lTimeStamp);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the event log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage, long lTimeStamp)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, idMessage, DateTime.FromBinary(lTimeStamp));
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Event"/> type in the shared log
        /// </summary>
        /// <param name="strName">The name of the log in the dictionary of logger</param>
        /// <param name="strSource">The file name of the journal that contains the code of the traces</param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="iID">Identifier of the trace, generally an integer</param>
        /// <param name="strTimeStamp">The string that represent the moment at wich the traces happen</param>
        public static void TraceEvent(string strName, string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strName))
            {
                TraceEvent(dicAllLogs[strName], strSource, strMessage, enumMessageType, iID, strTimeStamp);
            }
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, string strName)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, DateTime.Now, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage, string strName)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, idMessage, DateTime.Now, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="date">the time at wich the traces occure</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, System.DateTime date, string strName)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, date, strName);
        }
	
        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, long lTimeStamp, string strName)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, 0, lTimeStamp, strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="lTimeStamp">The <see cref="DateTime.ToBinary()"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage, long lTimeStamp, string strName)
        {
            if (!bIsInitialized) return;
            TraceEvent(strSource, strMessage, enumMessageType, idMessage, DateTime.FromBinary(lTimeStamp), strName);
        }

        /// <summary>
        /// Traces the text as a <see cref="MessageType.Log"/> type in the log
        /// </summary>
        /// <param name="strSource">The sources of the traces, it's better to put the file nameof the journal that contains the code of the traces </param>
        /// <param name="strMessage">The text that represent the message to log</param>
        /// <param name="enumMessageType">The <see cref="MessageType"/>generally set to Event for these trace</param>
        /// <param name="idMessage">Identifier of the trace, generally an integer</param>
        /// <param name="date">The <see cref="DateTime"/> that represent the moment at wich the traces happen</param>
        /// <param name="strName">The name of the log into the log shared dictionary <see cref="DefinedLogs"/></param>
        public static void TraceEvent(string strSource, string strMessage, MessageType enumMessageType, int idMessage, System.DateTime date, string strName)
        {
            if (!bIsInitialized) return;
            string strTimeStamp = date.ToString("yyyy-MM-dd HH:mm:ss");
            TraceEvent(strName, strSource, strMessage, enumMessageType, idMessage, strTimeStamp);
        }

        /// <summary>
        /// While connected the trace goes to the service; otherwise the core event logger writes
        /// it. A null or released log drops the trace, and so does every log while the license has
        /// not been accepted.
        /// </summary>
        private static void TraceEvent(IOLog objLog, string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            if (!bIsInitialized) return;
            if (objLog == null || objLog.bIsReleased) return;
            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(objLog, GetTraceEvent(strSource, strMessage, enumMessageType, iID, strTimeStamp));
            }
            else if (objLog.objCoreWindowsLogger != null)
            {
                objLog.objCoreWindowsLogger.TraceLog(strSource, strMessage, enumMessageType, iID, strTimeStamp);
            }
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Updates the configuration of the event log for the shared trace. The
        /// <paramref name="strLogName"/> acts like a key in the dictionary <see cref="DefinedLogs"/>
        /// </summary>
        /// <param name="strLogName">The key that identify the <see cref="IOLog"/> within the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="objNewConfiguration">The new configuration of the event log <see cref="WindowsLogConfiguration"/></param>
        /// <returns>True if the modification occurs otherwise return false</returns>
        public static bool UpdateLogConfiguration(string strLogName, WindowsLogConfiguration objNewConfiguration)
        {
            // Returns false only when no log has this name.
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                IOLog objLog = dicAllLogs[strLogName];
                // Each property is sent as its own change. The results of the single changes are
                // ignored, so true only means the name was found. A null configuration throws
                // here.
                ChangeLogConfiguration(objLog, WindowsConfigurationProperty.Level, objNewConfiguration.Level.ToString());
                ChangeLogConfiguration(objLog, WindowsConfigurationProperty.LogName, objNewConfiguration.LogName);
                ChangeLogConfiguration(objLog, WindowsConfigurationProperty.MachineName, objNewConfiguration.MachineName);
                ChangeLogConfiguration(objLog, WindowsConfigurationProperty.RetentionDay, objNewConfiguration.RetentionDay.ToString());
                ChangeLogConfiguration(objLog, WindowsConfigurationProperty.MaximumSize, objNewConfiguration.MaximumSize.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the configuration of the file log for the shared trace. The
        /// <paramref name="strLogName"/> acts like a key in the dictionary <see cref="DefinedLogs"/>
        /// </summary>
        /// <param name="strLogName">The key that identify the <see cref="IOLog"/> within the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="objNewConfiguration">The new configuration of the file log <see cref="FileLogConfiguration"/></param>
        /// <returns>True if the modification occurs otherwise return false</returns>
        public static bool UpdateLogConfiguration(string strLogName, FileLogConfiguration objNewConfiguration)
        {
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                IOLog objLog = dicAllLogs[strLogName];
                // Eleven separate changes, each of which may wait for the connection and send one
                // packet. The result is true whenever the name exists, even if some changes were
                // refused.
                ChangeLogConfiguration(objLog, FileConfigurationProperty.AutoAppend, objNewConfiguration.AutoAppend.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.BufferSize, objNewConfiguration.BufferSize.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.AutoSaveTimeOut, objNewConfiguration.AutoSaveTimeOut.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.FileExtension, objNewConfiguration.FileExtension.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.FileMaxSize, objNewConfiguration.FileMaxSize.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.FileName, objNewConfiguration.FileName.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.FolderPath, objNewConfiguration.FolderPath.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.HeaderFile, objNewConfiguration.HeaderFile.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.Level, objNewConfiguration.Level.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.MaximumFiles, objNewConfiguration.MaximumFiles.ToString());
                ChangeLogConfiguration(objLog, FileConfigurationProperty.MessageFormat, objNewConfiguration.MessageFormat.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Change the configuration of the event log for the shared trace. The
        /// <paramref name="strLogName"/> acts like a key in the dictionary <see cref="DefinedLogs"/>
        /// </summary>
        /// <param name="strLogName">The key that identify the <see cref="IOLog"/> within the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="enumProperty">The property to change <see cref="WindowsConfigurationProperty"/></param>
        /// <param name="strNewValue">The new value of the property</param>
        /// <returns>True if the modification occurs otherwise return false</returns>
        public static bool ChangeLogConfiguration(string strLogName, WindowsConfigurationProperty enumProperty, string strNewValue)
        {
            // Unknown names return false without logging anything.
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                return ChangeLogConfiguration(dicAllLogs[strLogName], enumProperty, strNewValue);
            }
            return false;
        }

        /// <summary>
        /// Change the configuration of the file log for the shared trace. The
        /// <paramref name="strLogName"/> acts like a key in the dictionary <see cref="DefinedLogs"/>
        /// </summary>
        /// <param name="strLogName">The key that identify the <see cref="IOLog"/> within the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="enumProperty">The property to change <see cref="FileConfigurationProperty"/></param>
        /// <param name="strNewValue">The new value of the property</param>
        /// <returns>True if the modification occurs otherwise return false</returns>
        public static bool ChangeLogConfiguration(string strLogName, FileConfigurationProperty enumProperty, string strNewValue)
        {
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                return ChangeLogConfiguration(dicAllLogs[strLogName], enumProperty, strNewValue);
            }
            return false;
        }

        /// <summary>
        /// The configuration object validates and stores the value first; if it refuses, the reason
        /// goes to ExternalLog and the result is false. Level changes go through ChangeLogLevel.
        /// Other properties are sent to the service only while connected. When the log is not
        /// connected, or the license was refused, the new value stays in the local configuration
        /// and the method still returns true.
        /// </summary>
        internal static bool ChangeLogConfiguration(IOLog objLog, FileConfigurationProperty enumProperty, string strNewValue)
        {
            try
            {
                string strError = string.Empty;
                if (objLog.objFileConfiguration.ChangeProperty(enumProperty, strNewValue, out strError))
                {
                    if(enumProperty ==  FileConfigurationProperty.Level)
                    {
                        // Enum.Parse accepts a member name or a numeric string. If it throws, the
                        // catch below logs the error and the method returns false.
                        ChangeLogLevel(objLog, (MessageType)Enum.Parse(typeof(MessageType), strNewValue));
                    }
                    else
                    {
                        if(bIsInitialized)
                        {
                            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
                            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
                            {
                                SendData(objLog, GetChangeFileConfiguration(enumProperty, strNewValue));
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    ExternalLog(objLog, "Unable to change the file log configuration. Error: " + strError);
                }
            }
            catch (Exception ex)
            {
                ExternalLog(objLog, "Unable to change the file log configuration. Error: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// The event log counterpart of the file log change above.
        /// </summary>
        internal static bool ChangeLogConfiguration(IOLog objLog, WindowsConfigurationProperty enumProperty, string strNewValue)
        {
            try
            {
                string strError = string.Empty;
                if (objLog.objWindowsConfiguration.ChangeProperty(enumProperty, strNewValue, out strError))
                {
                    if (enumProperty == WindowsConfigurationProperty.Level)
                    {
                        ChangeEventLevel(objLog, (MessageType)Enum.Parse(typeof(MessageType), strNewValue));
                    }
                    else if (bIsInitialized)
                    {
                        while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
                        if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
                        {
                            SendData(objLog, GetChangeEventConfiguration(enumProperty, strNewValue));
                        }
                    }
                    return true;
                }
                else
                {
                    ExternalLog(objLog, "Unable to change the event log configuration. Error: " + strError);
                }
            }
            catch (Exception ex)
            {
                ExternalLog(objLog, "Unable to change the event log configuration. Error: " + ex.Message);
            }
            return false;
        }

        private static byte[] GetChangeFileConfiguration(FileConfigurationProperty enumProperty, string strNewValue)
        {
            // Example: FileName with the value "app" gives
            // "ChangeFileConfiguration#|#FileName#|#app<>#<>". The property is sent by its enum
            // member name.
            return GetBytes("ChangeFileConfiguration#|#" + enumProperty.ToString() + "#|#" + strNewValue + "<>#<>");
        }

        private static byte[] GetChangeEventConfiguration(WindowsConfigurationProperty enumProperty, string strNewValue)
        {
            return GetBytes("ChangeEventConfiguration#|#" + enumProperty.ToString() + "#|#" + strNewValue + "<>#<>");
        }
        /// <summary>
        /// Change the level of traces for the shared log <see cref="DefinedLogs"/>, the file and the event
        /// log are affected
        /// </summary>
        /// <param name="strLogName">The key name of the log in the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="enumNewLevel">The <see cref="MessageType"/> which allow only the messages greater and equal than it </param>
        /// <returns>True if the modification is done otherwise return False</returns>
        public static bool ChangeLogLevel(string strLogName, MessageType enumNewLevel)
        {
            // Unknown names return false. The change affects the file level of the named log.
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                return ChangeLogLevel(dicAllLogs[strLogName], enumNewLevel);
            }
            return false;
        }

        /// <summary>
        /// Change the level of traces for the shared log <see cref="DefinedLogs"/>, only the event
        /// log are affected
        /// </summary>
        /// <param name="strLogName">The key name of the log in the shared dictionary <see cref="DefinedLogs"/></param>
        /// <param name="enumNewLevel">The <see cref="MessageType"/> which allow only the messages greater and equal than it </param>
        /// <returns>True if the modification is done otherwise return False</returns>
        public static bool ChangeEventLevel(string strLogName, MessageType enumNewLevel)
        {
            if (dicAllLogs != null && dicAllLogs.ContainsKey(strLogName))
            {
                return ChangeEventLevel(dicAllLogs[strLogName], enumNewLevel);
            }
            return false;
        }

        /// <summary>
        /// Needs an accepted license. When connected, the new level is sent to the service and then
        /// stored locally. When not connected, only a log whose local core logger initialized
        /// stores the level; any other log reports the problem and returns false.
        /// </summary>
        internal static bool ChangeLogLevel(IOLog objLog, MessageType enumNewLevel)
        {
            if (!bIsInitialized) return false;
            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(objLog, GetChangeLogLevel(enumNewLevel));
                objLog.objFileConfiguration.Level = enumNewLevel;
            }
            else
            {
                if (objLog.bIsAutoInitialized)
                {
                    objLog.objFileConfiguration.Level = enumNewLevel;
                }
                else
                {
                    ExternalLog(objLog, "Unable to change the log level " +
                        " because the log don't have any configuration. You must send a log configuration first.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The event log counterpart of ChangeLogLevel.
        /// </summary>
        internal static bool ChangeEventLevel(IOLog objLog, MessageType enumNewLevel)
        {
            if (!bIsInitialized) return false;
            while (objLog.enumConnectionStatus == ConnectionStatus.IsConnecting) System.Threading.Thread.Sleep(30);
            if (objLog.enumConnectionStatus == ConnectionStatus.Conneted)
            {
                SendData(objLog, GetChangeEventLevel(enumNewLevel));
                objLog.objWindowsConfiguration.Level = enumNewLevel;
            }
            else if (objLog.bIsAutoInitialized && objLog.objWindowsConfiguration != null)
            {
                objLog.objWindowsConfiguration.Level = enumNewLevel;
            }
            else
            {
                ExternalLog(objLog, "Unable to change the event level " +
                    " because the log don't have any configuration. You must send a log configuration first.");
                return false;
            }
            return true;
        }

        private static byte[] GetChangeLogLevel(MessageType enumNewLevel)
        {
            // Example: MessageType.Log gives "ChangeFileLevel#|#Log<>#<>". String concatenation
            // writes the enum member name.
            return GetBytes("ChangeFileLevel#|#" + enumNewLevel + PACKET_SEPARATOR);
        }

        private static byte[] GetChangeEventLevel(MessageType enumNewLevel)
        {
            return GetBytes("ChangeEventLevel#|#" + enumNewLevel + PACKET_SEPARATOR);
        }

        #endregion

        #region Connection methods

        /// <summary>
        /// The license is encoded as UTF-16 little-endian and hashed with MD5, and each of the 16
        /// hash bytes becomes two lowercase hex digits. A wrong license changes nothing, so a later
        /// constructor can retry. A null license throws from GetBytes.
        /// </summary>
        internal static void Initialize(string strLicense)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5CrypoProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(strLicense);
            bytes = md5CrypoProvider.ComputeHash(bytes);
            string strPassword = "";
            foreach (byte by in bytes)
            {
                strPassword += by.ToString("x2");
            }
            if (INTERNAL_LICENSE == strPassword)
            {
                bIsInitialized = true;
            }
        }

        /// <summary>
        /// Opens an asynchronous connection to the logging service on IPv4 loopback at the given
        /// port. A log that is already connected is shut down, then closed after a 100 ms pause,
        /// before its new socket is created. The method returns before the connection completes.
        /// </summary>
        internal static void Connect(int nbrPort, IOLog objLog)
        {
            if (!bIsInitialized) { return; }
            try
            {
                if (objLog.objSocket != null && objLog.objSocket.Connected)
                {
                    objLog.objSocket.Shutdown(SocketShutdown.Both);
                    System.Threading.Thread.Sleep(100);
                    objLog.objSocket.Close();
                }

                // The status must be IsConnecting before BeginConnect. Configuration and level
                // changes poll this status and wait until it leaves IsConnecting.
                objLog.enumConnectionStatus = ConnectionStatus.IsConnecting;
                objLog.objSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // The callbacks receive only the socket, so its handle, as a decimal string, is
                // mapped to the log name. The entry is added before BeginConnect because the
                // callback may run as soon as the connection completes.
                dicPortLogNameMapping[objLog.objSocket.Handle.ToString()] = objLog.strLogName;

                IPEndPoint objLocalEndp = new IPEndPoint(IPAddress.Parse(LOCAL_HOST_IP), nbrPort);
                // Nagle's algorithm stays enabled, so small packets can reach the service combined
                // in one segment; each packet ends with PACKET_SEPARATOR.
                objLog.objSocket.NoDelay = false;
                AsyncCallback objConnectCallback = new AsyncCallback(OnConnect);
                objLog.objSocket.BeginConnect(objLocalEndp, objConnectCallback, objLog.objSocket);
            }
            catch (Exception ex)
            {
                ExternalLog(objLog, "Connect Failed! Error: " + ex.Message);
            }
        }

        /// <summary>
        /// On success the service receives the program identification and the configurations,
        /// then replies are read. On failure the log falls back to its core loggers.
        /// </summary>
        private static void OnConnect(IAsyncResult objAsyncResult)
        {
            Socket objSocket = (Socket)objAsyncResult.AsyncState;
            IOLog objLog = dicAllLogs[dicPortLogNameMapping[objSocket.Handle.ToString()]];
            try
            {
                objSocket.EndConnect(objAsyncResult);
                SendData(objLog, GetBytes(GetProgramParamters(objLog.strLogName)));
                SendData(objLog, GetBytes(GetConfiguration(objLog.objFileConfiguration)));
                if (objLog.objWindowsConfiguration != null)
                {
                    SendData(objLog, GetBytes(GetConfiguration(objLog.objWindowsConfiguration)));
                }
                objLog.enumConnectionStatus = ConnectionStatus.Conneted;
                SetupRecieveCallback(objSocket);
            }
            catch (Exception ex)
            {
                ExternalLog(objLog, "Connect Failed! Error: " + ex.Message);
                InitializeTheFileLog(objLog, objLog.objFileConfiguration);
                InitializeTheWindowsLog(objLog, objLog.objWindowsConfiguration);
                objLog.enumConnectionStatus = ConnectionStatus.NotConnected;
            }
        }

        private static void SendData(IOLog objLog, byte[] arrData)
        {
            try
            {
                objLog.objSocket.Send(arrData);
            }
            catch (Exception ex)
            {
                ExternalLog(objLog, "Send Data Failed! Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Hands a reply of the service, or a problem of the log, to the user application.
        /// </summary>
        private static void ExternalLog(IOLog objLog, string strMessage)
        {
            if (objLog != null && objLog.objUserApplication != null)
            {
                objLog.objUserApplication.OnReciveLogNotification(strMessage);
            }
        }

        internal void LogInternal(string strMessage)
        {
            ExternalLog(this, strMessage);
        }

        /// <summary>
        /// Finds the log through the socket handle. Data on a socket whose handle has no registered
        /// log is not processed. A read of zero bytes means the service closed the connection: the
        /// log becomes NotConnected and its socket is closed without another receive. Any other
        /// read is decoded as UTF-16, passed to ExternalLog, and followed by a new receive.
        /// </summary>
        private static void OnRecievedData(IAsyncResult objAsyncResult)
        {
            Socket objListener = (Socket)objAsyncResult.AsyncState;
            string strKey = objListener.Handle.ToString();
            if (dicPortLogNameMapping.ContainsKey(strKey))
            {
                if (dicAllLogs.ContainsKey(dicPortLogNameMapping[strKey]))
                {
                    IOLog objLog = dicAllLogs[dicPortLogNameMapping[strKey]];
                    try
                    {
                        int iRead = objListener.EndReceive(objAsyncResult);
                        if (iRead > 0)
                        {
                            ExternalLog(objLog, GetString(objLog.arrBufferBytes, 0, iRead));
                            SetupRecieveCallback(objListener);
                        }
                        else
                        {
                            objLog.enumConnectionStatus = ConnectionStatus.NotConnected;
                            objListener.Shutdown(SocketShutdown.Both);
                            objListener.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // After an exception no new receive is started, so this socket delivers
                        // nothing more.
                        ExternalLog(objLog, "Receive Data Failed! Error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Starts one receive into the log's single buffer. Only one receive is pending at a time
        /// because the next one starts from the completion callback, after the data has been
        /// decoded.
        /// </summary>
        private static void SetupRecieveCallback(Socket objSocket)
        {
            string strKey = objSocket.Handle.ToString();
            if (dicPortLogNameMapping.ContainsKey(strKey))
            {
                if (dicAllLogs.ContainsKey(dicPortLogNameMapping[strKey]))
                {
                    IOLog objLog = dicAllLogs[dicPortLogNameMapping[strKey]];
                    try
                    {
                        AsyncCallback objRecieveCallback = new AsyncCallback(OnRecievedData);
                        objSocket.BeginReceive(objLog.arrBufferBytes, 0, objLog.arrBufferBytes.Length, SocketFlags.None, objRecieveCallback, objSocket);
                    }
                    catch (Exception ex)
                    {
                        ExternalLog(objLog, "Error on receiving data: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Packet layout: "ProgramIdentification#|#&lt;process name&gt;#|#&lt;process
        /// id&gt;#|#&lt;log name&gt;&lt;&gt;#&lt;&gt;".
        /// </summary>
        private static string GetProgramParamters(string strLogName)
        {
            System.Diagnostics.Process objThisProcess = System.Diagnostics.Process.GetCurrentProcess();
            return "ProgramIdentification#|#" + objThisProcess.ProcessName + "#|#" +
                objThisProcess.Id.ToString() + "#|#" + strLogName + "<>#<>";
        }

        private static byte[] GetTraceSystemInformation()
        {
            return GetBytes("TraceSystemInformation<>#<>");
        }

        private static byte[] GetRelease()
        {
            return GetBytes("Release<>#<>");
        }

        /// <summary>
        /// A trace packet is "TraceLog#|#" followed by the five fields from GetMessageEncode and
        /// the packet separator.
        /// </summary>
        private static byte[] GetTraceLog(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            return GetBytes("TraceLog#|#" + GetMessageEncode(strSource,
                strMessage, enumMessageType, iID, strTimeStamp) + PACKET_SEPARATOR);
        }

        private static byte[] GetTraceEvent(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            return GetBytes("TraceEvent#|#" + GetMessageEncode(strSource,
                strMessage, enumMessageType, iID, strTimeStamp) + PACKET_SEPARATOR);
        }

        private static string GetString(byte[] bytes, int iIndex, int iCount)
        {
            return System.Text.Encoding.Unicode.GetString(bytes, iIndex, iCount);
        }

        /// <summary>
        /// UTF-16 little-endian uses two bytes per character, so "Release&lt;&gt;#&lt;&gt;" (12
        /// characters) becomes 24 bytes. GetString must use the same encoding.
        /// </summary>
        private static byte[] GetBytes(string strData)
        {
            return System.Text.Encoding.Unicode.GetBytes(strData);
        }

        /// <summary>
        /// Field order on the wire is source, message, type, timestamp, then id, so the timestamp
        /// comes before the id even though the parameters list them the other way. For example,
        /// source "Main.cs", message "Started", type Log and id 7 give
        /// "Main.cs#|#Started#|#Log#|#&lt;timestamp&gt;#|#7".
        /// </summary>
        internal static string GetMessageEncode(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            return string.Format("{0}#|#{1}#|#{2}#|#{3}#|#{4}", strSource, strMessage, enumMessageType, strTimeStamp, iID);
        }

        private static string GetConfiguration(LogConfiguration objConfiguration)
        {
            return "Configuration#|#" + objConfiguration.GetLConfigurationMessage() + "<>#<>";
        }
        #endregion

        /// <summary>
        /// The core logger is created and initialized only once per log; later calls keep the
        /// existing logger and ignore the configuration passed in.
        /// </summary>
        private static void InitializeTheWindowsLog(IOLog objLog, WindowsLogConfiguration objConfiguration)
        {
            if (objLog.objCoreWindowsLogger == null)
            {
                objLog.objCoreWindowsLogger = new CoreWindowsEventLog(objLog);
                objLog.objCoreWindowsLogger.Initialize(objConfiguration);
                // Combined with OR so that a log stays auto-initialized once either core logger
                // has initialized. This flag lets ChangeLogLevel accept a new level while the log
                // is not connected.
                objLog.bIsAutoInitialized = objLog.bIsAutoInitialized || objLog.objCoreWindowsLogger.IsInitialized;
            }
        }

        private static void InitializeTheFileLog(IOLog objLog, FileLogConfiguration objConfiguration)
        {
            if (objLog.objCoreFileLogger == null)
            {
                objLog.objCoreFileLogger = new FileLog(objLog);
                objLog.objCoreFileLogger.Initialize(objConfiguration);
                objLog.bIsAutoInitialized = objLog.bIsAutoInitialized || objLog.objCoreFileLogger.IsInitialized;
            }
        }
        #endregion
    }
}
