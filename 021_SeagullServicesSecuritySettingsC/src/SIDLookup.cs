/*
 * Translates between Windows account names and SID strings by calling the advapi32 account lookup
 * functions through P/Invoke, keeping two in-memory caches so each distinct key is resolved
 * natively once. FindName turns a SID string into a UserAccount, and FindSID turns an account name
 * into a SID string. Failed lookups are cached too, marked by a null name, and FindName also fills
 * the name-to-SID cache. Entries leave either cache only through PurgeStaleData, which lets
 * callers expire failed lookups sooner than successful ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
namespace Seagull.Services.SecuritySettings.Contracts
{
    public class SIDLookup
    {
        /// <summary>
        /// Win32 error codes that GetLastWin32Error returns after a failed lookup call.
        /// </summary>
        const int NO_ERROR = 0;
        const int ERROR_INSUFFICIENT_BUFFER = 122;
        const int ERROR_INVALID_FLAGS = 1004;

        /// <summary>
        /// Each cache has its own lock, so SID and name lookups do not block each other.
        /// </summary>
        static object _locks2u = new object();
        static object _lockn2s = new object();
        /// <summary>
        /// Keyed by the SID string exactly as the caller passed it, with no case or format
        /// normalization.
        /// </summary>
        static Dictionary<string, UserAccount> _SIDtoUser = new Dictionary<string, UserAccount>();
        /// <summary>
        /// Keyed by the lower-case account name, so lookups differing only in case share one entry.
        /// </summary>
        static Dictionary<string, Name> _nameToSID = new Dictionary<string, Name>();

        /// <summary>
        /// The name field holds the resolved SID string, or null when the lookup failed; lastUsed
        /// is the time the entry was stored.
        /// </summary>
        private struct Name
        {
            public string name;
            public DateTime lastUsed;
        }

        /// <summary>
        /// Gives the byte length of a native SID so FindName can copy it into a managed array.
        /// </summary>
        [DllImport("advapi32.dll")]
        static extern uint GetLengthSid(IntPtr pSid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ConvertSidToStringSid(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)]
                byte[] pSID,
            out IntPtr ptrSid);

        [DllImport("kernel32.dll")]
        static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Values match the native SID_NAME_USE numbering, which starts at 1; FindName maps only
        /// four of them to an AccountType.
        /// </summary>
        enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// The Windows LookupAccountSid() API wrapper.
        /// </summary>
        /// <param name="lpSystemName">Name of the system.</param>
        /// <param name="Sid">The SID array.</param>
        /// <param name="lpName">The account name of the SID.</param>
        /// <param name="cchName">Size of the account name buffer.</param>
        /// <param name="ReferencedDomainName">The domain in which the account is found.</param>
        /// <param name="cchReferencedDomainName">Size of the reference domain buffer.</param>
        /// <param name="peUse">The type of account the SID represents.</param>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool LookupAccountSid(
            string lpSystemName, // name of local or remote computer
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)]
            byte[] Sid,          // security identifier
            StringBuilder lpName,    // account name buffer
            ref uint cchName, // size of account name buffer
            StringBuilder ReferencedDomainName, // domain name
            ref uint cchReferencedDomainName, // size of domain name buffer
            out SID_NAME_USE peUse);  // SID type

        /// <summary>
        /// FindSID calls this twice: first with null buffers to learn the sizes, then with buffers
        /// of those sizes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupAccountName(
            string lpSystemName, // name of local or remote computer
            string lpAccountName,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 0)]
            byte[] Sid,          // security identifier
            ref uint cbSid,
            StringBuilder ReferencedDomainName, // domain name
            ref uint cchReferencedDomainName, // size of domain name buffer
            out SID_NAME_USE peUse);  // SID type

        /// <summary>
        /// Removes entries last stored before the given limit: answeredLimit applies to successful
        /// entries and unansweredLimit to failed ones (null name).
        /// </summary>
        public static void PurgeStaleData(DateTime answeredLimit, DateTime unansweredLimit)
        {
            // The matches are copied with ToList before removal, because a Dictionary cannot be
            // changed while it is being enumerated.
            lock (_locks2u)
                _SIDtoUser.Where(kvp => kvp.Value.Name != null ? 
                        kvp.Value.lastUsed < answeredLimit : 
                        kvp.Value.lastUsed < unansweredLimit).ToList().
                            ForEach(kvp => { _SIDtoUser.Remove(kvp.Key);});
            lock (_lockn2s)
                _nameToSID.Where(kvp => kvp.Value.name != null ? 
                        kvp.Value.lastUsed < answeredLimit : 
                        kvp.Value.lastUsed < unansweredLimit).ToList().
                            ForEach(kvp => { _nameToSID.Remove(kvp.Key);});
            
        }

        /// <summary>
        /// The first LookupAccountName call always fails on purpose, reporting the SID and domain
        /// buffer sizes in cbSid and cchReferencedDomainName.
        /// </summary>
        public static string FindSID(string userName)
        {
            string un = userName.ToLowerInvariant();
            Name name;
            lock (_lockn2s)
            {
                if (_nameToSID.TryGetValue(un, out name))
                {
                    name.lastUsed = DateTime.Now;
                    return name.name;
                }
            }

            byte[] sid = null;
            uint cbSid = 0;
            uint cchReferencedDomainName = 0;
            string sidString = null;

            SID_NAME_USE peUse;
            if (!LookupAccountName(null, userName, null, ref cbSid, null, ref cchReferencedDomainName, out peUse))
            {
                int result = Marshal.GetLastWin32Error();
                // Either error code is taken as the sizing reply. Any other error leaves sidString
                // null.
                if (result == ERROR_INSUFFICIENT_BUFFER ||
                    result == ERROR_INVALID_FLAGS)
                {
                    sid = new byte[cbSid];
                    result = 0;
                    StringBuilder Domain = new StringBuilder((int)cchReferencedDomainName);

                    if (!LookupAccountName(null, userName, sid, ref cbSid, Domain, ref cchReferencedDomainName, out peUse))
                        result = Marshal.GetLastWin32Error();

                    if (result == NO_ERROR)
                    {
                        IntPtr ptrSid;
                        // ConvertSidToStringSid allocates the string natively; it is read into
                        // managed memory, then released with LocalFree.
                        if (ConvertSidToStringSid(
                            sid,
                            out ptrSid))
                        {
                            string strSid = Marshal.PtrToStringAuto(ptrSid);
                            LocalFree(ptrSid);
                            sidString = strSid;
                        }
                    }
                }
            }

            // The result is cached even when it is null, so a name that cannot be resolved is not
            // looked up again until PurgeStaleData removes it.
            name = default(Name);
            name.name = sidString;
            name.lastUsed = DateTime.Now;
            lock (_lockn2s)
                _nameToSID[un] = name;
            return sidString;
        }

        public static UserAccount FindName(string sid)
        {
            UserAccount ans;
            lock (_locks2u)
            {
                if (_SIDtoUser.TryGetValue(sid, out ans))
                {
                    ans.lastUsed = DateTime.Now;
                    return ans;
                }
            }

            // Both builders start at the default capacity of 16, so the first LookupAccountSid
            // call succeeds only for short names and domains; otherwise it reports the needed
            // sizes.
            ans=new UserAccount();
            ans.SID = sid;
            StringBuilder name = new StringBuilder();
            uint cchName = (uint)name.Capacity;
            StringBuilder referencedDomainName = new StringBuilder();
            uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
            SID_NAME_USE sidUse;

            int err = NO_ERROR;
            IntPtr ptrSid = new IntPtr(0);

            // A string that is not a valid SID is cached with only SID set and returned at once.
            if (!ConvertStringSidToSid(sid, out ptrSid))
            {
                lock (_locks2u)
                    _SIDtoUser[sid] = ans;
                return ans;
            }
            // For example, a SID with two subauthorities is 8 + 2*4 = 16 bytes.
            int byteCount = (int)GetLengthSid(ptrSid);
            byte[] bytes = new byte[byteCount];

            Marshal.Copy(ptrSid, bytes, 0, byteCount);
            Marshal.FreeHGlobal(ptrSid);

            // Call LookupAccountSid first to get the name and domain name.
            if (!LookupAccountSid(null, bytes, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
            {
                err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER)
                {
                    // Grows each buffer to the length the failed call reported, then retries once
                    // with the same SID bytes.
                    name.EnsureCapacity((int)cchName);
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                    err = NO_ERROR;
                    if (!LookupAccountSid(null, bytes, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
                    {
                        err = Marshal.GetLastWin32Error();
                    }
                }
            }

            if (err == NO_ERROR)
            {
                // Any other SID type returns the account with only SID set, without caching it or
                // seeding the reverse cache.
                switch (sidUse)
                {
                    case SID_NAME_USE.SidTypeUser:
                    case SID_NAME_USE.SidTypeAlias:
                        ans.AccountType = AccountType.User;
                        break;

                    case SID_NAME_USE.SidTypeGroup:
                    case SID_NAME_USE.SidTypeWellKnownGroup:
                        ans.AccountType = AccountType.Group;
                        break;
                    default:
                        return ans;
                }

                ans.Name = name.ToString();
                ans.Domain = referencedDomainName.ToString();
                // For example, Domain "HOST" and Name "svc" give LogonName "HOST\svc"; with an
                // empty domain the LogonName is just the name.
                if (ans.Domain.Length > 0)
                    ans.LogonName = ans.Domain + '\\' + ans.Name;
                else
                    ans.LogonName = ans.Name;
                ans.lastUsed = DateTime.Now;
            }
            // Stored even when the lookup failed, in which case the entry has no Name and falls
            // under unansweredLimit in PurgeStaleData.
            lock (_locks2u)
                _SIDtoUser[sid] = ans;

            // Also seeds the reverse cache under "domain\name" in lower case. On failure this key
            // is just "\".
            Name _name = default(Name);
            // The key matches the lower-case form FindSID uses, so a later FindSID for "HOST\svc"
            // in any case is answered from the cache.
            StringBuilder sb=new StringBuilder();
            sb.Append(ans.Domain);sb.Append(@"\"); sb.Append(ans.Name);
            _name.name = sid;
            _name.lastUsed = ans.lastUsed;
            lock (_lockn2s)
                _nameToSID[sb.ToString().ToLowerInvariant()] = _name;

            return ans;
        }
    }
}
