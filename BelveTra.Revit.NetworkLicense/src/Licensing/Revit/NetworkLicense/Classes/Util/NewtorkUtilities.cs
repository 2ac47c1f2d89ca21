/*
 * Network helpers for the license module. They list local MAC addresses as dash-separated
 * uppercase hex and resolve a server's MAC by ARP from an IP or from the host part of a share
 * path. They also decide whether a usable network connection exists. GetServerMACFromLanSharePath
 * resolves the host by DNS and tries each address through GetSeverMAC until one gives a non-blank
 * string. The share-path helpers report errors in a localized message box titled with the current
 * component's name instead of throwing. The MAC helpers return what they gathered, an empty string
 * or null.
 */
using Ac.Mui;
using BelveTra.Revit.NetworkLicense;
using BelveTra.Revit.NetworkLicense.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace BelveTra.Revit.NetworkLicense.Classes.Util
{
    public static class NewtorkUtilities
    {
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);

        /// <summary>
        /// Get all local MAC addresses 
        /// </summary>
        /// <param name="status">Operational status (e.i. Up, Down, etc)</param>
        public static List<string> GetAllLocalMACs(OperationalStatus status)
        {
            List<string> macs = new List<string>();
            try
            {

                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    try
                    {
                        // Only interfaces whose status equals the argument exactly are listed. An
                        // interface with no address bytes is skipped. For example, bytes 00 1A 2B
                        // 3C 4D 5E give "00-1A-2B-3C-4D-5E".
                        if (ni.OperationalStatus == status)
                        {
                            String sMacAddress = "";
                            PhysicalAddress address = ni.GetPhysicalAddress();
                            byte[] bytes = address.GetAddressBytes();

                            if (bytes.Length > 0)
                            {
                                for (int i = 0; i < bytes.Length; i++)
                                {
                                    sMacAddress += bytes[i].ToString("X2");
                                    if (i != bytes.Length - 1)
                                    {
                                        sMacAddress += "-";
                                    }
                                }
                                macs.Add(sMacAddress);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return macs;
        }

        public static string GetSeverMAC(IPAddress ipAddress)
        {
            string macAddress = null;
            try
            {
                byte[] mac = new byte[6];
                int len = mac.Length;
                // IPAddress.Address packs an IPv4 address into a long, and the cast keeps its 32
                // bits. For an IPv6 address the property throws, and the catch returns null. A
                // source of 0 leaves the choice of local address to the system.
                int r = SendARP((int)ipAddress.Address, 0, mac, ref len);
                // All six buffer bytes are formatted as uppercase hex pairs joined by dashes.
                macAddress = BitConverter.ToString(mac, 0, 6);
            }
            catch { }

            return macAddress;

        }

        /// <summary>
        /// Get dast MAC from shared path
        /// </summary>
        /// <param name="fullSharePath">Full Shar epath (e.i. \\192.168.0.81\c\user\)</param>
        /// <param name="hostName">Host Name</param>
        public static string GetServerMACFromLanSharePath(string fullSharePath, out string hostName)
        {
            string mac = "";
            hostName = "";
            try
            {
                // Both slash kinds separate segments, and empty segments are dropped, so
                // "\\server\share\dir" gives the host "server". A path with no segments returns an
                // empty string.
                string[] strArr = fullSharePath.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                if (strArr.Length > 0)
                {
                    hostName = strArr[0];
                }
                else
                {
                    return "";
                }


                // GetHostEntry accepts either a name or IP text and returns the addresses it
                // resolves to.
                IPHostEntry remoteHost = Dns.GetHostEntry(hostName);

                if (remoteHost.AddressList.Length > 0)
                {
                    foreach (IPAddress ad in remoteHost.AddressList)
                    {
                        mac = GetSeverMAC(ad);
                        // The loop stops at the first address that gives a non-blank MAC. If none
                        // does, mac keeps the last attempt's result, which can be null.
                        if (mac != null && !string.IsNullOrWhiteSpace(mac))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Localization.GetString("messageUnexpectedErrorDuringConnectionToHost"), ex.Message), CurrentComponent.Component.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return mac;
        }


        /// <summary>
        /// Get host name from shared path shared path
        /// </summary>
        /// <param name="fullSharePath">Full Shar epath (e.i. \\192.168.0.81\c\user\)</param>
        /// <param name="hostName">Host Name</param>
        public static void GetHostNameFromLanSharePath(string fullSharePath, out string hostName)
        {
            // This splits the path the same way as GetServerMACFromLanSharePath but does no DNS or
            // ARP work. An empty path leaves hostName empty.
            hostName = "";
            try
            {
                string[] strArr = fullSharePath.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                if (strArr.Length > 0)
                {
                    hostName = strArr[0];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Localization.GetString("messageUnexpectedErrorDuringConnectionToHost"), ex.Message), CurrentComponent.Component.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }



        /// <summary>
        /// Indicate whether the system currently has network connectivity.
        /// </summary>
        /// <returns>
        /// True if there is network connectivity or false if there is no network connectivity.
        /// </returns>
        public static bool IsNetworkAvailable()
        {
            // NetworkInterface.Speed is in bits per second, so the default threshold is 1,000,000
            // bits per second.
            return IsNetworkAvailable(1000000);
        }

        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // If the system reports no network at all, the result is false without inspecting any
            // interface.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // discard because of standard reasons
                if ((ni.OperationalStatus != OperationalStatus.Up) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel))
                    continue;

                // this allow to filter modems, serial, etc.
                if (ni.Speed < minimumSpeed)
                    continue;

                // discard virtual cards (virtual box, virtual pc, etc.)
                if ((ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                // The first interface that is up, is not loopback or tunnel, meets the speed
                // threshold, and has no "virtual" in its name or description makes the result
                // true.
                return true;
            }
            return false;
        }

    }
}
