using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.DirectoryServices; // Reference System.DirectoryServices.dll
using System.DirectoryServices.ActiveDirectory;

namespace Seagull.Framework.Utility
{
    /// <summary> Network info that will not change until application is relaunched. </summary>
    public static class NetworkUtility
    {
        #region Public Static Property

        /// <summary>
        /// Resolved once per process; any failure to read the machine's IP properties yields an
        /// empty string, never null or an exception.
        /// </summary>
        static readonly Lazy<string> _currentDomainName = new Lazy<string>(() => {
            try {
                return IPGlobalProperties.GetIPGlobalProperties().DomainName;
            } catch {
                return String.Empty;
            }
        });

        /// <summary>
        /// The GPO domain name of the local machine. It is cached after once fetched so won't change until application relaunched 
        /// </summary>
        public static string CurrentDomainName
        {
            get
            {
                return _currentDomainName.Value;
            }
        }

        static readonly Lazy<string> _currentWindowsDomainName = new Lazy<string>(
            () => {
                // Without a DNS domain there is nothing to look up in the directory, so non-domain
                // machines skip LDAP entirely and get an empty string.
                if (!String.IsNullOrWhiteSpace(_currentDomainName.Value)) {
                    var dnsDomainName = _currentDomainName.Value;
                    return GetNetBIOSDomainName(dnsDomainName);
                }
                return String.Empty;
            });

        /// <summary>
        /// The Windows (NetBIOS) domain name of the current domain.
        /// </summary>
        public static string CurrentWindowsDomainName
        {
            get
            {
                return _currentWindowsDomainName.Value;
            }
        }

        /// <summary>
        /// indicates if an IP string is a local IP address
        /// </summary>
        public static bool IsLocalIP(string addressString)
        {
            // Any parse failure or exception counts as "not local" rather than propagating to the
            // caller.
            IPAddress ipAddress = null;
            try {
                if (!IPAddress.TryParse(addressString, out ipAddress)) {
                    return false;
                }
            } catch {
                return false;
            }
            return IsLocalIP(ipAddress);
        }

        // Normally we don't need scope ID to judge if it's local IP for our purpose. Keep it simple and don't cache for IsLocalIP().
        // even if SCpouId is considered, IPAddress.Equals() should be called before computer is restarted because Scope ID can be changed after restart.
        const long _localIPRefreshIntervalSeconds = 10;

        /// <summary>
        /// Unlike the domain values, the local address set is rebuilt after the refresh interval so
        /// adapters added or removed at runtime are noticed.
        /// </summary>
        static readonly Cached<HashSet<IPAddress>> _localIPs = new Cached<HashSet<IPAddress>>(
            () => {
                return GetLocalIPsAndLoopbacks();
            }, _localIPRefreshIntervalSeconds);

        static public bool IsLocalIP(IPAddress ipAddress)
        {
            // Stored addresses have their scope IDs removed, so the input must be stripped too or
            // fe80::1%14 would never equal fe80::1.
            ipAddress = RemoveIPv6ScopeID(ipAddress);
            return ipAddress != null && LocalIPs.FirstOrDefault(ip => ip.Equals(ipAddress)) != null;
        }

        /// <summary>
        /// All local IPs including loopback addresses and virtual adapters addresses
        /// </summary>
        static public HashSet<IPAddress> LocalIPs
        {
            get
            {
                return _localIPs.Value;
            }
        }
       
        static public HashSet<IPAddress> GetLocalIPsAndLoopbacks()
        {
            var includeLoopback = true;
            var includeDownNIC = true;
            return new HashSet<IPAddress>(GetIPAddressList(includeLoopback, includeDownNIC));
        }

        /// <summary>
        /// Get the unicast IP addresses of all network interfaces except tunnel ones. Scope IDs are removed from IPv6 addresses.
        /// </summary>
        static public List<IPAddress> GetIPAddressList(bool includeLoopback = false, bool includeDownNIC = false)
        {
            var addresses = new List<IPAddress>();
            try {
                // Any failure while enumerating adapters returns whatever was collected so far,
                // possibly an empty list.
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces()) {
                    // filter out the Teredo Tunneling Pseudo-Interface which IP address is fake actually
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) {
                        continue;
                    }
                    if (!includeDownNIC && nic.OperationalStatus != OperationalStatus.Up) {
                        continue;
                    }
                    if (!includeLoopback && nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) {
                        continue;
                    }
                    foreach (var addressInfo in nic.GetIPProperties().UnicastAddresses) {
                        // If Address is IPv6 Address, it might include scopeID( for eg. fe80::f46c:5a8a:737f:e07d%14), and it depends on OS setting
                        if (addressInfo.Address.AddressFamily == AddressFamily.InterNetwork) {
                            addresses.Add(addressInfo.Address);
                        }
                        if (addressInfo.Address.AddressFamily == AddressFamily.InterNetworkV6) {
                            addresses.Add(RemoveIPv6ScopeID(addressInfo.Address));
                        }
                    }
                }

                return addresses;
            } catch {
                return addresses;
            }
        }

        /// <summary>
        /// Remove scopeID from ipv6 address.
        /// </summary>
        static public IPAddress RemoveIPv6ScopeID(IPAddress ipAddress)
        {
            if (ipAddress == null) {
                return null;
            }
            if (ipAddress.AddressFamily != AddressFamily.InterNetworkV6) {
                return ipAddress;
            }

            var addressString = ipAddress.ToString();
            // The scope ID appears in the string form after '%', e.g. "fe80::1%14" becomes
            // "fe80::1".
            var indexOfPercent = addressString.IndexOf("%");
            if (indexOfPercent == -1) {
                return ipAddress;
            }

            addressString = addressString.Substring(0, indexOfPercent);
            try {
                return IPAddress.Parse(addressString);
            } catch {
                // If the trimmed text fails to parse, the original address is returned unchanged.
                return ipAddress;
            }
        }

        /// <summary>
        /// Get the primary IP Address of the specified AddressFamily.
        /// If the machine has only one IP address of that AddressFamily, it is returned. Otherwise:
        /// 1, if the machine is in a domain, return the IP address which is maximally matched with the domain controller addresses
        /// 2, Or return the IP address which is maximally matched with the DNS/Gateway/DHCP/WINS server addresses
        /// 3, if both above are failed, return the first IP address
        /// 4, if IP address list is empty, return null
        /// The result is cached separately for each AddressFamily (IPv4 and IPv6).
        /// </summary>
        static public IPAddress GetPrimaryIPAddress(AddressFamily addressFamily)
        {
            // Any family other than IPv6 is treated as IPv4.
            if (addressFamily == AddressFamily.InterNetworkV6) {
                return _primaryIPAddressV6.Value;
            }
            return _primaryIPAddressV4.Value;
        }

        static private Lazy<IPAddress> _primaryIPAddressV4 = new Lazy<IPAddress>(() => {
            return GetPrimaryIPAddressNoCache(AddressFamily.InterNetwork);
        });

        static private Lazy<IPAddress> _primaryIPAddressV6 = new Lazy<IPAddress>(() => {
            return GetPrimaryIPAddressNoCache(AddressFamily.InterNetworkV6);
        });

        static public IPAddress PrimaryIPAddress
        {
            get
            {
                // Falls back from IPv4 to IPv6 to any local address, which may be a loopback or a
                // down adapter; null only when no address exists at all.
                return _primaryIPAddressV4.Value ?? _primaryIPAddressV6.Value ?? 
                    (LocalIPs.Count > 0 ? LocalIPs.ElementAt(0) : null);
            }
        }

        static string GetNetBIOSDomainName(string dnsDomainName)
        {
            try {
                var configuration = string.Empty;
                using (var rootDse = new DirectoryEntry("LDAP://RootDSE")) {
                    // The configuration naming context is needed to locate the Partitions
                    // container holding one crossRef object per domain.
                    configuration = rootDse.Properties["configurationNamingContext"][0].ToString();
                }

                using (var partitions = new DirectoryEntry("LDAP://cn=Partitions," + configuration)) {
                    using (var searcher = new DirectorySearcher(partitions)) {
                        searcher.SearchScope = SearchScope.OneLevel;
                        searcher.PropertiesToLoad.Add("netbiosname");
                        // The crossRef whose dnsRoot matches the DNS domain carries the NetBIOS
                        // name; no match yields an empty string.
                        searcher.Filter = string.Format("(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))", 
                            dnsDomainName);
                        var netBIOSDomainName = String.Empty;
                        var result = searcher.FindOne();
                        if (result != null) {
                            netBIOSDomainName = result.Properties["netbiosname"][0].ToString();
                        }

                        return netBIOSDomainName;
                    }
                }
            } catch {
                return String.Empty;
            }
        }

        /// <summary>
        /// Get the primary IP address of the specified AddressFamily without caching.
        /// </summary>
        static private IPAddress GetPrimaryIPAddressNoCache(AddressFamily addressFamily)
        {
            // Uses the defaults, so loopback and down adapters are excluded here, unlike LocalIPs.
            var ipAddressListFiltered = GetIPAddressList().Where(addr => addr.AddressFamily == addressFamily);
            // The query is re-run on each Count() and ElementAt(); it is lazy, not a stored list.
            if (ipAddressListFiltered.Count() == 0) {
                // no IP address returned means 'Not Connected', and returns null.
                return null;
            }

            if (ipAddressListFiltered.Count() == 1) {
                // for most PC which has only one IP address, return it.
                return ipAddressListFiltered.ElementAt(0);
            } 

            try {
                var domainControllerIPs = GetDomainControllerIPAddresses(addressFamily);
                // if host is in domain, return the primary IP address which is maximally matched with DC servers address
                if (domainControllerIPs.Count() > 0) {
                    // A null match means no candidate shared any leading bit with the reference
                    // servers, so the next source is tried.
                    var maximallyMatchedIP = FindMaximallyMatchedIPAddress(
                        ipAddressListFiltered, domainControllerIPs);
                    if (maximallyMatchedIP != null) {
                        return maximallyMatchedIP;
                    }
                }

                // if host is not in domain, return the primary IP address which is maximally matched with any DNS/Gateway/DHCP/WINS address
                var candidates = GetDnsGatewayDhcpWinsServerAddresses(addressFamily);
                if (candidates.Count() > 0) {
                    var maximallyMatchedIP = FindMaximallyMatchedIPAddress(
                        ipAddressListFiltered, candidates);
                    if (maximallyMatchedIP != null) {
                        return maximallyMatchedIP;
                    }
                }
            } catch {
                // if found maximally matched failed, just return the first IP address as Primary IP address.
            }
            // Reached when neither domain controllers nor server addresses produce a best match,
            // or any lookup throws.
            return ipAddressListFiltered.ElementAt(0);
        }

        /// <summary>
        /// Get the IP addresses of current domain controller.
        /// </summary>
        static private IEnumerable<IPAddress> GetDomainControllerIPAddresses(AddressFamily addressFamily)
        {
            try {
                var currentDomain = Domain.GetComputerDomain();
                if (currentDomain != null) { 
                    var entry = new DirectoryEntry("LDAP://rootDSE");
                    // get the DNS host name of the LDAP server of the current domain
                    string dnsHostNamePDC = entry.Properties["dnsHostname"].Value.ToString();
                    var ipAddresses = Dns.GetHostAddresses(dnsHostNamePDC);
                    if (ipAddresses != null) {
                        // Only the LDAP server named by rootDSE is resolved, not every domain
                        // controller.
                        return ipAddresses.Where(addr => addr.AddressFamily == addressFamily);
                    }
                }
            } catch { }
            return new List<IPAddress>();
        }

        /// <summary>
        /// DNS Servers, Gateway Servers, DHCP Servers, WINS Servers
        /// </summary>
        static private IEnumerable<IPAddress> GetDnsGatewayDhcpWinsServerAddresses(AddressFamily addressFamily)
        {
            var candidates = new List<IPAddress>();
            try {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var nic in networkInterfaces) {
                    // Unlike GetIPAddressList, down adapters are skipped here because their server
                    // settings are not in use.
                    if (nic.OperationalStatus != OperationalStatus.Up ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                        nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) {
                        continue;
                    }

                    var properties = nic.GetIPProperties();

                    var dnsAddresses = properties.DnsAddresses;
                    if (dnsAddresses != null) {
                        candidates.AddRange(dnsAddresses.Where(addr => addr.AddressFamily == addressFamily));
                    }

                    var gatewayAddresses = properties.GatewayAddresses;
                    if (gatewayAddresses != null) {
                        candidates.AddRange(gatewayAddresses.Select(info => info.Address).
                            Where(addr => addr.AddressFamily == addressFamily));
                    }

                    var dhcpAddresses = properties.DhcpServerAddresses;
                    if (dhcpAddresses != null) {
                        candidates.AddRange(dhcpAddresses.Where(addr => addr.AddressFamily == addressFamily));
                    }

                    var winsAddresses = properties.WinsServersAddresses;
                    if (winsAddresses != null) {
                        candidates.AddRange(winsAddresses.Where(addr => addr.AddressFamily == addressFamily));
                    }
                }

                return candidates;
            } catch {
                return candidates;
            }
        }

        /// <summary>
        /// Indicates if host has any DNS.
        /// </summary>
        static public bool HasAnyDnsServer
        {
            get
            {
                var hasAnyDnsServer = false;
                try {
                    var allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (var nic in allNetworkInterfaces) {
                        // Down adapters are still checked here, unlike
                        // GetDnsGatewayDhcpWinsServerAddresses.
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                            nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) {
                            continue;
                        }

                        var properties = nic.GetIPProperties();

                        var dnsCandidates = properties.DnsAddresses;
                        if (dnsCandidates != null && dnsCandidates.Count > 0) {
                            hasAnyDnsServer = true;
                            break;
                        }
                    }
                    return hasAnyDnsServer;
                } catch {
                }
                return hasAnyDnsServer;
            }
        }

        static private IPAddress FindMaximallyMatchedIPAddress(IEnumerable<IPAddress> candidates, 
            IEnumerable<IPAddress> referenceServers)
        {
            if (candidates == null || candidates.Count() == 0 || 
                referenceServers == null || referenceServers.Count() == 0) {
                return null;
            }

            var top = 0;
            IPAddress maximallyMatchedIP = null;
            foreach (var candidate in candidates) {
                var candidateBytes = candidate.GetAddressBytes();
                var candidateScore = 0;
                // Scores add up across all servers, so a candidate near several servers beats one
                // exactly matching a single server.
                foreach (var server in referenceServers) {
                    if (server.AddressFamily == candidate.AddressFamily) {
                        candidateScore += GetMatchedMostSignificantBitCount(candidateBytes, server.GetAddressBytes());
                    }
                }
                // Strictly greater, so on ties the earliest candidate wins and a total score of
                // zero returns null.
                if (candidateScore > top) {
                    top = candidateScore;
                    maximallyMatchedIP = candidate;
                } 
            }
            return maximallyMatchedIP;
        }

        static private int GetMatchedMostSignificantBitCount(byte[] ipAddressByteArray1, byte[] ipAddressByteArray2)
        {
            // An IPv4 (4 bytes) and an IPv6 (16 bytes) address never match.
            if (ipAddressByteArray1.Count() != ipAddressByteArray2.Count()) {
                return 0;
            }

            int matchedBitsCount = 0;
            for (int i = 0; i < ipAddressByteArray1.Count(); i++) {
                if (ipAddressByteArray1[i] == ipAddressByteArray2[i]) {
                    // Whole equal bytes count 8 each; counting stops at the first differing byte.
                    matchedBitsCount += 8;
                } else {
                    byte xor = (byte)(ipAddressByteArray1[i] ^ ipAddressByteArray2[i]);
                    // At most 7 because a differing byte has at least one set bit in the XOR.
                    for (int j = 1; j <= 7; j++) {
                        if (xor < 128) {
                            xor = (byte)(xor << 1);
                            matchedBitsCount++;
                        } else {
                            break;
                        }
                    }
                    break;
                }
            }
            return matchedBitsCount;
        }
        #endregion
    }
}
