/*
 * Lists the machine's network adapter hardware addresses as upper-case hex with no separators, in
 * the order the system enumerates the adapters, duplicates kept.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace SelriNex.Utility
{
    public class NIC
    {
        /// <summary>The hardware addresses of this machine's network adapters (loopback left out).</summary>
        public static List<string> GETNIC()
        {
            var list = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                var mac = nic.GetPhysicalAddress().ToString();
                // A string that is empty after trimming zeros is an empty or all-zero address, as
                // adapters without hardware give; those are skipped along with loopback.
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Trim('0') != "")
                    list.Add(mac);
            }
            return list;
        }
    }
}
