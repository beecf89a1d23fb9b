using System;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Text;

namespace SolriTia.Logger.SDK
{
    internal partial class FileLog : ILogCore
    {
        #region Fields

        #region Private

        /// <summary>
        /// Represent the StreamWriter object.
        /// </summary>
        private StreamWriter objStreamWriter = null;

        /// <summary>
        /// Represent the FileStream object.
        /// </summary>
        private FileStream objFileStream = null;

        /// <summary>
        /// Represent the Thread Wait object.
        /// </summary>
        private Thread objThreadWait = null;

        /// <summary>
        /// Thread started by Release to run Finish.
        /// </summary>
        private Thread threadFinish = null;

        /// <summary>
        /// Indicates whether if Auto save is enabled.
        /// </summary>
        private bool bIsAutoSaving = false;

        /// <summary>
        /// Represent the FileLog Configuration object.
        /// </summary>
        private FileLogConfiguration objFileConfig = null;

        /// <summary>
        /// Represent the System information object.
        /// </summary>
        private static StringBuilder objSysInformation;

        /// <summary>
        /// Indicates whether if the file has been initialized.
        /// </summary>
        private bool bIsInitialized = false;

        /// <summary>
        /// Represent the total number of FileLog instance created.
        /// </summary>
        private int nbrFileLog = 0;

        /// <summary>
        /// Represent the default file name.
        /// </summary>
        private string strDefaultFileName = string.Empty;

        /// <summary>
        /// Represent the current string.
        /// </summary>
        private StringBuilder objStringBuilder = null;

        /// <summary>
        /// Represent the total number of message that reach the trace
        /// </summary>
        private int nbrMessagesComming = 0;

        /// <summary>
        /// Represent the Log object.
        /// </summary>
        private IOLog objLog = null;

        /// <summary>
        /// Represent the format of each message
        /// </summary>
        private string strMessageFormat = "[{0}][{1}] {2} :: {3}";

        #endregion

        #endregion

        #region Ctor

        /// <summary>
        /// Create an instance of FileLog object.
        /// </summary>
        /// <param name="objLog"></param>
        public FileLog(IOLog objLog = null)
        {
            this.objLog = objLog;
            objStringBuilder = new StringBuilder();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Update Message Format according to the configuration
        /// </summary>
        internal void UpdateMessageFormat()
        {
            // Turns the named placeholders into positional indexes 0 to 3, so "{TIME_STAMP}
            // {MESSAGE_CORE}" becomes "{0} {3}". Requires objFileConfig to be set.
            strMessageFormat = objFileConfig.strFormatFileLog.Replace("{TIME_STAMP}", "{0}")
                                                            .Replace("{MESSAGE_TYPE}", "{1}")
                                                            .Replace("{MESSAGE_SOURCE}", "{2}")
                                                            .Replace("{MESSAGE_CORE}", "{3}");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get a value indicating whether if the file has been initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return bIsInitialized; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the file that the configuration describes. A configuration of another kind
        /// leaves the log uninitialized.
        /// </summary>
        public void Initialize(LogConfiguration objConfiguration)
        {
            objFileConfig = objConfiguration as FileLogConfiguration;
            if (objFileConfig == null) return;
            InitializeFile();
            bIsInitialized = objStreamWriter != null;
        }

        /// <summary>
        /// Log all SystemInformation
        /// </summary>
        public void TraceSystemInformation()
        {
            // System information is traced with MessageType.Control, ID -1 and the local time in
            // "yyyy-MM-dd HH:mm:ss" form.
            Trace(strSource: "TraceSystemInformations", strMessage: GetSystemInformation(), enumMessageType: MessageType.Control, iID: -1, strTimeStamp: DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Log the current information.
        /// </summary>
        /// <param name="strSource"></param>
        /// <param name="strMessage"></param>
        /// <param name="enumMessageType"></param>
        /// <param name="iID"></param>
        /// <param name="strTimeStamp"></param>
        public void TraceLog(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp)
        {
            Trace(strSource, strMessage, enumMessageType, iID, strTimeStamp, false);
        }

        /// <summary>
        /// Release File.
        /// Save and flush current log content.
        /// Close and dispose all objects such as StreamWriter and FileStream.
        /// </summary>
        public void Release()
        {
            try
            {
                // Finish runs on its own highest-priority thread, so Release returns before the
                // log is flushed and closed.
                threadFinish = new Thread(new ThreadStart(Finish));
                threadFinish.Priority = ThreadPriority.Highest;
                threadFinish.Start();
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Release File Failed! Error: ", ex.ToString()));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds one formatted line to the buffer, unless its type is more detailed than the
        /// configured level. The buffer is saved at once when bSaveNow is set or when the file
        /// would reach its size limit; otherwise the auto-save thread saves it after its wait.
        /// </summary>
        private void Trace(string strSource, string strMessage, MessageType enumMessageType, int iID, string strTimeStamp, bool bSaveNow = true)
        {
            if (!bIsInitialized || enumMessageType > objFileConfig.enumLogLevel) return;
            try
            {
                lock (objStringBuilder)
                {
                    UpdateMessageFormat();
                    objStringBuilder.AppendLine(string.Format(strMessageFormat, strTimeStamp, enumMessageType, strSource, strMessage));
                    if (bSaveNow || (objFileConfig.dMaxFileSizeBytes > 0 && objFileStream.Length + objStringBuilder.Length >= objFileConfig.dMaxFileSizeBytes))
                    {
                        Flush();
                    }
                    else if (objThreadWait == null)
                    {
                        objThreadWait = new Thread(new ThreadStart(AutoSaveThreadMethod));
                        objThreadWait.IsBackground = true;
                        objThreadWait.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Trace Failed! Error: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Saves the buffered lines to the file, then rolls the file once it has reached its size
        /// limit.
        /// </summary>
        private void Flush()
        {
            lock (objStringBuilder)
            {
                if (objStreamWriter == null) return;
                objStreamWriter.Write(objStringBuilder.ToString());
                objStringBuilder.Clear();
                objStreamWriter.Flush();
                if (objFileConfig.dMaxFileSizeBytes > 0 && objFileStream.Length >= objFileConfig.dMaxFileSizeBytes)
                {
                    RenameFileLog();
                }
            }
        }

        /// <summary>
        /// Saves what is buffered and closes the file; later traces are dropped.
        /// </summary>
        private void Finish()
        {
            try
            {
                lock (objStringBuilder)
                {
                    bIsInitialized = false;
                    Flush();
                    objStreamWriter.Close();
                    objStreamWriter = null;
                }
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Finish File Failed! Error: ", ex.ToString()));
            }
        }

        /// <summary>
        /// The application, machine, processor, memory, disks, network adapters and BIOS, one per
        /// line; gathered once per process. Parts that cannot be read stay empty.
        /// </summary>
        internal static string GetSystemInformation()
        {
            if (objSysInformation == null)
            {
                string strError;
                StringBuilder objInformation = new StringBuilder();
                objInformation.AppendLine("Application: " + System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                objInformation.AppendLine("Machine: " + MachineMethods.GetMachineName() + (Environment.Is64BitOperatingSystem ? " (64-bit)" : "") + " " + Environment.OSVersion);
                objInformation.AppendLine("CPU: " + MachineMethods.GetMachineCPU(out strError));
                objInformation.AppendLine("RAM: " + MachineMethods.GetMachineRAM(out strError));
                objInformation.AppendLine("HDD: " + MachineMethods.GetMachineHDD(out strError));
                objInformation.AppendLine("Network adapters: " + MachineMethods.GetMachineNetWorkAdaptaters(out strError));
                objInformation.Append("BIOS: " + MachineMethods.GetBiosID(out strError));
                objSysInformation = objInformation;
            }
            return objSysInformation.ToString();
        }

        /// <summary>
        /// Initialize.
        /// Create a new file or opens an existent file that can be append.
        /// </summary>
        private void InitializeFile()
        {
            try
            {
                // All writing goes to this unnumbered name, while the numbered names only hold
                // rotated content.
                strDefaultFileName = String.Format("{0}.{1}", objFileConfig.strFilePath, objFileConfig.strExtension);
                if (!Directory.Exists(objFileConfig.strRoot))
                {
                    Directory.CreateDirectory(objFileConfig.strRoot);
                }

                bool bCanUseExistentFile = objFileConfig.bAutoAppend;

                // Walks the numbered names from the current index until one is free. For example,
                // with app.log and app[1].log present the loop stops at index 2. strRoot is joined
                // without a separator, so it must end with one.
                string strFilePath = string.Concat(objFileConfig.strRoot, GenerateNewFileName());
                while (File.Exists(strFilePath))
                {
                    nbrFileLog++;
                    if (objFileConfig.nbrMaxFileLog != 0)
                    {
                        // When nbrMaxFileLog is set and the index reaches it, the index wraps to 0
                        // and the search stops even though that file exists. For example, with a
                        // limit of 3 and app.log, app[1].log and app[2].log present, the index
                        // goes 1, 2, 3 and then wraps. A limit of 0 means there is no limit.
                        if (nbrFileLog >= objFileConfig.nbrMaxFileLog)
                        {
                            nbrFileLog = 0;
                            FileInfo objFileInfo = new FileInfo(string.Concat(objFileConfig.strRoot, strDefaultFileName));
                            // Appending is kept only if the file that is opened, the unnumbered
                            // one, is under dMaxFileSizeBytes (in bytes; 0 means no limit).
                            bCanUseExistentFile = objFileConfig.bAutoAppend
                                                  && (objFileConfig.dMaxFileSizeBytes <= 0 || objFileInfo.Length < objFileConfig.dMaxFileSizeBytes);
                            break;
                        }
                    }
                    strFilePath = string.Concat(objFileConfig.strRoot, GenerateNewFileName());
                }
                CreateNewFile(bCanUseExistentFile);
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Initialize File Failed! Error: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Method to Auto Save data.
        /// </summary>
        [STAThread()]
        private void AutoSaveThreadMethod()
        {
            // This variant waits before flushing, while the scheduler variant below flushes at
            // once.
            AutoSave(true);
        }

        [STAThread()]
        private void AutoSaveSchedulerMethod()
        {
            AutoSave(false);
        }

        private void AutoSave(bool bWhaitThread)
        {
            try
            {
                if (bWhaitThread)
                {
                    Thread.Sleep(objFileConfig.nbrAutoSaveTimeOut);
                }
                bIsAutoSaving = true;
                Flush();
                bIsAutoSaving = false;
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Auto Save File Failed! Error: ", ex.ToString()));
            }
            // Cleared on every exit, success or failure, once the save has run.
            objThreadWait = null;
        }

        /// <summary>
        /// Rename the current log file content to a new name.
        /// Opens a new log file.
        /// </summary>
        private void RenameFileLog()
        {
            bool bCanUseExistentFile = objFileConfig.bAutoAppend;
            try
            {
                // The writer, and the stream it owns, must be closed before File.Move because the
                // stream was opened without FileShare.Delete.
                objStreamWriter.Flush();
                objStreamWriter.Close();
                objStreamWriter.Dispose();
                objStreamWriter = null;

                string strOldFileName = string.Concat(objFileConfig.strRoot, strDefaultFileName);
                string strNewFileName = GenerateNewFileName();
                string strTempFileName = string.Concat(objFileConfig.strRoot, strNewFileName);

                // Index 0 maps to the default name itself, so nothing is moved and the same file
                // is reopened.
                if (!strOldFileName.Equals(strTempFileName))
                {
                    // An older file with the target index is deleted, so numbered files are
                    // overwritten in turn.
                    if (File.Exists(strTempFileName))
                    {
                        File.Delete(strTempFileName);
                    }
                    File.Move(strOldFileName, strTempFileName);
                }

                // The index advances only after the move. On reaching nbrMaxFileLog it wraps to 0
                // and the next file is truncated instead of appended.
                nbrFileLog++;
                if (objFileConfig.nbrMaxFileLog != 0)
                {
                    if (nbrFileLog >= objFileConfig.nbrMaxFileLog)
                    {
                        nbrFileLog = 0;
                        bCanUseExistentFile = false;
                    }
                }
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Rename File Failed! Error: ", ex.ToString()));
            }

            // Runs even if the rename failed, so logging continues in the default file.
            CreateNewFile(bCanUseExistentFile);
        }

        /// <summary>
        /// Create a new file log content using the file configuration.
        /// Check if the file exists to open it and append or create a new empty file and open it.
        /// </summary>
        private void CreateNewFile(bool bAutoAppend)
        {
            try
            {
                bool bFileExists = File.Exists(string.Concat(objFileConfig.strRoot, strDefaultFileName));
                FileMode enumFileMode;

                // Append needs both the flag and an existing file. Otherwise Create makes a new
                // file or truncates the existing one.
                enumFileMode = (bAutoAppend && bFileExists) ? enumFileMode = FileMode.Append : enumFileMode = FileMode.Create;

                // A buffer size of 1 turns off FileStream buffering, but data still sits in the
                // StreamWriter until it is flushed. FileShare.ReadWrite lets other processes read
                // the log while it is open.
                objFileStream = new FileStream(path : string.Concat(objFileConfig.strRoot, strDefaultFileName),
                                                mode : enumFileMode,
                                                access: FileAccess.Write,
                                                share: FileShare.ReadWrite,
                                                bufferSize : 1,
                                                useAsync : false);
                objStreamWriter = new StreamWriter(objFileStream);
                // The header is written on every open, so an appended file gets one header per
                // opening.
                WriteHeaderFile(objFileConfig.strHeaderFile, objFileConfig.enumLogLevel);
            }
            catch (Exception ex)
            {
                objLog.LogInternal(string.Concat("Create New File Failed! Error: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Writes the File Header at the beginning of the file.
        /// </summary>
        private void WriteHeaderFile(string strHeaderFile, MessageType enumLevel)
        {
            string strSubHeader = string.Format("Trace level : [ {0} ]", enumLevel.ToString());
            // When the user asked for internal logging this text is empty and its framed block is
            // not written.
            string strInternalText = (objLog.bUserRequireInternalLog ? "" : "THIS IS AN INTERNAL LOG");
            int nbrMaxLength = strSubHeader.Length > strInternalText.Length ? strSubHeader.Length : strInternalText.Length;
            if (!string.IsNullOrEmpty(strHeaderFile))
            {
                string[] arrHeaderLine = strHeaderFile.Replace("\r", "").Split('\n');
                for (int i = 0; i < arrHeaderLine.Length; i++)
                {
                    // A line already framed as "== text ==" is cut back to its text so it is not
                    // framed twice. The text ends at its first '=', so "== a=b ==" becomes "a",
                    // and a line of only '=' and spaces becomes empty.
                    if (arrHeaderLine[i].Contains("==") && arrHeaderLine[i].EndsWith("=="))
                    {
                        string strTempLine = "";
                        for (int j = 0; j < arrHeaderLine[i].Length; j++)
                        {
                            if (arrHeaderLine[i][j] != '=' && arrHeaderLine[i][j] != ' ')
                            {
                                strTempLine = arrHeaderLine[i].Substring(j);
                                strTempLine = strTempLine.Substring(0, strTempLine.IndexOf('=')).Trim();
                                break;
                            }
                        }
                        arrHeaderLine[i] = strTempLine;
                    }
                    nbrMaxLength = nbrMaxLength > arrHeaderLine[i].Length ? nbrMaxLength : arrHeaderLine[i].Length;
                }
                // The width is rounded up to even and padded by 40; a longest line of 23 gives 24
                // + 40 = 64. Without a header the width is just the longer of the two fixed texts,
                // unrounded.
                nbrMaxLength = nbrMaxLength + ((nbrMaxLength % 2 == 0 ? 0 : 1)) + 40;
                objStreamWriter.WriteLine(GetSepartorLine(nbrMaxLength));
                for (int j = 0; j < arrHeaderLine.Length; j++)
                {
                    objStreamWriter.WriteLine(GetLine(nbrMaxLength, arrHeaderLine[j]));
                }
            }

            objStreamWriter.WriteLine(GetSepartorLine(nbrMaxLength));
            objStreamWriter.WriteLine(GetLine(nbrMaxLength, strSubHeader));
            objStreamWriter.WriteLine(GetSepartorLine(nbrMaxLength));
            objStreamWriter.WriteLine("");

            if (!objLog.bUserRequireInternalLog)
            {
                objStreamWriter.WriteLine(GetSepartorLine(nbrMaxLength));
                objStreamWriter.WriteLine(GetLine(nbrMaxLength, strInternalText));
                objStreamWriter.WriteLine(GetSepartorLine(nbrMaxLength));
            }

            objStreamWriter.Flush();
        }

        /// <summary>
        /// Creates a single line using the text and sets the counter depending the rest of Line Lenght and Text Lenght
        /// </summary>
        /// <param name="iMxLineLenght"></param>
        /// <param name="strText"></param>
        /// <returns></returns>
        private string GetLine(int iMxLineLenght, string strText)
        {
            // Padding the text to an even length keeps both sides equal. Width 64 and text 24 give
            // 18 spaces per side: 2 + 18 + 24 + 18 + 2 = 64. If the text leaves fewer than 4
            // characters of width, no spaces are added and the line is longer than the separator.
            if (strText.Length % 2 == 1)
            {
                strText = String.Concat(strText, " ");
            }
            string strLine = "==";
            int iNCharacter = (iMxLineLenght - strText.Length) / 2 - 2;
            for (int iCount = 0; iCount < iNCharacter; iCount++)
            {
                strLine = String.Concat(strLine, " ");
            }
            // Add the text
            strLine = String.Concat(strLine, strText);
            // Add the end of the line
            for (int iCount = 0; iCount < iNCharacter; iCount++)
            {
                strLine = String.Concat(strLine, " ");
            }
            return String.Concat(strLine, "==");
        }

        /// <summary>
        /// Builds a separator line made of '=' characters with the given length.
        /// </summary>
        /// <param name="iMxLineLenght"></param>
        /// <returns></returns>
        private string GetSepartorLine(int iMxLineLenght)
        {
            string strLine = "";
            for (int iCount = 0; iCount < iMxLineLenght; iCount++)
            {
                strLine = String.Concat(strLine, "=");
            }
            return strLine;
        }

        /// <summary>
        /// Returns the log file name, including the file index when it is not zero.
        /// </summary>
        /// <returns></returns>
        private string GenerateNewFileName()
        {
            string fileName = "";
            if (nbrFileLog != 0)
            {
                // Index 0 yields the plain name; otherwise the index goes in brackets before the
                // extension, so "app" and "log" with index 2 give "app[2].log".
                fileName = string.Format("{0}[{1}].{2}", objFileConfig.strFilePath, nbrFileLog, objFileConfig.strExtension);
            }
            else
            {
                fileName = String.Format("{0}.{1}", objFileConfig.strFilePath, objFileConfig.strExtension);
            }
            return fileName;
        }

        #endregion

        #region MISC

        /// <summary>
        /// Returns the string value of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return objStringBuilder.ToString();
        }

        #endregion
    }
}
