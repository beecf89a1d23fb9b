/*
 * Gathers facts about the local machine for the file log's system information block: its name,
 * processor, memory, fixed disks, network adapter addresses and BIOS, using Environment,
 * DriveInfo, NetworkInformation and WMI queries through System.Management. Each getter with an out
 * strError first sets it to empty, catches its own exceptions, stores the text of the last one
 * caught in strError and returns an empty string, or a partial list, instead of throwing.
 * GetMachineNetWorkAdaptaters builds on GetAllMACAddressAdapter, and GetMACAddress retries
 * GetMACAddressAdapter until it gets an address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;

namespace SolriTia.Logger.SDK
{
    internal partial class FileLog
    {
        #region Machine Local Methods

        /// <summary>
        /// Contains all the methods to get machine information.
        /// </summary>
        internal static class MachineMethods
        {
            /// <summary>
            /// Gets the Machine Name.
            /// </summary>
            /// <returns></returns>
            internal static string GetMachineName()
            {
                return Environment.MachineName;
            }

            /// <summary>
            /// Determines if the system is 64-Bit.
            /// </summary>
            /// <returns></returns>
            internal static bool IsSystem64()
            {
                // True when a "Windows\SysWow64" folder exists under the root of the system
                // directory's drive; for example "C:\Windows\system32" gives the root "C:\" and
                // the path "C:\Windows\SysWow64".
                return Directory.Exists(Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\SysWow64");
            }

            /// <summary>
            /// Builds an identifier by writing each BIOS characteristic code with no separator,
            /// then "_" and the serial number; for example, codes {7, 11} and serial "ABC" give
            /// "711_ABC". Returns an empty string when nothing can be read.
            /// </summary>
            internal static string GetBiosID(out string strError)
            {
                strError = string.Empty;
                string strValue = string.Empty;
                try
                {
                    using ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select BiosCharacteristics, SerialNumber  from Win32_BIOS");
                    using ManagementObjectCollection objects = searcher.Get();
                    foreach (ManagementObject wmi in objects)
                    {
                        try
                        {
                            // Only the first instance that yields a value is read; later instances
                            // are only disposed.
                            if (string.IsNullOrEmpty(strValue))
                            {
                                // A null BiosCharacteristics makes the foreach throw before
                                // anything is added, so strValue stays empty and the next instance
                                // is tried.
                                var BiosCharacteristics = (System.Array)(wmi.GetPropertyValue("BiosCharacteristics"));
                                foreach (var BiosCharacteristic in BiosCharacteristics)
                                {
                                    strValue += BiosCharacteristic.ToString();
                                }
                                // A null serial number becomes an empty string, so the value still
                                // ends with "_".
                                strValue += "_" + (wmi.GetPropertyValue("SerialNumber") ?? "").ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            strError = ex.ToString();
                        }
                        wmi.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                return strValue;
            }

            /// <summary>
            /// Gets the active network interface physical address.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static string GetMACAddress(out string strError)
            {
                strError = string.Empty;
                try
                {
                    // strError ends up holding the result of the last attempt only, because each
                    // GetMACAddressAdapter call resets it.
                    string strMACAddress = string.Empty;
                    int nbrTryOut = 5;
                    // Retries up to 5 times, 2 seconds apart, so this can block for about 10
                    // seconds. The adapter lookup returns an empty value when neither source finds
                    // an active adapter, and then it is tried again.
                    while ((string.IsNullOrEmpty(strMACAddress)) && nbrTryOut != 0)
                    {
                        try
                        {
                            strMACAddress = GetMACAddressAdapter(out strError);
                        }
                        catch (Exception ex)
                        {
                            strError = ex.ToString();
                        }
                        if (string.IsNullOrEmpty(strMACAddress))
                        {
                            System.Threading.Thread.Sleep(2000);
                            nbrTryOut--;
                        }
                    }
                    return strMACAddress;
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }
                return string.Empty;
            }

            /// <summary>
            /// Gets the first MAC Address in the list of the adapter properties
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            private static string GetMACAddressAdapter(out string strError)
            {
                // NetworkInterface is tried first; the WMI fallback below runs only when that loop
                // returns nothing, including when it threw.
                strError = string.Empty;

                try
                {
                    NetworkInterface[] arrInterface = NetworkInterface.GetAllNetworkInterfaces();

                    for (int nCont = 0; nCont < arrInterface.Length; nCont++)
                    {
                        var item = arrInterface[nCont];
                        // Takes the first multicast-capable interface in enumeration order that
                        // is up and has a physical address. PhysicalAddress.ToString gives the hex
                        // digits with no separators.
                        if (item.SupportsMulticast && item.OperationalStatus == OperationalStatus.Up && item.GetPhysicalAddress().GetAddressBytes().Length > 0)
                        {
                            return "MAC-" + item.GetPhysicalAddress().ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                try
                {
                    string strValue = string.Empty;
                    // Fallback: takes the MacAddress of the first IP-enabled adapter configuration
                    // that WMI reports.
                    ManagementClass objManagementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                    ManagementObjectCollection objects = objManagementClass.GetInstances();
                    try
                    {
                        foreach (ManagementObject objManagementObject in objects)
                        {
                            if (string.IsNullOrEmpty(strValue))
                            {
                                // If IPEnabled is missing, the cast throws and the inner catch
                                // ends the scan, keeping any value already found and going on to
                                // dispose and return.
                                if ((bool)objManagementObject["IPEnabled"])
                                {
                                    strValue = objManagementObject["MacAddress"].ToString();
                                }
                            }
                            objManagementObject.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        strError = ex.ToString();
                    }
                    objManagementClass.Dispose();
                    // If no IP-enabled adapter is found the result is empty, not "MAC-" alone.
                    strValue = strValue.Replace(":", "");
                    // Colons are stripped so the result has the same separator-less form as the
                    // NetworkInterface branch, for example "MAC-" followed by twelve hex digits.
                    return string.IsNullOrEmpty(strValue) ? "" : "MAC-" + strValue;
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                return "";
            }

            /// <summary>
            /// Gets the adapter properties list.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static List<string> GetAllMACAddressAdapter(out string strError)
            {
                strError = string.Empty;
                var listMacAddress = new List<string>();

                try
                {
                    NetworkInterface[] arrInterface = NetworkInterface.GetAllNetworkInterfaces();

                    for (int nCont = 0; nCont < arrInterface.Length; nCont++)
                    {
                        var item = arrInterface[nCont];
                        string strMacAddress = string.Empty;
                        try
                        {
                            strMacAddress = item.GetPhysicalAddress().ToString();
                        }
                        catch (Exception ex)
                        {
                            strError = ex.ToString();
                        }
                        // Interfaces with no physical address, such as loopback, give an empty
                        // string and are skipped.
                        if (!string.IsNullOrEmpty(strMacAddress))
                        {
                            strMacAddress = "MAC-" + strMacAddress;
                            // The "MAC-" prefix is added before the duplicate check, so the check
                            // compares prefixed strings.
                            if (!listMacAddress.Contains(strMacAddress))
                            {
                                listMacAddress.Add(strMacAddress);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                try
                {
                    ManagementClass objManagementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                    ManagementObjectCollection objects = objManagementClass.GetInstances();
                    try
                    {
                        foreach (ManagementObject objManagementObject in objects)
                        {
                            string strMacAddress = string.Empty;
                            try
                            {
                                // Removing the colons lets a WMI address match the same address
                                // already added from NetworkInterface, so the Contains check drops
                                // it; a null MacAddress throws here, is recorded in strError and
                                // the entry is skipped.
                                strMacAddress = objManagementObject["MacAddress"].ToString().Replace(":", "");
                            }
                            catch (Exception ex)
                            {
                                strError = ex.ToString();
                            }

                            objManagementObject.Dispose();
                            if (!string.IsNullOrEmpty(strMacAddress))
                            {
                                strMacAddress = "MAC-" + strMacAddress;
                                if (!listMacAddress.Contains(strMacAddress))
                                {
                                    listMacAddress.Add(strMacAddress);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        strError = ex.ToString();
                    }
                    objManagementClass.Dispose();
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }
                return listMacAddress;
            }

            /// <summary>
            /// Gets the machine CPU data.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static string GetMachineCPU(out string strError)
            {
                strError = string.Empty;
                try
                {
                    using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT  maxclockspeed,  datawidth,  name,  manufacturer  FROM  Win32_Processor");
                    using ManagementObjectCollection dataCollection = searcher.Get();
                    // The return inside the loop means any further Win32_Processor instances are
                    // ignored.
                    foreach (ManagementObject queryObj in dataCollection)
                    {
                        string strCPUName = (queryObj.GetPropertyValue("name") ?? "").ToString();
                        return strCPUName + " [" + Environment.ProcessorCount.ToString() + " Core]";
                    }
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                return "";
            }

            /// <summary>
            /// gets the machine total physical memory size.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static string GetMachineRAM(out string strError)
            {
                strError = string.Empty;
                try
                {
                    double nbrTotalMemory = 0;
                    ObjectQuery objQuery = new ObjectQuery("select * from Win32_PhysicalMemory");
                    using ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(objQuery);
                    using ManagementObjectCollection objects = objSearcher.Get();
                    foreach (ManagementObject objManagementObject in objects)
                    {
                        nbrTotalMemory = nbrTotalMemory + Convert.ToDouble(objManagementObject["Capacity"]);
                        objManagementObject.Dispose();
                    }
                    double nbrRAM = nbrTotalMemory / (1024.0f * 1024.0f * 1024.0f);
                    // A total that is not a whole number of GiB keeps its fraction, formatted with
                    // the current culture.
                    return nbrRAM.ToString() + " GB";
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }

                return "";
            }

            /// <summary>
            /// Gets the machines hard disk drives lettersand size.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static string GetMachineHDD(out string strError)
            {
                strError = string.Empty;
                try
                {
                    string strResult = string.Empty;
                    foreach (DriveInfo d in DriveInfo.GetDrives())
                    {
                        if (d.IsReady && d.DriveType == DriveType.Fixed)
                        {
                            // Integer division truncates at each step, so 238.9 GiB shows as 238
                            // and any drive under 1 GiB shows as 0.
                            strResult = strResult + "Disk " + d.Name + " [ " + (d.AvailableFreeSpace / 1024 / 1024 / 1024) + "/" + (d.TotalSize / 1024 / 1024 / 1024) + " GB]; ";
                        }
                    }
                    return strResult;
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }
                return "";
            }

            /// <summary>
            /// Gets the machine adapters physical addres of every adapter.
            /// </summary>
            /// <param name="strError"></param>
            /// <returns></returns>
            internal static string GetMachineNetWorkAdaptaters(out string strError)
            {
                strError = string.Empty;
                try
                {
                    string strResult = string.Empty;
                    foreach (string strMacAddress in GetAllMACAddressAdapter(out strError))
                    {
                        strResult = strResult + strMacAddress + "; ";
                    }
                    return strResult;
                }
                catch (Exception ex)
                {
                    strError = ex.ToString();
                }
                return "";
            }
        }

        #endregion
    }
}
