namespace Seagull.Framework.ActiveDirectory
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;
    using System.Net.NetworkInformation;

    /// <summary>
    /// All users of the domain and of this machine, keyed by SID.
    /// </summary>
    internal class ActiveDirAllUsersCacheItem : ActiveDirCacheItem<Dictionary<string, PrincipalData>>
    {
        public ActiveDirAllUsersCacheItem()
            : base("AllUsers")
        {
            this.UpdateSynchronously();
        }

        protected override Dictionary<string, PrincipalData> GetDataNonCached(out bool isComplete)
        {
            bool allGroups = false;
            return ActiveDirCache.GetAllPrincipalData(allGroups, out isComplete);
        }
    }

    /// <summary>
    /// The security groups one user belongs to. The user is looked up in the domain first, then on
    /// this machine.
    /// </summary>
    internal class ActiveDirUserGroupsCacheItem : ActiveDirCacheItem<IEnumerable<PrincipalData>>
    {
        private readonly string _userSid;

        public ActiveDirUserGroupsCacheItem(string userSid, string userName)
            : base(string.IsNullOrEmpty(userName) ? userSid : userName)
        {
            this._userSid = userSid;
        }

        /// <summary>
        /// True once the user has been found in the domain.
        /// </summary>
        public bool IsDomainUser { get; private set; }

        public override bool IsValid
        {
            get { return !string.IsNullOrWhiteSpace(this._userSid); }
        }

        protected override IEnumerable<PrincipalData> GetDataNonCached(out bool isComplete)
        {
            isComplete = false;
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (!string.IsNullOrWhiteSpace(domainName))
            {
                var groups = GetGroups(ContextType.Domain, domainName);
                if (groups != null)
                {
                    this.IsDomainUser = true;
                    isComplete = true;
                    return groups;
                }
            }

            var machineGroups = GetGroups(ContextType.Machine, Environment.MachineName);
            isComplete = machineGroups != null;
            return machineGroups ?? new List<PrincipalData>();
        }

        private List<PrincipalData> GetGroups(ContextType contextType, string contextName)
        {
            using (var context = new PrincipalContext(contextType, contextName))
            using (var user = UserPrincipal.FindByIdentity(context, IdentityType.Sid, this._userSid))
            {
                if (user == null)
                    return null;

                var groups = new List<PrincipalData>();
                foreach (var group in user.GetAuthorizationGroups())
                {
                    using (group)
                    {
                        groups.Add(new PrincipalData(group));
                    }
                }
                return groups;
            }
        }
    }

    /// <summary>
    /// The members of a group, read from the domain or from this machine's own account store.
    /// </summary>
    internal static class ActiveDirGroupMembersFromComputerStoreCacheItem
    {
        /// <summary>
        /// SIDs of the users in the group (nested groups expanded).
        /// </summary>
        public static IEnumerable<string> GetUsersOfGroupFromComputerStoreNonCached(string groupSid, bool useComputerStore)
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            bool useMachine = useComputerStore || string.IsNullOrWhiteSpace(domainName);
            using (var context = useMachine ? new PrincipalContext(ContextType.Machine, Environment.MachineName)
                                            : new PrincipalContext(ContextType.Domain, domainName))
            using (var group = GroupPrincipal.FindByIdentity(context, IdentityType.Sid, groupSid))
            {
                if (group == null)
                    return new List<string>();

                return group.GetMembers(true).Select(member => member.Sid.Value).ToList();
            }
        }
    }
}
