/*
 * Checks the DNS helpers against answers this machine can give without an outside server. An IP
 * literal must come back trimmed and unchanged. A name that does not resolve must fall back to its
 * first label, and a name that resolves nowhere must yield an empty string. The host-address tests
 * fix the layout of the returned list: the upper-cased hostname comes first, and for an IP literal
 * the short name comes last.
 */
using System.Net;
using System.Net.Sockets;
using ForestSafeDNSClientLib;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Uses this machine's own resolver with names from its hosts file, or names under the reserved
    /// .invalid domain that resolve nowhere.
    /// </summary>
    public class DNSClientTests
    {
        [Fact]
        public void LookupReturnsAnIPLiteralUnchanged()
        {
            Assert.Equal("10.1.2.3", new ForestSafeDNSClient("corp.local").DNSLookup(" 10.1.2.3 "));
        }

        [Fact]
        public void LookupFallsBackToTheBareFirstLabel()
        {
            Assert.Equal("127.0.0.1", new ForestSafeDNSClient("invalid").DNSLookup("localhost.corp"));
        }

        [Fact]
        public void LookupOfANameThatResolvesNowhereIsEmpty()
        {
            Assert.Equal("", new ForestSafeDNSClient("invalid").DNSLookup("nowhere.invalid"));
        }

        [Fact]
        public void HostAddressesStartWithTheUpperCasedHostname()
        {
            string hostname = Dns.GetHostName();

            var addresses = DNSUtils.GetAllHostIPAddresses(hostname, true);

            Assert.Equal(hostname.ToUpper(), addresses[0]);
            // At least two entries are required so that index 1 exists for the parse below.
            Assert.True(addresses.Count > 1);
            // The entry right after the hostname must parse as an address of the IPv4 family.
            Assert.True(IPAddress.TryParse(addresses[1], out IPAddress address));
            Assert.Equal(AddressFamily.InterNetwork, address.AddressFamily);
        }

        [Fact]
        public void HostAddressesOfAnIPLiteralEndWithItsShortName()
        {
            var addresses = DNSUtils.GetAllHostIPAddresses("127.0.0.1");

            Assert.Contains("127.0.0.1", addresses);
            Assert.Equal("LOCALHOST", addresses[addresses.Count - 1]);
        }
    }
}
