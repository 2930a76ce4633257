using System;
using System.Net;
using System.Net.Sockets;

namespace Seagull.Framework.Utility
{
    public class SubnetFilter
    {
        public SubnetFilter(byte[] subnetIpAddressBytes, int prefixLength)
        {
            SubnetIpAddressBytes = subnetIpAddressBytes;
            PrefixLength = prefixLength;
        }

        public byte[] SubnetIpAddressBytes { get; set; }
        public int PrefixLength { get; set; }

        public static SubnetFilter CreateSubnetFilter(string subnetIpAddressInCIDR)
        {
            if (string.IsNullOrWhiteSpace(subnetIpAddressInCIDR)) return null;
            string[] segments = subnetIpAddressInCIDR.Split('/');

            // With no "/" part, int.MaxValue is kept and then clamped to the full address width:
            // 32 bits for IPv4, 128 for IPv6. A bare address therefore matches only itself.
            int prefixLength = int.MaxValue;
            if (segments.Length == 1 || (segments.Length == 2 && int.TryParse(segments[1], out prefixLength)))
            {
                IPAddress ipAddress;
                if (IPAddress.TryParse(segments[0], out ipAddress))
                {
                    prefixLength = Math.Max(1, Math.Min(prefixLength, ipAddress.GetAddressBytes().Length * 8));
                    return new SubnetFilter(ipAddress.GetAddressBytes(), prefixLength);
                }
            }
            return null;
        }

        public bool IsInSubnet(IPAddress ipAddress)
        {
            if (ipAddress != null && (ipAddress.AddressFamily == AddressFamily.InterNetwork || ipAddress.AddressFamily == AddressFamily.InterNetworkV6))
            {
                byte[] ipAddressBytes = ipAddress.GetAddressBytes();
                // Byte lengths differ, 4 against 16, so an IPv4 address never matches an IPv6
                // subnet and an IPv6 address never matches an IPv4 one.
                if (ipAddressBytes.Length != SubnetIpAddressBytes.Length)
                    return false;

                int bitsToMatch = PrefixLength;
                int matchedSoFar = 0;
                // Whole bytes are compared first. For /20 this checks two bytes and leaves 4 bits
                // over.
                while (bitsToMatch >= 8)
                {
                    if (ipAddressBytes[matchedSoFar] != SubnetIpAddressBytes[matchedSoFar])
                        return false;
                    bitsToMatch -= 8;
                    matchedSoFar++;
                }
                if (bitsToMatch > 0)
                {
                    int shift = 8 - bitsToMatch;
                    if (ipAddressBytes[matchedSoFar]>>shift != SubnetIpAddressBytes[matchedSoFar]>>shift)
                        return false;
                }
                return true;
            }
            return false;
        }

        public bool IsInSubnet(string ipAddressOrHostName)
        {
            try
            {
                // An IP literal resolves to itself, while a host name is looked up. Any exception,
                // such as a failed lookup, is swallowed and the method returns false.
                foreach (IPAddress ipAddress in Dns.GetHostAddresses(ipAddressOrHostName))
                {
                    if (IsInSubnet(ipAddress)) return true;
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
