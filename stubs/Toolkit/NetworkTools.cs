// Stand-in for the maker's Torrimex.Toolkit network tools: this machine's IPv4 addresses, or the
// comma-separated list in the IPADDRESSLIST environment variable when it is set (runs and tests set 127.0.0.2).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torrimex.Toolkit.NetworkTools
{
    /// <summary>
    /// The addresses of this node
    /// </summary>
    public static class IPAddressListHelper
    {
        public static List<IPAddress> IPAddressList
        {
            get
            {
                List<IPAddress> addresses = new List<IPAddress>();
                string configured = Environment.GetEnvironmentVariable("IPADDRESSLIST");
                if (!string.IsNullOrEmpty(configured))
                {
                    foreach (string address in configured.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        addresses.Add(IPAddress.Parse(address));
                    }
                    return addresses;
                }
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            addresses.Add(unicast.Address);
                        }
                    }
                }
                return addresses;
            }
        }
    }

    /// <summary>
    /// Tells whether this node has a network address other than the loopback one
    /// </summary>
    public class NetworkAvailabilityHandler
    {
        public static readonly NetworkAvailabilityHandler Instance = new NetworkAvailabilityHandler();

        public bool IsNetworkAvailable
        {
            get { return IPAddressListHelper.IPAddressList.Exists(address => !address.Equals(IPAddress.Loopback)); }
        }
    }
}
