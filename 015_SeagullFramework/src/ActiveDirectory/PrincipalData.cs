using System;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using Seagull.Framework.Logging;

namespace Seagull.Framework.ActiveDirectory
{
    /// <summary>
    /// The PrincipalData class represents SID, Name, UserPrincipalName (optional), ContextType, and ContextName
    /// of the IdentityReference which can be resolved by an Active Directory principal.
    /// 
    /// Note that using SamAccountName to get the SID is not a reliable approach.  SamAccountName 
    /// is scoped by domain and always tied to a domain, not your local computer.
    /// </summary>
    public class PrincipalData
    {
        static Log _log = new Log();

        static Lazy<ConcurrentDictionary<string, string>> _netbiosDomainNameCache = new Lazy<ConcurrentDictionary<string, string>>(true);

        public PrincipalData()
        {

        }

        public PrincipalData(Principal principal)
        {
            this.ContextType = principal.ContextType;
            if (this.ContextType == ContextType.Domain)
            {
                this.ContextName = GetNetbiosDomainName(principal.Context.Name);
            }
            else
            {
                this.ContextName = Environment.MachineName;
            }
            this.Name = principal.Name;
            this.SamAccountName = principal.SamAccountName;
            this.Sid = principal.Sid.Value;
            this.UserPrincipalName = principal.UserPrincipalName;
        }

        /// <summary>
        /// The Security Identifier (SID) of a user or group is the value that uniquely identifies the account.
        /// </summary>
        public string Sid { get; set; }

        public string Name { get; set; }

        public string SamAccountName { get; set; }

        /// <summary>
        /// The User Principal Name (UPN) is an Internet-style login name that consists of a user name (SAM account name) and a domain name (for the user) linked by the at sign (@), for example someone@example.microsoft.com.
        /// Because it is derived from the user’s email address, typically the user does not need to know it.
        /// </summary>
        public string UserPrincipalName { get; set; }

        public ContextType ContextType { get; set; }

        public string ContextName { get; set; }

        /// <summary>
        /// For users see remarks section of https://msdn.microsoft.com/en-us/library/system.directoryservices.accountmanagement.userprincipal.name(v=vs.110).aspx
        /// </summary>
        public string QuantifiedName
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.WindowsDomainOrMachineName) ? this.Name : $"{this.WindowsDomainOrMachineName}\\{this.Name}";
            }
        }

        public string QuantifiedSamAccountName
        {
            get
            {
                return string.IsNullOrWhiteSpace(this.WindowsDomainOrMachineName) ? this.SamAccountName : $"{this.WindowsDomainOrMachineName}\\{this.SamAccountName}";
            }
        }

        string WindowsDomainOrMachineName
        {
            get { return this.ContextName; }
        }

        // based on http://blog.gurock.com/articles/friendly-active-directory-domains/
        public string GetNetbiosDomainName(string dnsDomainName)
        {
            if (string.IsNullOrWhiteSpace(dnsDomainName))
            {
                return string.Empty;
            }

            string netbiosDomainName = string.Empty;

            if (_netbiosDomainNameCache.Value.TryGetValue(dnsDomainName, out netbiosDomainName))
            {
                return netbiosDomainName;
            }

            try
            {
                using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
                {
                    string configNC = rootDse.Properties["configurationNamingContext"][0].ToString();

                    using (DirectoryEntry searchRoot = new DirectoryEntry("LDAP://cn=Partitions," + configNC))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(searchRoot))
                        {
                            searcher.SearchScope = SearchScope.OneLevel;
                            searcher.PropertiesToLoad.Add("netbiosname");
                            searcher.Filter = string.Format("(&(objectcategory=crossRef)(dnsRoot={0})(netBIOSName=*))", dnsDomainName);

                            var result = searcher.FindOne();

                            if (result != null)
                            {
                                netbiosDomainName = result.Properties["netbiosname"][0].ToString();
                                _netbiosDomainNameCache.Value.AddOrUpdate(dnsDomainName, netbiosDomainName, (k, v) => { return netbiosDomainName; });
                                _log.Info("GetNetbiosDomainName, NetBIOS domain name for {0} is {1}", dnsDomainName, netbiosDomainName);
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return netbiosDomainName;
        }

        /// <summary>
        /// Change the context type from domain to machine if during the process of PrincipalContext.FindByIdentity(sid), the principal 
        /// is not found in the domain but found instead in the local machine.
        /// </summary>
        /// <param name="principalDatas"></param>
        public static void ChangeToMachineContextIfFound(System.Collections.Generic.IEnumerable<PrincipalData> principalDatas)
        {
            using (var machineContext = new PrincipalContext(ContextType.Machine))
            {
                foreach (var principalData in principalDatas.Where(g => g.ContextType == ContextType.Domain))
                {
                    using (var machineResults = Principal.FindByIdentity(machineContext, IdentityType.Sid, principalData.Sid))
                    {
                        if (machineResults is GroupPrincipal)
                        {
                            principalData.ContextType = ContextType.Machine;
                            principalData.ContextName = Environment.MachineName;
                        }
                    }
                }
            }
        }

        public static void SplitQuantifiedName(string quantifiedName, out string domainName, out string name)
        {
            domainName = string.Empty;
            name = string.Empty;
            if (string.IsNullOrWhiteSpace(quantifiedName))
            {
                return;
            }

            var items = quantifiedName.Split(new char[] { '\\' });
            if (items.Length == 2)
            {
                domainName = items[0];
                name = items[1];
            }
            else if (items.Length == 1)
            {
                name = items[0];
            }
        }
    }
}
