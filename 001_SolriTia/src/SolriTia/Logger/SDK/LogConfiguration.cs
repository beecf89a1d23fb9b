using System;
using System.IO;

namespace SolriTia.Logger.SDK
{
    /// <summary>
    /// The settings of one log output, sent to the log service as the body of a Configuration
    /// packet.
    /// </summary>
    public abstract class LogConfiguration
    {
        /// <summary>
        /// The kind of output, then the values in the order of its property enum, joined by "#|#".
        /// </summary>
        internal abstract string GetLConfigurationMessage();
    }

    /// <summary>
    /// The settings of a file log. The file is FolderPath + FileName + "." + FileExtension; rolled
    /// files are named FileName[N].FileExtension.
    /// </summary>
    public class FileLogConfiguration : LogConfiguration
    {
        internal MessageType enumLogLevel = MessageType.Inform;
        internal string strFilePath = "Trace";
        internal string strHeaderFile = "";
        internal string strFormatFileLog = "[{TIME_STAMP}][{MESSAGE_TYPE}] {MESSAGE_SOURCE} :: {MESSAGE_CORE}";
        internal string strExtension = "log";
        internal string strRoot = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The size in bytes at which the file is rolled; 0 means no limit.
        /// </summary>
        internal double dMaxFileSizeBytes = 0;
        internal int nbrBufferSize = 0;
        internal int nbrAutoSaveTimeOut = 1000;
        internal bool bAutoAppend = true;
        internal int nbrMaxFileLog = 0;

        /// <summary>
        /// Messages of a more detailed type than this are dropped.
        /// </summary>
        public MessageType Level { get { return enumLogLevel; } set { enumLogLevel = value; } }
        public string FileName { get { return strFilePath; } set { strFilePath = value; } }
        public string HeaderFile { get { return strHeaderFile; } set { strHeaderFile = value; } }
        /// <summary>
        /// Placeholders: {TIME_STAMP}, {MESSAGE_TYPE}, {MESSAGE_SOURCE} and {MESSAGE_CORE}.
        /// </summary>
        public string MessageFormat { get { return strFormatFileLog; } set { strFormatFileLog = value; } }
        public string FileExtension { get { return strExtension; } set { strExtension = value; } }
        public string FolderPath
        {
            get { return strRoot; }
            set { strRoot = value.EndsWith(Path.DirectorySeparatorChar.ToString()) ? value : value + Path.DirectorySeparatorChar; }
        }
        /// <summary>
        /// The size in KB at which the file is rolled; 0 means no limit.
        /// </summary>
        public long FileMaxSize { get { return (long)(dMaxFileSizeBytes / 1024); } set { dMaxFileSizeBytes = value * 1024.0; } }
        public int BufferSize { get { return nbrBufferSize; } set { nbrBufferSize = value; } }
        /// <summary>
        /// The wait in milliseconds before buffered messages are saved to the file.
        /// </summary>
        public int AutoSaveTimeOut { get { return nbrAutoSaveTimeOut; } set { nbrAutoSaveTimeOut = value; } }
        public bool AutoAppend { get { return bAutoAppend; } set { bAutoAppend = value; } }
        /// <summary>
        /// The number of files that rolling cycles through; 0 means no limit.
        /// </summary>
        public int MaximumFiles { get { return nbrMaxFileLog; } set { nbrMaxFileLog = value; } }

        /// <summary>
        /// Sets one property from its text form; a value that does not parse throws.
        /// </summary>
        internal bool ChangeProperty(FileConfigurationProperty enumProperty, string strNewValue, out string strError)
        {
            strError = string.Empty;
            switch (enumProperty)
            {
                case FileConfigurationProperty.Level: Level = (MessageType)Enum.Parse(typeof(MessageType), strNewValue); break;
                case FileConfigurationProperty.FileName: FileName = strNewValue; break;
                case FileConfigurationProperty.HeaderFile: HeaderFile = strNewValue; break;
                case FileConfigurationProperty.MessageFormat: MessageFormat = strNewValue; break;
                case FileConfigurationProperty.FileExtension: FileExtension = strNewValue; break;
                case FileConfigurationProperty.FolderPath: FolderPath = strNewValue; break;
                case FileConfigurationProperty.FileMaxSize: FileMaxSize = long.Parse(strNewValue); break;
                case FileConfigurationProperty.BufferSize: BufferSize = int.Parse(strNewValue); break;
                case FileConfigurationProperty.AutoSaveTimeOut: AutoSaveTimeOut = int.Parse(strNewValue); break;
                case FileConfigurationProperty.AutoAppend: AutoAppend = bool.Parse(strNewValue); break;
                case FileConfigurationProperty.MaximumFiles: MaximumFiles = int.Parse(strNewValue); break;
                default: strError = "Unknown property " + enumProperty; return false;
            }
            return true;
        }

        internal override string GetLConfigurationMessage()
        {
            return string.Join(IOLog.MESSAGE_SEPARATOR, "File", Level, FileName, HeaderFile, MessageFormat, FileExtension,
                FolderPath, FileMaxSize, BufferSize, AutoSaveTimeOut, AutoAppend, MaximumFiles);
        }
    }

    /// <summary>
    /// The settings of an event log. The log's name is the event source.
    /// </summary>
    public class WindowsLogConfiguration : LogConfiguration
    {
        /// <summary>
        /// Messages of a more detailed type than this are dropped.
        /// </summary>
        public MessageType Level { get; set; } = MessageType.Inform;
        public string LogName { get; set; } = "Application";
        public string MachineName { get; set; } = ".";
        public int RetentionDay { get; set; }
        /// <summary>
        /// The maximum size of the event log in KB.
        /// </summary>
        public long MaximumSize { get; set; }

        /// <summary>
        /// Sets one property from its text form; a value that does not parse throws.
        /// </summary>
        internal bool ChangeProperty(WindowsConfigurationProperty enumProperty, string strNewValue, out string strError)
        {
            strError = string.Empty;
            switch (enumProperty)
            {
                case WindowsConfigurationProperty.Level: Level = (MessageType)Enum.Parse(typeof(MessageType), strNewValue); break;
                case WindowsConfigurationProperty.LogName: LogName = strNewValue; break;
                case WindowsConfigurationProperty.MachineName: MachineName = strNewValue; break;
                case WindowsConfigurationProperty.RetentionDay: RetentionDay = int.Parse(strNewValue); break;
                case WindowsConfigurationProperty.MaximumSize: MaximumSize = long.Parse(strNewValue); break;
                default: strError = "Unknown property " + enumProperty; return false;
            }
            return true;
        }

        internal override string GetLConfigurationMessage()
        {
            return string.Join(IOLog.MESSAGE_SEPARATOR, "Event", Level, LogName, MachineName, RetentionDay, MaximumSize);
        }
    }
}
