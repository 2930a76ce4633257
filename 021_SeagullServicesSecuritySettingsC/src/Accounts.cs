using System;
using System.Collections.Generic;
using System.Management;
using System.Net;

using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;

namespace Seagull.Services.SecuritySettings.Contracts
{
    /// <summary>
    /// Account searches against three sources: the local machine through WMI, a fixed set of
    /// well-known SIDs, and the Active Directory global catalog.
    /// </summary>
    public class Accounts
    {
        /// <summary>
        /// <see cref="Accounts.Local"/> provides a central clearing house for account related information of the local machine.
        /// It provides the probably only dependable way to enumerate local accounts in an information consistent way.
        /// </summary>
        public class Local
        {
            internal const string
     Win32_Account = "Win32_Account",
     Win32_Group = "Win32_Group",
     Win32_UserAccount = "Win32_UserAccount";

            const string
                DomainCondition = "Domain='{0}'",
                NameCondition = " AND Name='{0}'",
                NamePatternCondition = " AND Name LIKE '{0}%'";

            /// <summary>
            /// Escapes backslashes first, then quotes, so the backslashes added for quotes are not
            /// doubled again. Without this, a name containing a quote would break the WQL string
            /// literal.
            /// </summary>
            static string EscapeWql(string value)
            {
                return value.Replace("\\", "\\\\").Replace("'", "\\'");
            }

            /// <summary>
            /// Returns the local account with exactly this name, or null when there is no match,
            /// more than one match, or a WMI error. An empty name queries the whole domain and so
            /// usually yields null.
            /// </summary>
            static internal UserAccount GetLocalAccount(string name)
            {
                UserAccount mAccountInfo = null;
                // This uses Environment.MachineName, the same as Find(name, className).
                string query = string.Format(DomainCondition, EscapeWql(Environment.MachineName));
                if (!string.IsNullOrEmpty(name))
                {
                    query += string.Format(NameCondition, EscapeWql(name));
                }
                SelectQuery sQuery = new SelectQuery(Win32_Account, query);
                try
                {
                    ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(sQuery);
                    ManagementObjectCollection mObjectCollection = mSearcher.Get();
                    if (mObjectCollection.Count == 1)
                    {
                        foreach (ManagementObject mObject in mObjectCollection)
                        {
                            mAccountInfo = CreateUserAccount(mObject);
                            return mAccountInfo;
                        }
                    }
                }
                catch (Exception)
                {
                }
                return mAccountInfo;
            }

            /// <param name="name">The name to search for</param>
            public static List<UserAccount> Find(string name)
            {
                List<UserAccount> list = new List<UserAccount>();

                list.AddRange(BuiltIn.Find(name));
                list.AddRange(Find(name, Win32_Group));
                list.AddRange(Find(name, Win32_UserAccount));

                return list;
            }

            /// <param name="name">The name to search for</param>
            static List<UserAccount> Find(string name, string className)
            {
                var list = new List<UserAccount>();
                string query = string.Format(DomainCondition, EscapeWql(Environment.MachineName));
                if (!string.IsNullOrEmpty(name))
                {
                    // LIKE treats % and _ in the name as wildcards, since EscapeWql escapes only
                    // backslashes and quotes.
                    query += string.Format(NamePatternCondition, EscapeWql(name));
                }

                SelectQuery sQuery = new SelectQuery(className, query);
                try
                {
                    ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(sQuery);
                    foreach (ManagementObject mObject in mSearcher.Get())
                    {
                        list.Add(CreateUserAccount(mObject));
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.ToString());
                }
                return list;
            }

            /// <summary>
            /// Creates a <see cref="UserAccount"/> for the given Windows account management object.
            /// </summary>
            /// <param name="mObject">A Win32_UserAccount or Win32_Group management object.</param>
            static UserAccount CreateUserAccount(ManagementObject mObject)
            {

                UserAccount mAccountInfo = null;

                // Get the name of the class that this object instantiates.
                // It should be Win32_UserAccount or Win32_Group, since we are
                // searching for Windows accounts.
                string className = mObject.ClassPath.ClassName;
                if (className != Win32_Group &&
                     className != Win32_UserAccount)
                {
                    throw new ArgumentException(
                        "The ManagementObject specified does not represent a Windows user or group.");
                }

                // Obtain the account and group information.
                mAccountInfo = new UserAccount();

                mAccountInfo.AccountType = className == Win32_UserAccount ? AccountType.User :
                    AccountType.Group;

                if (mAccountInfo.AccountType == AccountType.User)
                {
                    string distinguishedName = mObject["FullName"] as string;
                }

                string Name = mObject["Name"] as string;
                string Caption = mObject["Caption"] as string;
                string STRsid = mObject["SID"] as string;
                string Domain = mObject["Domain"] as string;

                // Empty WMI values are skipped, so those properties keep the defaults of a new
                // UserAccount.
                if (!string.IsNullOrEmpty(Name))
                    mAccountInfo.Name = Name;
                if (!string.IsNullOrEmpty(Caption))
                    mAccountInfo.Caption = Caption;
                if (!string.IsNullOrEmpty(Domain))
                    mAccountInfo.Domain = Domain;
                if (!string.IsNullOrEmpty(STRsid))
                    mAccountInfo.SID = STRsid;
                return mAccountInfo;
            }
        }

        /// <summary>
        /// <see cref="Accounts.BuiltIn"/> provides lookup/scouring facility for stock(Well Known) Windows accounts/groups.
        /// These are defined in <see cref="_builtInAccountSids"/>.  
        /// <para>NOTE: ALL methods here have to refer to  the <see cref="SIDLookup"/> facility indirectly.</para>
        /// <para>This class is used by <see cref="Accounts"/> to complete the list of <see cref="UserAccount"/>s and
        /// keep its semantics consistent.</para>
        /// </summary>
        internal class BuiltIn
        {
            /// <summary>
            /// Everyone, BUILTIN\Administrators and BUILTIN\Users, given as SID strings so they
            /// resolve to names on systems in any language.
            /// </summary>
            static readonly string[] _builtInAccountSids = new string[] { "S-1-1-0", "S-1-5-32-544", "S-1-5-32-545" };

            /// <summary>
            /// Case-insensitive prefix match on resolved names. A SID that fails to resolve has a
            /// null Name; the exception this causes is swallowed and the entry is skipped. A null
            /// name argument throws and is swallowed in the same way.
            /// </summary>
            public static List<UserAccount> Find(string name)
            {
                var list = new List<UserAccount>();
                foreach (string builtInAccountSID in _builtInAccountSids)
                {
                    try
                    {
                        var ua = SIDLookup.FindName(builtInAccountSID);
                        if (ua.Name.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
                        {
                            list.Add(ua);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return list;
            }
        }

        public static class ActiveDirectory
        {
            static readonly string[] properties = new string[] { "displayname", "cn", "samaccountname", "userprincipalname", "objectsid", "canonicalname" };


            /// <summary>
            /// <para>Translates the ActiveDirectory specific <see cref="SearchResult"/> to library's notion of a <see cref="UserAccount"/> object and adds it to the list. </para>
            /// </summary>
            /// <param name="searchResult"> <see cref="SearchResult"/></param>
            /// <param name="acctType">funneled from <see cref="FindAccounts"/></param>
            static void AddUserAccount(ref List<UserAccount> accountList, SearchResult searchResult, AccountType acctType)
            {
                string displayName = GetProperty(searchResult, "displayname");
                string commonName = GetProperty(searchResult, "cn");
                string samAccountName = GetProperty(searchResult, "samaccountname");
                string userPrincipalName = GetProperty(searchResult, "userprincipalname");

                //this is not the same as the distinguished name; see below
                string canonicalName = GetProperty(searchResult, "canonicalname");

                // Throws if the result has no objectsid, because the value is read without a
                // Contains check; FindAccounts swallows the exception and stops processing the
                // rest of the results.
                byte[] sidBytes = searchResult.Properties["objectsid"][0] as byte[];

                UserAccount userAccount = new UserAccount();
                if (!string.IsNullOrEmpty(displayName))
                    userAccount.Name = displayName;
                else if (!string.IsNullOrEmpty(commonName))
                    userAccount.Name = commonName;

                if (!string.IsNullOrEmpty(samAccountName))
                    userAccount.LogonName = samAccountName;

                if (!string.IsNullOrEmpty(canonicalName))
                    //canonicalname is outputted in slash separated format, so the first segment is taken as the domain
                    userAccount.Domain = canonicalName.Split('/')[0];

                if (!string.IsNullOrEmpty(userPrincipalName))
                    userAccount.Caption = userPrincipalName;
                else if (!string.IsNullOrEmpty(userAccount.Domain))
                    userAccount.Caption = samAccountName + "@" + userAccount.Domain;

                if (sidBytes.Length > 0)
                {
                    var securityIdentifier = new SecurityIdentifier(sidBytes, 0);
                    userAccount.SID = securityIdentifier.ToString();
                }

                userAccount.AccountType = acctType;
                accountList.Add(userAccount);
            }
            static void getDomainNames(out string distinguished, out List<string> dcs)
            {
                DirectoryEntry entry = new DirectoryEntry("GC://rootDSE");
                dcs = new List<string>();
                distinguished = entry.Properties["rootDomainNamingContext"][0] as string;

                // Build a list of the root domain DNS hostnames and GC dns names
                foreach (var value in entry.Properties["dnsHostName"])
                {
                    dcs.Add(value as string);
                }
                foreach (var value in entry.Properties["ldapServiceName"])
                {
                    string v = value as string;
                    dcs.Add(v.Substring(0, v.IndexOf(':')));
                }
            }

            static string GetProperty(SearchResult searchResult, string PropertyName)
            {
                if (searchResult.Properties.Contains(PropertyName))
                {
                    return searchResult.Properties[PropertyName][0].ToString();
                }
                else
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Escapes LDAP filter metacharacters as in RFC 4515. "*" is left as is so callers can
            /// use wildcards; when there is none, one is appended, turning the name into a prefix
            /// match, so "bob" becomes "bob*".
            /// </summary>
            static string Normalize(string name)
            {
                // Backslash must be replaced first; otherwise the backslashes added by the later
                // escapes would themselves be escaped.
                name = name.Replace("\\", "\\5C");
                name = name.Replace("(", "\\28");
                name = name.Replace(")", "\\29");
                name = name.Replace("\0", "\\00");
                if (name.IndexOf('*') == -1)
                {
                    name = name + '*';
                }
                return name;
            }

            /// <summary>
            /// <para>returns the search result of a query over distributed GC:// queried servers</para>
            /// NOTE: One distributed Query call use up to a maximum GC servers present in the domain, but the query figures out a server thats alive to return the search result.
            /// Subsequently, all the GC:// servers are effectively reordered in the list so that the next query uses just one(the next server in the list).
            /// </summary>
            static SearchResultCollection Query(string query, List<string> domainControllers)
            {
                for (int i = 0; i < domainControllers.Count; i++)
                {
                    string v = domainControllers[i];
                    using (DirectoryEntry entry = new DirectoryEntry("GC://" + v))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(entry, query))
                        {
                            foreach (string s in properties)
                            {
                                searcher.PropertiesToLoad.Add(s);
                            }
                            SearchResultCollection results;
                            try
                            {
                                results = searcher.FindAll();
                            }
                            catch
                            {
                                continue;
                            }
                            if (i != 0)
                            {
                                // Rotating left i times puts server i at index 0 while keeping the
                                // order; with [a,b,c] and i=1 the list becomes [b,c,a]. The
                                // caller's list is changed.
                                for (int j = 0; j < i; j++)
                                {
                                    domainControllers.Add(domainControllers[0]);
                                    domainControllers.RemoveAt(0);
                                }
                            }
                            return results;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Lookup Domain controllers.
            /// </summary>
            static List<UserAccount> FindAccounts(AccountType type, string name, ref List<UserAccount> accounts, List<string> dcs)
            {
                name = Normalize(name);
                string query;
                switch (type)
                {
                    case AccountType.User:
                        query = string.Format("(&(objectCategory=person)(objectClass=user)(|(displayname={0})(cn={0})(samaccountname={0})))", name);
                        break;
                    case AccountType.Group:
                        query = string.Format("(&(objectCategory=group)(|(displayname={0})(cn={0})(samaccountname={0})))", name);
                        break;
                    default:
                        return accounts;
                }
                try
                {
                    using (SearchResultCollection srcColl = Query(query, dcs))
                    {
                        foreach (SearchResult searchResult in srcColl)
                        {
                            //since we have defined the SSDL schema for UserAccount at client to follow semantics
                            //same as our WMI UserAccount data at Local.Find, we should have consistency too on server
                            AddUserAccount(ref accounts, searchResult, type);
                        }
                    }
                }
                catch (Exception)
                {
                }
                return accounts;
            }
            /// <summary>
            /// Built-in accounts come first, then domain users, then domain groups. Throws when the
            /// global catalog rootDSE cannot be read, because getDomainNames is not guarded.
            /// </summary>
            public static List<UserAccount> Find(string name)
            {
                var accounts = BuiltIn.Find(name);
                string distinguished;
                List<string> dcs;
                getDomainNames(out distinguished, out dcs);

                FindAccounts(AccountType.User, name, ref accounts, dcs);
                FindAccounts(AccountType.Group, name, ref accounts, dcs);

                return accounts;
            }

            /// <summary>
            /// True only when the machine is joined to a domain and a default directory search
            /// returns at least one entry; every exception counts as false.
            /// </summary>
            public static bool CanConnect()
            {
                try
                {
                    Domain.GetComputerDomain();
                    DirectorySearcher ource = new DirectorySearcher();
                    SearchResult result = ource.FindOne();
                    if (result != null)
                    {
                        return true;
                    }
                }
                catch
                {
                }
                return false;
            }
        }
    }
}
