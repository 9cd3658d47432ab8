/*
 * Resolves host names to IPv4 address strings under time limits, and lists the IPv4 addresses and
 * names of the local host. DNSLookup normalizes the input and passes it to _DNSLookup. That method
 * first tries the name with the configured domain appended, then the bare name, and each attempt
 * runs _ODNSLocalLookup on a task with a timeout. Failures and timeouts surface as an empty string
 * rather than an exception.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ForestSafeDNSClientLib
{
    class DNSUtils
    {

        /// <summary>
        /// Builds the list in stages. It starts with the optional uppercased hostname, then adds
        /// IPv4 addresses of Wi-Fi and Ethernet interfaces, then DNS IPv4 addresses not already
        /// listed, then a short name. Each stage swallows its own exceptions, so a partial list is
        /// returned.
        /// </summary>
        internal static List<string> GetAllHostIPAddresses(string hostname, bool includeHostname = false)
        {
            List<string> retIPAddresses = new List<string>();
            if (includeHostname)
            {
                retIPAddresses.Add(hostname.ToUpper());
            }
            try
            {
                foreach (NetworkInterface ninterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only Wireless80211 and Ethernet adapters count; loopback, tunnel and other
                    // interface types are skipped. Addresses from different adapters are not
                    // de-duplicated against each other.
                    if (ninterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ninterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation ipif in ninterface.GetIPProperties().UnicastAddresses)
                        {
                            if (ipif.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                retIPAddresses.Add(ipif.Address.ToString());
                            }
                        }
                    }
                }
            } catch { }
            try
            {
                // Given an address literal, GetHostEntry resolves it back to a host name, which
                // the block below relies on.
                IPHostEntry hostEntry = Dns.GetHostEntry(hostname);
                foreach (IPAddress iPAddress in hostEntry.AddressList)
                {
                    if (iPAddress.AddressFamily == AddressFamily.InterNetwork && retIPAddresses.Contains(iPAddress.ToString()) == false)
                    {
                        retIPAddresses.Add(iPAddress.ToString());
                    }
                }
                string shortendName = "";
                if (IPAddress.TryParse(hostname, out IPAddress hostnameIPAddress))
                {
                    shortendName = hostEntry.HostName.ToUpper();
                    if (shortendName.Contains("."))
                        shortendName = shortendName.Substring(0, shortendName.IndexOf("."));
                    
                }
                if (shortendName.Length > 0 && retIPAddresses.Contains(shortendName) == false)
                {
                    retIPAddresses.Add(shortendName);
                }
            }
            catch { }
            return retIPAddresses;
        }

    }

    class ForestSafeDNSClient {

        /// <summary>
        /// Domain suffix appended to bare host names. When empty, only the bare name is looked up.
        /// </summary>
        private string _FQDN = "";
        bool starting = true;
        public ForestSafeDNSClient(string FQDN)
        {
            _FQDN = FQDN;
        }

        /// <summary>
        /// Example: " web.example.com " with _FQDN "corp.local" becomes host "web" and hostFQDN
        /// "web.corp.local", so the input's own domain is discarded. A null input throws on Trim
        /// and ends as "".
        /// </summary>
        public string DNSLookup(string hostIn)
        {
            try
            {
                string host = hostIn.Trim();
                string hostFQDN = host;
                if (IPAddress.TryParse(host, out IPAddress iPAddress))
                {//already IPAddress
                    return host;
                }

                // Both variables are cut to the first label before any suffix is added.
                if (host.Contains("."))
                {
                    host = hostFQDN = host.Substring(0, host.IndexOf("."));
                }

                // With an empty suffix, hostFQDN stays equal to host, which makes _DNSLookup skip
                // its first attempt.
                if (_FQDN.Length > 0)
                {
                    hostFQDN = hostFQDN + "." + _FQDN;
                }

                return _DNSLookup(hostFQDN, host);
            }
            catch {                 
            }
            return "";
        }

        /// <summary>
        /// Each attempt waits a fixed time on its task. A timeout only stops the waiting: the
        /// lookup task keeps running and its result is ignored.
        /// </summary>
        public string _DNSLookup(string hostFQDN, string host)
        {
            string computerIP = "";
            int waitTime = 400;
            if (starting)
            {
                waitTime = 400;
                starting = false;
            }
            // The suffixed lookup gets 400 ms and runs only when a suffix was actually added.
            if (hostFQDN != host)
            {
                var resTask = Task.Run(() => _ODNSLocalLookup(hostFQDN));
                if (resTask.Wait(TimeSpan.FromMilliseconds(waitTime)))
                {
                    computerIP = resTask.Result;
                }
                else
                {
                    computerIP = "";
                }
            }

            // Fallback to the bare name with a one-second limit, taken when the first attempt
            // timed out, found nothing or was skipped.
            if (computerIP == "")
            {
                //not found by attaching domain name
                var resTask = Task.Run(() => _ODNSLocalLookup(host));
                if (resTask.Wait(TimeSpan.FromMilliseconds(1000)))
                {
                    computerIP = resTask.Result;
                }
                else
                {
                    computerIP = "";
                }
            }

            return computerIP;

        }

        /// <summary>
        /// Returns the first IPv4 address in resolver order, passing over the one literal address
        /// excluded below. Any resolution error yields "".
        /// </summary>
        private string _ODNSLocalLookup(string hostname)
        {
            try
            {
                IPHostEntry computerDetails = Dns.GetHostEntry(hostname);
                foreach (IPAddress ip in computerDetails.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork && ip.ToString() != "192.168.56.1")
                    {
                        return ip.ToString();
                    }
                }
            } catch { }

            return "";


        }
        private void InitialiseLookupDNSClient()
        {
            System.Collections.Generic.List<System.Net.IPAddress> retrievedDNSServers = new System.Collections.Generic.List<System.Net.IPAddress>();

            foreach (System.Net.NetworkInformation.NetworkInterface thisInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (thisInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Down)
                {
                    System.Net.NetworkInformation.IPAddressCollection ipCollection = thisInterface.GetIPProperties().DnsAddresses;
                    if (ipCollection.Count > 0)
                    {
                        foreach (System.Net.IPAddress theInterfaceDns in ipCollection)
                        {
                            if (theInterfaceDns.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                retrievedDNSServers.Add(theInterfaceDns);
                            }
                        }
                    }
                }
            }

        }
    }
}
