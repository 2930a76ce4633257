using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Seagull.Services.SecuritySettings.Contracts
{
    /// <summary>
    /// A label format encryption key, as returned by GetActiveFormatEncryptionKey and
    /// GetFormatEncryptionKeys. No caller reads its members.
    /// </summary>
    [DataContract]
    public class EncryptionKey
    {
    }

    /// <summary>
    /// One permission check sent to PermissionCheck: who asks, the application permissions
    /// requested and the file rights requested per path.
    /// </summary>
    [DataContract]
    public class SecurityQuery
    {
        [DataMember]
        public UserAccount user;

        [DataMember]
        public List<SecurityPermission> requested = new List<SecurityPermission>();

        [DataMember]
        public List<FileSecurityQuery> fileSecurity = new List<FileSecurityQuery>();
    }

    /// <summary>
    /// The answer to a SecurityQuery. Each requested permission lands in allowed, denied or
    /// digitalSignature (allowed once the user signs); canOverride tells whether a denial may be
    /// lifted by logging in as another user. fileSecurity returns the queries with their allowed
    /// masks filled in, in the order they were sent.
    /// </summary>
    [DataContract]
    public class SecurityResult
    {
        [DataMember]
        public List<SecurityPermission> allowed = new List<SecurityPermission>();

        [DataMember]
        public List<SecurityPermission> denied = new List<SecurityPermission>();

        [DataMember]
        public bool canOverride;

        [DataMember]
        public List<SecurityPermission> digitalSignature = new List<SecurityPermission>();

        [DataMember]
        public List<FileSecurityQuery> fileSecurity = new List<FileSecurityQuery>();
    }

    /// <summary>
    /// The permissions of one check that ended with the same event, for LogPermissionCheck.
    /// </summary>
    [DataContract]
    public class LogEventBunch
    {
        [DataMember]
        public SecurityEvent securityEvent;

        [DataMember]
        public List<SecurityPermission> permissions = new List<SecurityPermission>();

        [DataMember]
        public DateTime time = DateTime.Now;
    }

    /// <summary>
    /// A list of permissions, as returned by GetCurrentUserEffectivePermissions and
    /// GetAllPermissionsForApplication.
    /// </summary>
    [CollectionDataContract]
    public class SecurityPermissionCollection : List<SecurityPermission>
    {
        public SecurityPermissionCollection()
        {
        }

        public SecurityPermissionCollection(IEnumerable<SecurityPermission> permissions) : base(permissions)
        {
        }
    }

    /// <summary>
    /// Display names keyed by permission (the dynamic permission names).
    /// </summary>
    [CollectionDataContract]
    public class SecurityPermissionDictionary : Dictionary<SecurityPermission, string>
    {
    }

    public enum AccountType
    {
        User,
        Group
    }

    /// <summary>
    /// A Windows account or group. Name and the name field hold the same value: SecurityQuery
    /// reads user.name, the account lookups set Name.
    /// </summary>
    [DataContract]
    public class UserAccount
    {
        [DataMember]
        public string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string LogonName { get; set; }

        [DataMember]
        public string SID { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public AccountType AccountType { get; set; }

        /// <summary>
        /// When SIDLookup last used this entry; kept locally only.
        /// </summary>
        public DateTime lastUsed;
    }

    /// <summary>
    /// Rights on a vault path, as bit masks (FileSecurityQuery.requested and allowed). List, Open,
    /// Edit, Full and Owner are the named levels a user is given; each includes the one before.
    /// </summary>
    [Flags]
    public enum FileSystemPermission : uint
    {
        None = 0,
        Read = 0x0001,
        Write = 0x0002,
        Insert = 0x0004,
        Delete = 0x0008,
        ReadRevision = 0x0010,
        ReadAttributes = 0x0020,
        Search = 0x0040,
        SecurityAdmin = 0x0080,
        FileRead = 0x0100,
        FileWrite = 0x0200,

        List = Search | ReadAttributes,
        Open = List | Read | ReadRevision | FileRead,
        Edit = Open | Write | Insert | FileWrite,
        Full = Edit | Delete,
        Owner = Full | SecurityAdmin
    }
}
