/*
 * Client for the remote licensing service: it activates, deactivates, moves and queries product
 * activation codes and fetches maintenance status over HTTP. Each PKC method follows the same
 * path. It builds a JSON string, encrypts it with StringEncryptor and POSTs it. The encrypted
 * reply is decrypted, read as XML through the JSON reader factory, and one element is pulled out
 * with XPath. GetMaintenanceInfo instead sends a plain GET and parses an unencrypted reply. All
 * methods resolve their server through GetServerURL, which prefers a registry value and otherwise
 * builds a default address. Errors are logged through the shared static log and reported as a
 * false return, never thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Net;
using System.Net.Cache;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Seagull.Framework.Logging;
using Seagull.Security;

namespace Seagull.License
{
    /// <summary>
    /// Different server API Category. Currently we define two category of customer portal servers and its APIs.
    /// This helps to redirect the call to correct customer portal servers based on the API Category.
    /// </summary>
    public enum ServerApiCategory
    {
        // Customer portal servers for licensing
        Licensing = 0,
        
        // Customer portal servers for telemetry
        Telemetry = 1        
    }

    /// <summary>
    /// Holds no per-instance state: besides the registry path constant there is only the static
    /// log. Each call builds its own request, so calls on one instance do not affect each other.
    /// </summary>
    public class ActivationClient
    {
        /// <summary>
        /// The Activation section root my be overriden to support testing of activation server. This is not general
        /// purpose and is only testing use.
        /// </summary>
        private const string ActivationSectionRoot = @"SOFTWARE\BrivaTia\Common\Activation";

        /// <summary>
        /// Shared by every instance; each catch block writes only the exception message here, so
        /// stack traces are not kept.
        /// </summary>
        private static readonly Log _log = new Log();

        #region public methods

        #region Product Activation Code (PAC)
        /// <summary>
        /// Activate Product Code (PAC). For v11.1 and above.
        /// </summary>
        public bool ActivatePKC(string pkc, int blsVersion, uint blsHardwareHash, string blsRegion, int blsNumberOfPkcs, string blsIP, string blsHostName, int messageLangId, out string licenseInfo)
        {          
            // The out value is set before any exit, so every false return leaves it empty.
            licenseInfo = string.Empty;
            // A null, empty or whitespace-only code is rejected without any network call.
            if (string.IsNullOrWhiteSpace(pkc))
            {
                return false;
            }

            // The loop makes one pass with index 0, so only server number 1 is tried; an exception
            // ends that pass and control reaches the final return false.
            for (int index = 0; index < 1; ++index)
            {
                // The category is left at its default, Licensing, so a telemetry address is never
                // used here.
                string url = GetServerURL(index + 1);

                try
                {
                    // Numbers go into the JSON unquoted and strings inside quotes. For example,
                    // pkc "ABC" with blsVersion 11 begins {"PKC" : "ABC", "BlsVersion" : 11, and
                    // the hash is written as its unsigned decimal value.
                    string jsonInputString = "{\"PKC\" : \"" + pkc + "\"" + ", \"BlsVersion\" : " + blsVersion
                        + ", \"BlsHardwareHash\" : " + blsHardwareHash + ", \"BlsRegion\" : \"" + blsRegion
                        + "\", \"BlsNumberOfPkcs\" : " + blsNumberOfPkcs + ", \"BlsIP\" : \"" + blsIP
                        + "\", \"BlsHostname\" : \"" + blsHostName + "\", \"MessageLangId\" : " + messageLangId + "}";

                    // The whole JSON text is encrypted and sent as plain text, and the reply is
                    // decrypted below, so both ends must use the same StringEncryptor scheme.
                    string encryptedInputJson = StringEncryptor.Encrypt(jsonInputString);

                    string fullUrl = url + "/Activation/api/License/ActivatePKC";

                    var req = (HttpWebRequest)WebRequest.Create(fullUrl);
                    // Timeout is in milliseconds (5 seconds). It bounds GetRequestStream and
                    // GetResponse, and expiry raises a WebException that the catch turns into
                    // false.
                    req.Timeout = 5000;
                    req.Method = "POST";
                    // Bypassing the cache makes every call reach the server, so a stale activation
                    // answer is never reused.
                    req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    req.UserAgent = "Activation Client";

                    byte[] data = Encoding.UTF8.GetBytes(encryptedInputJson);

                    req.ContentType = "text/plain; charset=utf-8";
                    // The length is the UTF-8 byte count, not the character count, and must be set
                    // before the request stream is opened; writing a different number of bytes
                    // makes the request fail.
                    req.ContentLength = data.Length;

                    Stream reqStream = req.GetRequestStream();
                    reqStream.Write(data, 0, data.Length);
                    // Closing the stream completes the upload; GetResponse follows only after
                    // that.
                    reqStream.Close();

                    string encryptedJson = string.Empty;

                    // GetResponse throws a WebException for error status codes, so a server-side
                    // rejection is also handled by the catch below.
                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(respStream))
                        {
                            encryptedJson = sReader.ReadToEnd();
                        }
                    }

                    // An empty or whitespace result skips parsing, yet the call still returns true
                    // with licenseInfo left empty.
                    string jsonString = StringEncryptor.Decrypt(encryptedJson);

                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        // The JSON reader exposes each JSON property as an XML element of the same
                        // name under a root element. The //LicenseInfo XPath matches it at any
                        // depth. If it is absent, .Value on null throws, and the catch returns
                        // false.
                        var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonString), new XmlDictionaryReaderQuotas());
                        var root = XElement.Load(reader);

                        if (root == null)
                        {
                            throw new Exception("Invalid json input.");
                        }

                        licenseInfo = root.XPathSelectElement("//LicenseInfo").Value;
                    }

                 // True means the round trip succeeded, not that licenseInfo is non-empty.
                 return true;
                }
                catch (Exception ex)
                {
                    // Logs the failure and moves to the next pass. With a one-pass loop, that
                    // means the final return false.
                    _log.Error("ActivatePKC: {0}", ex.Message);
                    continue;
                }                
            }

            return false;
        }

        /// <summary>
        /// Same request pattern as ActivatePKC against the DeactivatePKC endpoint. It differs in
        /// that it returns true only when the decrypted reply is non-empty and its
        /// remaining-activation count parses; an empty reply falls through to false.
        /// </summary>
        public bool DeactivatePKC(string pkc, uint blsHardwareHash, string LicenseSummary, out int numberOfRemainingActivations)
        {
            numberOfRemainingActivations = 0;
            if (string.IsNullOrWhiteSpace(pkc))
            {
                return false;
            }

            for (int index = 0; index < 1; ++index)
            {
                string url = GetServerURL(index + 1);

                try
                {
                    // Here the hash is placed inside quotes, so the server receives it as a JSON
                    // string rather than a number; LicenseSummary is sent as given.
                    string jsonInputString = "{\"PKC\" : \"" + pkc + "\"," + "\"BlsHardwareHash\" : \"" + blsHardwareHash +
                        "\"," + "\"LicenseSummary\" :\"" + LicenseSummary + "\"}";

                    string encryptedInputJson = StringEncryptor.Encrypt(jsonInputString);

                    string fullUrl = url + "/Activation/api/License/DeactivatePKC";

                    var req = (HttpWebRequest)WebRequest.Create(fullUrl);
                    req.Timeout = 5000;
                    req.Method = "POST";
                    req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    req.UserAgent = "Activation Client";

                    byte[] data = Encoding.UTF8.GetBytes(encryptedInputJson);

                    req.ContentType = "text/plain; charset=utf-8";
                    req.ContentLength = data.Length;

                    Stream reqStream = req.GetRequestStream();
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();

                    string encryptedJson = string.Empty;

                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(respStream))
                        {
                            encryptedJson = sReader.ReadToEnd();
                        }
                    }

                    string jsonString = StringEncryptor.Decrypt(encryptedJson);

                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonString), new XmlDictionaryReaderQuotas());
                        var root = XElement.Load(reader);

                        if (root == null)
                        {
                            throw new Exception("Invalid json input.");
                        }

                        // The element text is converted with Convert.ToInt32, so "3" gives 3. A
                        // missing element or non-numeric text throws, and the count stays 0 while
                        // false is returned.
                        numberOfRemainingActivations = Convert.ToInt32(root.XPathSelectElement("//NumberOfRemainingActivations").Value);
                        return true;
                    }                    
                }
                catch (Exception ex)
                {
                    _log.Error("DeactivatePKC: {0}", ex.Message);
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the server for the license info of an already activated code. Its flow and return
        /// rules match ActivatePKC: true after any successful round trip, even with an empty reply.
        /// </summary>
        public bool GetActivatedPKCInfo(string pkc, uint blsHardwareHash, string licenseSummary, out string licenseInfo)
        {
            licenseInfo = string.Empty;
            if (string.IsNullOrWhiteSpace(pkc))
            {
                return false;
            }

            for (int index = 0; index < 1; ++index)
            {
                string url = GetServerURL(index + 1);

                try
                {
                    // Unlike DeactivatePKC, the hash is written unquoted here, as a JSON number.
                    string jsonInputString = "{\"PKC\" : \"" + pkc + "\"," + "\"BlsHardwareHash\":" + blsHardwareHash + "," +
                        "\"LicenseSummary\":\"" + licenseSummary + "\"}";
                    string encryptedInputJson = StringEncryptor.Encrypt(jsonInputString);

                    string fullUrl = url + "/Activation/api/License/GetActivatedPKCInfo";

                    var req = (HttpWebRequest)WebRequest.Create(fullUrl);
                    req.Timeout = 5000;
                    req.Method = "POST";
                    req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    req.UserAgent = "Activation Client";

                    byte[] data = Encoding.UTF8.GetBytes(encryptedInputJson);

                    req.ContentType = "text/plain; charset=utf-8";
                    req.ContentLength = data.Length;

                    Stream reqStream = req.GetRequestStream();
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();

                    string encryptedJson = string.Empty;

                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(respStream))
                        {
                            encryptedJson = sReader.ReadToEnd();
                        }
                    }

                    string jsonString = StringEncryptor.Decrypt(encryptedJson);
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonString), new XmlDictionaryReaderQuotas());
                        var root = XElement.Load(reader);

                        if (root == null)
                        {
                            throw new Exception("Invalid json input.");
                        }

                        licenseInfo = root.XPathSelectElement("//LicenseInfo").Value;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    _log.Error("GetActivatedPKCInfo: {0}", ex.Message);
                    continue;
                }                
            }
            return false;
        }

        /// <summary>
        /// Sends the code together with the previous hash and the new server's version, hash,
        /// region, IP and name, and returns the license info the server replies with. The return
        /// rules are the same as ActivatePKC.
        /// </summary>
        public bool MovePKC(string pkc, uint oldBlsHardwareHash,
            int newBlsVersion, uint newBlsHardwareHash, string newBlsRegion,
            string newBlsIP, string newBlsName, out string licenseInfo)
        {
            licenseInfo = string.Empty;
            if(string.IsNullOrWhiteSpace(pkc))
            {
                return false;
            }

            for (int index = 0; index < 1; ++index)
            {
                string url = GetServerURL(index + 1);

                try
                {
                    // Both hashes and the version go out as numbers; region, IP and name go out as
                    // quoted strings.
                    string jsonInputString = "{\"PKC\" : \"" + pkc + "\"," + "\"OldBlsHardwareHash\" : " +
                           oldBlsHardwareHash + "," + "\"NewBlsVersion\" : " + newBlsVersion + "," +
                            "\"NewBlsHardwareHash\" : " + newBlsHardwareHash + "," + "\"NewBlsRegion\" : \"" +
                            newBlsRegion + "\"," + "\"NewBlsIP\" : \"" + newBlsIP + "\"," + "\"NewBlsName\" : \"" +
                            newBlsName + "\"}";

                    string encryptedInputJson = StringEncryptor.Encrypt(jsonInputString);
                    string fullUrl = url + "/Activation/api/License/MovePKC";

                    var req = (HttpWebRequest)WebRequest.Create(fullUrl);
                    req.Timeout = 5000;
                    req.Method = "POST";
                    req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    req.UserAgent = "Activation Client";

                    byte[] data = Encoding.UTF8.GetBytes(encryptedInputJson);

                    req.ContentType = "text/plain; charset=utf-8";
                    req.ContentLength = data.Length;

                    Stream reqStream = req.GetRequestStream();
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();

                    string encryptedJson = string.Empty;

                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sReader = new StreamReader(respStream))
                        {
                            encryptedJson = sReader.ReadToEnd();
                        }
                    }

                    string jsonString = StringEncryptor.Decrypt(encryptedJson);
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(jsonString), new XmlDictionaryReaderQuotas());
                        var root = XElement.Load(reader);

                        if (root == null)
                        {
                            throw new Exception("Invalid json input.");
                        }

                        licenseInfo = root.XPathSelectElement("//LicenseInfo").Value;
                    }

                    return true;
                }
                catch(Exception ex)
                {
                    _log.Error("MovePKC: {0}", ex.Message);
                    continue;
                }
            }

            return false;
        }

        #endregion Product Activation Code (PAC)

        #region maintenance

        /// <summary>
        /// Get maintenance status information from server for the given support maintenance number.
        /// </summary>
        /// <param name="supportNumber">The license Support Maintenance Number.</param>
        /// <param name="maintenanceStatus">True if license maintenance is still in effect, otherwise false.</param>
        /// <param name="expirationDate">The license maintenance expiration date.</param>
        /// <param name="initialMonths">The initial maintenance period in months.</param>
        public bool GetMaintenanceInfo(string supportNumber,
                                       out Boolean maintenanceStatus,
                                       out DateTime? expirationDate,
                                       out int initialMonths)
        {
            // All outs get defaults first, so an early false leaves status false, date null and
            // months 0.
            maintenanceStatus = false;
            expirationDate = null;
            initialMonths = 0;

            if (string.IsNullOrWhiteSpace(supportNumber))
            {
                return false;
            }

            for (int index = 0; index < 1; ++index)
            {
                string url = GetServerURL(index + 1);

                try
                {
                    // The support number travels in the query string of a GET. No StringEncryptor
                    // call is made in either direction for this request.
                    string fullUrl = url + string.Format("/Activation/api/Maintenance/GetMaintenanceInfo?supportNumber={0}", supportNumber);

                    var req = (HttpWebRequest)WebRequest.Create(fullUrl);

                    req.Timeout = 5000;
                    req.Method = "GET";
                    req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
                    req.UserAgent = "Activation Client";

                    string response = string.Empty;
                    using (var resp = (HttpWebResponse)req.GetResponse())
                    using (var respStream = resp.GetResponseStream())
                    using (var sReader = new StreamReader(respStream))
                    {
                        response = sReader.ReadToEnd();
                    }

                    // The reply is parsed directly as JSON. An empty or non-JSON body makes the
                    // reader throw, which leads to the catch.
                    var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(response), new XmlDictionaryReaderQuotas());
                    var root = XElement.Load(reader);

                    if (root == null)
                    {
                        return false;
                    }

                    // The outs are assigned one after another. If a later conversion throws, the
                    // earlier ones keep their new values even though false is returned.
                    maintenanceStatus = Convert.ToBoolean(root.XPathSelectElement("//HasMaintenance").Value);
                    // Convert.ToDateTime parses the text with the current culture's date rules.
                    expirationDate = Convert.ToDateTime(root.XPathSelectElement("//ExpirationDate").Value);
                    initialMonths = Convert.ToInt32(root.XPathSelectElement("//InitialDurationMonths").Value);

                    return true;
                }
                catch (Exception e)
                {
                   _log.Error("Failed to retrieve license maintenance expiration information. Details: {0}", e.Message);
                    continue;
                }
            }
            // Reached only after the single pass has failed.
            return false;
        }
        #endregion maintenance        

        #endregion public methods

        #region private/shared methods
        /// <summary>
        /// Get customer portal server URL for a given number and category. There are 2 different
        /// category of servers and it can be passed as parameter while making a request call. Based on
        /// the category, appropriate server URL will be returned.
        /// </summary>                
        public static string GetServerURL(int number, ServerApiCategory category = ServerApiCategory.Licensing)
        {
            // Empty is the marker for "no registry address"; it triggers the defaults further
            // down.
            var url = string.Empty;

            // The number picks the registry value name, so 1 reads Server1 and 2 reads Server2.
            var key = string.Format("Server{0}", number);
            try
            {
                // OpenSubKey returns null when the key is absent. Any registry exception is
                // swallowed by the empty catch, and the code falls back to the defaults.
                using (var rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ActivationSectionRoot))
                {
                    if (rk != null)
                    {
                        // The as-cast yields null for a non-string value, such as a DWORD, which
                        // is then treated like a missing value.
                        url = rk.GetValue(key) as string;
                        if (!string.IsNullOrEmpty(url))
                        {
                            // The exact word activationstage, in any letter case, is replaced with
                            // the fixed staging address instead of being used as a host name.
                            if (string.Compare(url, "activationstage", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                url = "https://activationstage.licensing.example";  // Added for testing
                            }
                            else if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) &&
                                     !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                            {
                                url = "http://" + url;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // A registry address wins for both categories; the category only matters when no
            // address was found.
            if (string.IsNullOrEmpty(url))
            {
                // Telemetry gets a single fixed address regardless of number.
                if (category == ServerApiCategory.Telemetry)
                {
                    return "https://telemetry.licensing.example";
                }

                // for this to work allow the "license1" and "license2" server names to resolve to actual server IP addresses
                url = @"https://license";
                // Number 1 yields host suffix 1, and any other number (0, 2, 7) yields suffix 2.
                url += (number == 1) ? "1" : "2";
                url += ".licensing.example";
            }

            return url;
        }
        #endregion private/shared methods
    }
}
