/*
 * Input checks that return nothing on success and throw a plain Exception whose message names the
 * problem. Size limits count UTF-8 bytes and mostly use >=, so at most the limit minus one byte
 * passes: 79 for a URL and 63 for names and passwords. The SSID check uses > instead and allows
 * the full 32 bytes. Except in validateAnonymousIdentity and validateIp, a null argument throws
 * NullReferenceException at its first use. ConvertFromIpAddressToInteger turns a dotted address
 * into the uint form that the MessageHelper builders take.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace GatewayConfigShared.Lib
{
    class ValidationHelper
    {
        public const int MAX_URL_SIZE = 80;
        public const int MAX_USERNAME_SIZE = 64;
        public const int MAX_PASSWORD_SIZE = 64;
        public const int MAX_SSID_SIZE = 32;

        /// <summary>
        /// Three checks in order: a case-insensitive scheme check through ToLower, then an absolute
        /// well-formed URI, then fewer than 80 UTF-8 bytes. A 79-byte https URL passes, and an
        /// 80-byte one throws.
        /// </summary>
        public static void validateHttpUrl(String url)
        {
            string urlToLower = url.ToLower();
            if (!urlToLower.StartsWith("http://") && !urlToLower.StartsWith("https://"))
            {
                throw new Exception("Expecting URL to start with http:// or https://");
            }
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                throw new Exception("URL is not well formed according to RFC standards");
            }
            if (Encoding.UTF8.GetByteCount(url) >= MAX_URL_SIZE)
            {
                throw new Exception("URL is too long");
            }
        }

        public static void validateMqttUrl(String url)
        {
            string urlToLower = url.ToLower();
            if (!urlToLower.StartsWith("mqtt://") && !urlToLower.StartsWith("mqtts://"))
            {
                throw new Exception("Expecting URL to start with mqtt:// or mqtts://");
            }
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                throw new Exception("URL is not well formed according to RFC standards");
            }
            if (Encoding.UTF8.GetByteCount(url) >= MAX_URL_SIZE)
            {
                throw new Exception("URL is too long");
            }
        }

        /// <summary>
        /// An empty password passes; otherwise it needs at least 8 characters. The minimum counts
        /// UTF-16 chars but the maximum counts UTF-8 bytes, so 8 two-byte letters (16 bytes) pass,
        /// and 63 ASCII characters is the longest allowed.
        /// </summary>
        public static void validateWifiPassword(String password)
        {
            if(password.Length != 0 && password.Length < 8)
            {
                throw new Exception("The WPA standard requires a minimum password length of 8");
            }
            foreach(char ch in password)
            {
                if(ch == 0)
                {
                    throw new Exception("Nulls are not allowed in passwords");
                }
            }
            if (Encoding.UTF8.GetByteCount(password) >= MAX_PASSWORD_SIZE)
            {
                throw new Exception("Password is too long");
            }
        }

        /// <summary>
        /// There is no minimum length, so an empty username passes.
        /// </summary>
        public static void validateWifiUsername(String username)
        {
            foreach (char ch in username)
            {
                if (ch == 0)
                {
                    throw new Exception("Nulls are not allowed in usernames");
                }
            }
            if (Encoding.UTF8.GetByteCount(username) >= MAX_USERNAME_SIZE)
            {
                throw new Exception("Username is too long");
            }
        }

        /// <summary>
        /// Null or empty skips every check. Otherwise an '@' must appear somewhere: "anon@x" passes
        /// and "anon" throws.
        /// </summary>
        public static void validateAnonymousIdentity(String identity)
        {
            if(identity != null && identity.Length > 0)
            {
                if(identity.IndexOf('@') == -1)
                {
                    throw new Exception("Expecting format of anonymous@company.com for anonymous identity");
                }
                foreach (char ch in identity)
                {
                    if (ch == 0)
                    {
                        throw new Exception("Nulls are not allowed in identities");
                    }
                }
                if (Encoding.UTF8.GetByteCount(identity) >= MAX_USERNAME_SIZE)
                {
                    throw new Exception("Anonymous identity is too long");
                }
            }
        }

        /// <summary>
        /// With usingTellaVio the username must be empty. Without it, an empty username is fine and
        /// a non-empty one gets the null-char and 63-byte checks.
        /// </summary>
        public static void validateUsername(bool usingTellaVio, String username)
        {
            if(usingTellaVio)
            {
                if(username.Length != 0)
                {
                    throw new Exception("Username must be empty");
                }
            }
            else
            {
                if(username.Length > 0)
                {
                    foreach (char ch in username)
                    {
                        if (ch == 0)
                        {
                            throw new Exception("Nulls are not allowed in usernames");
                        }
                    }
                    if (Encoding.UTF8.GetByteCount(username) >= MAX_USERNAME_SIZE)
                    {
                        throw new Exception("Username is too long");
                    }
                }
            }
        }

        /// <summary>
        /// With usingTellaVio the password must be non-empty. The null-char and byte-length checks
        /// apply in both modes, so an empty password passes when usingTellaVio is false.
        /// </summary>
        public static void validatePassword(bool usingTellaVio, String password)
        {
            if(usingTellaVio)
            {
                if(password.Length == 0)
                {
                    throw new Exception("Password cannot be empty");
                }
            }
            foreach(char ch in password)
            {
                if(ch == 0)
                {
                    throw new Exception("Nulls are not allowed in passwords");
                }
            }
            if(Encoding.UTF8.GetByteCount(password) >= MAX_PASSWORD_SIZE)
            {
                throw new Exception("Password is too long");
            }
        }

        public static void validatePrivateKeyPassword(String password) {
            foreach (char ch in password)
            {
                if (ch == 0)
                {
                    throw new Exception("Nulls are not allowed in passwords");
                }
            }
            if (Encoding.UTF8.GetByteCount(password) >= MAX_PASSWORD_SIZE)
            {
                throw new Exception("Private key password is too long");
            }
        }

        /// <summary>
        /// An empty SSID is rejected; because the limit uses &gt;, exactly 32 UTF-8 bytes pass and
        /// 33 throw.
        /// </summary>
        public static void validateSsid(String ssid)
        {
            if(ssid.Length == 0)
            {
                throw new Exception("Empty SSID");
            }
            if (Encoding.UTF8.GetByteCount(ssid) > MAX_SSID_SIZE)
            {
                throw new Exception("SSID is too long");
            }
        }

        public static void validateIp(String ipString, bool zeroAllowed)
        {
            if(String.IsNullOrWhiteSpace(ipString))
            {
                throw new Exception("IP address cannot be empty");
            }

            var octets = ipString.Split('.');

            if (octets.Length != 4)
            {
                throw new Exception("Expected dotted decimal format for IP address");
            }

            if (!octets.All(r => byte.TryParse(r, out byte tempForParsing)))
            {
                throw new Exception("Expected dotted decimal format for IP address");
            }

            if(!zeroAllowed && IPAddress.Parse(ipString).ToString().Equals("0.0.0.0"))
            {
                throw new Exception("IP address cannot be 0.0.0.0");
            }
        }

        public static uint ConvertFromIpAddressToInteger(String ipAddress)
        {
            return BitConverter.ToUInt32(IPAddress.Parse(ipAddress).GetAddressBytes(), 0);
        }
    }
}
