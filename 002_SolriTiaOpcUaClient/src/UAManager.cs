/*
 * Manages an OPC UA client that must pass a licence check before it builds its application
 * configuration. Both constructors here first query native License.dll exports:
 * CheckLicenseUANETClientToolkit, then CheckLicense when that returns 1, then IsUASDKInstalled and
 * CheckLicenseUA. CheckLicenseUA goes through LicenseValidation, which sets the static
 * isRegistered flag that the constructors read right afterwards. When the licence is judged
 * invalid, the process logs a message, waits 12 seconds and exits. Otherwise the constructor
 * builds the client configuration, checks the instance certificate and takes the reconnect period
 * from the default session timeout. Logging goes through WriteLog to the logger SDK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using SolriTia.Logger.SDK;
namespace SolriTia.Opc.Ua.Client
{
    /// <summary>
    /// Called with the session whose server state changed, as the keep-alives report it.
    /// </summary>
    public delegate void ICloseSession(Session session);

    /// <summary>
    /// The views SetRoot starts browsing from.
    /// </summary>
    public enum BrowseViewType { All, Objects, Types, ObjectTypes, EventTypes, DataTypes, ReferenceTypes, Views }

    public partial class UAManager
    {
        /// <summary>
        /// Created in the constructors. It supplies the ApplicationConfiguration held in
        /// m_configuration and checks and creates the application instance certificate.
        /// </summary>
        public InstanceConfiguration m_instanceConfiguration;
        public ICloseSession iCloseSession;
        private SessionReconnectHandler m_reconnectHandler;
        private EventHandler m_ReconnectComplete;
        private EventHandler m_ReconnectStarting;
        private EventHandler m_KeepAliveComplete;

        /// <summary>
        /// The constructors assign a fresh Hashtable only after the licence checks pass, so it is
        /// null while those checks run.
        /// </summary>
        public Hashtable SessionList;
        /// <summary>
        /// Holds the default session timeout converted to int, or 0 when that conversion throws.
        /// ReconnectPeriod exposes it.
        /// </summary>
        private int m_reconnectPeriod;

        /// <summary>
        /// Static, so every instance shares it. It starts true, and only MyCallbackFunction changes
        /// it, setting it to false two hours after the demo timer starts.
        /// </summary>
        private static bool bExpired = true;
        /// <summary>
        /// Static. Only LicenseValidation sets it true, when the third licence field is
        /// "Registered.", and nothing here resets it, so later instances also see it as registered.
        /// </summary>
        private static bool isRegistered = false; 
        /// <summary>
        /// Converted with Convert.ToInt32 at each use. InitLicense must return this same number for
        /// LicenseValidation to continue.
        /// </summary>
        private static readonly string ProductKey = "3012201";
        /// <summary>
        /// Starts as an empty configuration and is replaced by the result of
        /// InstanceConfiguration.Build. If a constructor fails before that step, the empty one
        /// remains.
        /// </summary>
        public ApplicationConfiguration m_configuration = new ApplicationConfiguration();
        private object m_lock = new object();
        private Dictionary<string, List<Dictionary<string, Subscription>>> SubscriptionList = new Dictionary<string, List<Dictionary<string, Subscription>>>();
        private Dictionary<uint, List<MonitoredItem>> dict_monitoredItems = new Dictionary<uint, List<MonitoredItem>>();
        private List<Dictionary<string, Subscription>> listSub = new List<Dictionary<string, Subscription>>();

        /// <summary>
        /// Holds the demo timer thread. It starts only when the toolkit check returns 1,
        /// IsUASDKInstalled returns 0, the licence is not registered and validation succeeds.
        /// </summary>
        private Thread MyThread;
        public Browser m_browser;
        private Session m_session;
        private BrowserEventHandler m_BrowserMoreReferences;

        /// <summary>
        /// The DLL is loaded by the platform's usual search at the first call. If it cannot be
        /// found, the call throws DllNotFoundException, which the constructors' licence block
        /// catches.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "IsUASDKInstalled", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 IsUASDKInstalled();

        [DllImport("License.dll", EntryPoint = "CheckLicenseUANETClientToolkit", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 CheckLicenseUANETClientToolkit(); 

        /// <summary>
        /// Uses Cdecl, unlike the StdCall imports above. The declared convention must match the
        /// export, or the stack is left unbalanced after the call.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "InitLicense", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern int InitLicense(int int1, int int2, bool bDisplay, out int tagNumber);

        /// <summary>
        /// Returns a pointer to a UTF-16 string and sets result to -1 when it has no information.
        /// The caller copies the string with PtrToStringUni and then frees the pointer.
        /// </summary>
        [DllImport("License.dll", EntryPoint = "LicenseInformations2", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr LicenseInformations2(int intPid, int productcode, bool bDisplay, out int result);

        /// <summary>
        /// The system allocates the buffer that NetServerEnum writes to pBuf. NetApiBufferFree
        /// below is the call that releases such buffers.
        /// </summary>
        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
        static extern int NetServerEnum(string ServerNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);

        [DllImport("Netapi32", SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
        static extern int NetApiBufferFree(IntPtr pBuf);

        [DllImport("License.dll", EntryPoint = "IUA", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 IUA();

        [DllImport("License.dll", EntryPoint = "CheckIfRightUACustomerServer", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 CheckIfRightUACustomerServer();

        [DllImport("License.dll", EntryPoint = "RefreshLicenseStatus", CallingConvention = CallingConvention.StdCall)]
        static extern Int32 RefreshLicenseStatus();

        /// <summary>
        /// Frees the string LicenseInformations2 returned.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LocalFree")]
        static extern IntPtr Kern32APIHID(IntPtr hMem);

        /// <summary>
        /// Its value is passed as the process id to both InitLicense and LicenseInformations2, so
        /// both calls refer to the same process.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern Int32 GetCurrentProcessId();

        /// <summary>
        /// The constructors treat a nonzero result for index 88 as a machine where the licence is
        /// not valid, and exit.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Starts true: only the licence checks in the constructors set it false.
        /// </summary>
        private bool isValid = true;

        /// <summary>
        /// Whether License.dll validates the licence of this process.
        /// </summary>
        private bool CheckLicenseUA()
        {
            // Validity comes entirely from LicenseValidation, which also sets isRegistered as a
            // side effect.
            return LicenseValidation();
        }

        /// <summary>
        /// Takes the licence key of the samples; it checks nothing.
        /// </summary>
        private void test(string strLicenseKey)
        {
        }

        /// <summary>
        /// Writes a line to the logger SDK's log under the toolkit's name.
        /// </summary>
        private static void WriteLog(MessageType enumMessageType, string strMessage)
        {
            // The source name is fixed, so every entry from this class appears under the same
            // name, whichever instance writes it.
            IOLog.TraceLog("SolriTia.OpcUaNetClientToolkit", strMessage, enumMessageType);
        }

        /// <summary>
        /// The toolkit's log configuration file is LogConfiguration.json beside the application;
        /// the message says when it is missing.
        /// </summary>
        private bool GetLogConfigFileFullPath(out string sErrorMessage)
        {
            // BaseDirectory is the application's folder, so this lookup does not depend on the
            // current working directory. The constructors' File.Exists check for License.dll does
            // depend on it.
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogConfiguration.json");
            sErrorMessage = File.Exists(strPath) ? string.Empty : "The log configuration file " + strPath + " is missing.";
            // True exactly when the file was found, since only then is the message empty.
            return sErrorMessage.Length == 0;
        }

        /// <summary>
        /// Builds the manager from InstanceConfiguration's default configuration file. The licence
        /// block runs first, and an invalid licence ends the process before any configuration is
        /// built. Failures after the licence block are only logged by the outer catch, so the
        /// caller gets a partly set up instance rather than an exception.
        /// </summary>
        public UAManager()
        {                    
            try
            {
                try
                {
                                // A result of 1 also decides, further down, whether the two-hour
                                // demo timer starts.
                                int licensevalueinUA = CheckLicenseUANETClientToolkit();
                                if (licensevalueinUA == 1)
                                {
                                    try
                                    {
                                        // CheckLicense kills the process itself when the licence
                                        // is invalid. Any exception that still reaches this catch
                                        // ends the process with exit code 0.
                                        CheckLicense();
                                    }
                                    catch
                                        {
                                            Environment.Exit(0);
                                        }
                                }
                        int myresult = IsUASDKInstalled();
                        // Must run before isRegistered is read below, because LicenseValidation
                        // inside it sets that flag. When CheckLicense ran above, validation has
                        // now run twice.
                        bool myVal = CheckLicenseUA();
                        if (myresult == 0)
                            {
                            if (isRegistered == true)
                            {
                                WriteLog(MessageType.Inform, "The License is valid.");
                            }
                            else
                            {
                                WriteLog(MessageType.Inform, "The License is not registered.");
                                if (myresult == 0)
                                {
                                    WriteLog(MessageType.Inform, "The UA client toolkit is installed Demo.");
                                    
                                        // Example: toolkit check 1, IsUASDKInstalled 0, not
                                        // registered and validation true means the demo thread
                                        // starts and isValid stays true. With validation false,
                                        // isValid becomes false and the process exits below after
                                        // 12 s.
                                        if (!myVal)
                                        {
                                            WriteLog(MessageType.Inform, "The License is not valid, please contact our customerservice@solritia.com");
                                            isValid = false;
                                        }
                                        else
                                        {
                                            if (!((licensevalueinUA != 1)))
                                            {
                                                WriteLog(MessageType.Inform, "The demo version is only valid for two hours time frames.");
                                                MyThread = new Thread(MyCallbackFunction);
                                                MyThread.Start();
                                            }
                                        }
                                }
                                else
                                {
                                    WriteLog(MessageType.Inform, "The UA client toolkit is not installed.");
                                    WriteLog(MessageType.Inform, "The License is not valid, please contact our customerservice@solritia.com");
                                    isValid = false;
                                }
                            }
                        }
                        else
                        {
                            if (isRegistered == true)
                            {
                                WriteLog(MessageType.Inform, "The UA client toolkit is registered.");
                            }
                            else
                            {
                                WriteLog(MessageType.Inform, "This is a runtime machine.");
                                // A zero result keeps the licence valid. Any other value logs a
                                // message, waits 12000 ms and exits with code 0.
                                if (GetSystemMetrics(88) != 0)
                                {
                                    WriteLog(MessageType.Inform, "This is not a development machine. The License is not valid, please contact our customerservice@solritia.com");
                                    isValid = false;
                                    Thread.Sleep(12000);
                                    Environment.Exit(0);
                                }
                                else
                                {
                                    WriteLog(MessageType.Inform, "The License is valid");
                                    isValid = true;
                                }
                            }
                        }
                    
                   
                }
                catch (Exception)
                {
                    // The relative name resolves against the current working directory, not the
                    // application folder. Any other failure just marks the licence invalid, which
                    // leads to the exit below.
                    if (!File.Exists("License.dll"))
                    {
                        WriteLog(MessageType.Error, "Make sure to have License.dll in the same location of the OPC UA Sample Client.");
                        Thread.Sleep(12000);
                        Environment.Exit(0);
                    }
                    isValid = false;
                }
                // Only a valid licence reaches the configuration step. Every other path ends in
                // Environment.Exit.
                if (isValid)
                {
                    try
                    {
                        WriteLog(MessageType.Inform, "OPC UA Manager Initialized.");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        
                    }
                    catch (Exception ex)
                    {
                        WriteLog(MessageType.Error, "OPC UA Manager Initialization failed. Error : " + ex.Message);
                        Thread.Sleep(12000);
                        Environment.Exit(0);
                       
                    }

                }
                else
                {
                    WriteLog(MessageType.Inform, "OPC UA Initialization failed:The License is not valid.");
                    Thread.Sleep(12000);
                    Environment.Exit(0);
                }
                // From here on, failures are caught by the outer handler and only logged.
                SessionList = new Hashtable();
                m_instanceConfiguration = new InstanceConfiguration();
                m_instanceConfiguration.ApplicationType = ApplicationType.Client;
                // Build(false) returns a task. Reading Result blocks this thread until the build
                // finishes and rethrows any failure wrapped in AggregateException, which the outer
                // catch logs.
                var appconfig = m_instanceConfiguration.Build(false);
                m_configuration = appconfig.Result;
                // Wait blocks the constructor until the certificate check task completes, and
                // rethrows its failure the same way.
                m_instanceConfiguration.CheckApplicationInstanceCertificate(false, 0).Wait();
                // The text of whatever CreateApplicationInstanceCertificateAsync returns is
                // written to the log. The call is not awaited here.
                WriteLog(MessageType.Inform, m_instanceConfiguration.CreateApplicationInstanceCertificateAsync().ToString());
                try
                {
                    // When the conversion throws, the fallback sets both the period and the
                    // configuration's DefaultSessionTimeout to 0.
                    m_reconnectPeriod = Convert.ToInt32(m_configuration.ClientConfiguration.DefaultSessionTimeout);
                }
                catch (Exception)
                {
                    m_configuration.ClientConfiguration.DefaultSessionTimeout = m_reconnectPeriod = 0;
                }
            }
            catch (Exception ex2)
            {
                // m_configuration then keeps whatever was set before the failure, possibly the
                // empty initial configuration.
                WriteLog(MessageType.Error, "OPC UA Manager Initialization failed. Error : " + ex2.Message);
            }
        }

        /// <summary>
        /// Runs the same licence flow and configuration steps as the parameterless constructor, but
        /// takes the configuration file path from the argument.
        /// </summary>
        public UAManager(string configurationFilePath)
        {
            try
            {
                try
                {
                    int licensevalueinUA = CheckLicenseUANETClientToolkit();
                    if (licensevalueinUA == 1)
                    {
                        try
                        {
                            CheckLicense();
                        }
                        catch
                        {
                            Environment.Exit(0);
                        }
                    }
                    int myresult = IsUASDKInstalled();
                    bool myVal = CheckLicenseUA();
                    if (myresult == 0)
                    {
                        if (isRegistered)
                        {
                            WriteLog(MessageType.Inform, "The License is valid.");
                        }
                        else
                        {
                            WriteLog(MessageType.Inform, "The License is not registered.");
                            if (myresult == 0)
                            {
                                WriteLog(MessageType.Inform, "The UA client toolkit is installed Demo.");
                                if (!myVal)
                                {
                                    WriteLog(MessageType.Inform, "The License is not valid, please contact our customerservice@solritia.com");
                                    isValid = false;
                                }
                                else if (licensevalueinUA == 1)
                                {
                                    WriteLog(MessageType.Inform, "The demo version is only valid for two hours time frames.");
                                    MyThread = new Thread(MyCallbackFunction);
                                    MyThread.Start();
                                }
                            }
                            else
                            {
                                WriteLog(MessageType.Inform, "The UA client toolkit is not installed.");
                                WriteLog(MessageType.Inform, "The License is not valid, please contact our customerservice@solritia.com");
                                isValid = false;
                            }
                        }
                    }
                    else if (isRegistered)
                    {
                        WriteLog(MessageType.Inform, "The UA client toolkit is registered.");
                    }
                    else
                    {
                        WriteLog(MessageType.Inform, "This is a runtime machine.");
                        if (GetSystemMetrics(88) != 0)
                        {
                            WriteLog(MessageType.Inform, "This is not a development machine. The License is not valid, please contact our customerservice@solritia.com");
                            isValid = false;
                            Thread.Sleep(12000);
                            Environment.Exit(0);
                        }
                        else
                        {
                            WriteLog(MessageType.Inform, "The License is valid");
                            isValid = true;
                        }
                    }
                }
                catch (Exception)
                {
                    if (!File.Exists("License.dll"))
                    {
                        WriteLog(MessageType.Error, "Make sure to have License.dll in the same location of the OPC UA Sample Client.");
                        Thread.Sleep(12000);
                        Environment.Exit(0);
                    }
                    isValid = false;
                }
                if (isValid)
                {
                    try
                    {
                        WriteLog(MessageType.Inform, "OPC UA Manager Initialized.");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                        test("YOUR_LICENSE_KEY");
                    }
                    catch (Exception ex)
                    {
                        WriteLog(MessageType.Error, "OPC UA Manager Initialization failed. Error : " + ex.Message);
                        Thread.Sleep(12000);
                        Environment.Exit(0);
                    }
                }
                else
                {
                    WriteLog(MessageType.Inform, "OPC UA Initialization failed:The License is not valid.");
                    Thread.Sleep(12000);
                    Environment.Exit(0);
                }
                SessionList = new Hashtable();
                m_instanceConfiguration = new InstanceConfiguration();
                // A null or empty path is only logged. The build still runs with
                // InstanceConfiguration's own default path.
                if (!string.IsNullOrEmpty(configurationFilePath))
                {
                    m_instanceConfiguration.ConfigurationFilePath = configurationFilePath;
                }
                else
                {
                    WriteLog(MessageType.Error, "Check the inserted configuration file path.");
                }
                m_instanceConfiguration.ApplicationType = ApplicationType.Client;
                var appconfig = m_instanceConfiguration.Build(false);
                m_configuration = appconfig.Result;
                m_instanceConfiguration.CheckApplicationInstanceCertificate(false, 0).Wait();
                WriteLog(MessageType.Inform, m_instanceConfiguration.CreateApplicationInstanceCertificateAsync().ToString());
                try
                {
                    m_reconnectPeriod = Convert.ToInt32(m_configuration.ClientConfiguration.DefaultSessionTimeout);
                }
                catch (Exception)
                {
                    m_configuration.ClientConfiguration.DefaultSessionTimeout = m_reconnectPeriod = 0;
                }
            }
            catch (Exception ex2)
            {
                WriteLog(MessageType.Error, "OPC UA Manager Initialization failed. Error : " + ex2.Message);
            }
        }

        /// <summary>
        /// DefaultValue only informs designers and serializers. It does not set the field, which
        /// the constructors fill from the default session timeout.
        /// </summary>
        [DefaultValue(10)]
        public int ReconnectPeriod
        {
            get
            {
                return m_reconnectPeriod;
            }
            // There is no range check, so any int, including zero or a negative value, is stored
            // as given.
            set
            {
                m_reconnectPeriod = value;
            }
        }
        private event MethodCalledEventHandler m_MethodCalled;

        /// <summary>
        /// Runs on MyThread. 7,200,000 ms is 7200 s, or two hours, after which bExpired becomes
        /// false. MyThread is not set as a background thread, so it counts as a foreground thread
        /// until this method returns.
        /// </summary>
        private static void MyCallbackFunction()
        {
            Thread.Sleep(7200000);
            bExpired = false;
        }

        /// <summary>
        /// Kills the process at once when validation fails, without the 12-second wait the
        /// constructors use. The results of the two follow-up native calls are discarded and every
        /// exception is swallowed, so callers see either a normal return or a killed process.
        /// </summary>
        private void CheckLicense()
        {
            try
            {
                if (!CheckLicenseUA())
                {
                    WriteLog(MessageType.Error, "The License is not valid. The demo has expired or an error occurred. Please contact customer service to buy a key for the product.");
                    Process.GetCurrentProcess().Kill();
                }
                CheckIfRightUACustomerServer();
                RefreshLicenseStatus();
            }
            catch
            {

            }

        }

       
        /// <summary>
        /// Returns true once InitLicense echoes the product number, even when LicenseInformations2
        /// then reports -1. Any exception, such as a missing DLL or a short field list, gives
        /// false.
        /// </summary>
        private bool LicenseValidation()
        {
            try
            {
                // Its return value is not used here.
                IUA();

                Int32 tagNumber = 0;

                Int32 processId = GetCurrentProcessId();

                Int32 myRes = 0;

                myRes = InitLicense(processId, Convert.ToInt32(ProductKey), false, out tagNumber);
                // Example: InitLicense must return exactly the integer parsed from ProductKey. Any
                // other value, such as 0, fails validation before any licence information is read.
                if (myRes != Convert.ToInt32(ProductKey))
                {
                    return false;
                }
                
                myRes = 0;
               
                IntPtr tagPtr = LicenseInformations2(processId, Convert.ToInt32(ProductKey), true, out myRes); 

                // PtrToStringUni returns null for a zero pointer. Splitting null then throws, and
                // validation returns false.
                string sTag = Marshal.PtrToStringUni(tagPtr);
                if (myRes != -1)
                {
                    // At least four '+'-separated fields are needed, or indexing throws and the
                    // catch returns false. Example: "a+b+Registered.+c" gives strarry[2] ==
                    // "Registered." and sets isRegistered.
                    string[] strarry = sTag.Split('+');
                    string myString = strarry[0];
                    string expiry = strarry[1];
                    string date = strarry[2];
                    string myType = strarry[3];
                    WriteLog(MessageType.Inform, "License initialization succeeded.");
                    if (strarry[2] == "Registered.")
                    {
                        isRegistered = true;
                    }
                }
                // Freed only after PtrToStringUni has copied the text into sTag, so sTag stays
                // usable afterwards.
                Kern32APIHID(tagPtr);
                return true;
            }
            catch (Exception)
            {
                WriteLog(MessageType.Error, "License initialization failed. Please Contact SolriTia' Customer Service for more information.");
                return false;
            }
        }


        /// <summary>
        /// Only checks that the log configuration file exists and logs an error when it is missing.
        /// It returns quietly when the file is there.
        /// </summary>
        void LoadIniFileConfiguration()
        {
            try
            {
                string sErrorMessage = string.Empty;
                if (GetLogConfigFileFullPath(out sErrorMessage) && string.IsNullOrEmpty(sErrorMessage))
                {
                    return;
                }
                WriteLog(MessageType.Error, "SolriTia' OPC .Net UA Client Toolkit Log initialization failed : " + sErrorMessage);
            }
            catch (Exception ex)
            {
                // Catches exceptions from the file lookup, such as an invalid base path, and logs
                // their message instead.
                WriteLog(MessageType.Error, "SolriTia' OPC .Net UA Client Toolkit Log initialization failed : " + ex.Message);
            }
        }
    }
}
