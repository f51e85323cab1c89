/*
 * Reads where this machine belongs: getDomainName prints the workgroup or domain reported by WMI's
 * Win32_ComputerSystem to the console, and DisplayDnsSuffix supplies the domain shown on the
 * connect form.
 */
using System;
using System.Management; //Add Reference
using System.Net; //Add Reference
using System.Net.NetworkInformation;

namespace NetworkManagement
{
    class NetworkInfo
    {
        public static void getDomainName()
        {
            SelectQuery DomJoinQuery = new SelectQuery("Win32_ComputerSystem");
            using (ManagementObjectSearcher Computer = new ManagementObjectSearcher(DomJoinQuery))
            {
                foreach (ManagementObject DomJoin in Computer.Get())
                {
                    // partofdomain is false for a workgroup machine and decides which of the two
                    // names is printed.
                    if (Convert.ToBoolean(DomJoin["partofdomain"]) == false)
                        Console.WriteLine("Workgroup: {0} ", DomJoin["workgroup"]);
                    else
                        Console.WriteLine("Domain: {0} ", DomJoin["domain"]);
                }
            }
        }
        /// <summary>
        /// Returns the first non-empty connection-specific DNS suffix in adapter order, falling
        /// back to the user's logon domain name when no adapter has one.
        /// </summary>
        public static string DisplayDnsSuffix()
        {
            foreach (NetworkInterface Adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties Properties = Adapter.GetIPProperties();
                if (Properties.DnsSuffix != "")
                {
                    return Properties.DnsSuffix;
                }
            }
            return Environment.UserDomainName;

        }
    }
}
