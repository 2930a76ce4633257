/*
 * Keeps a process-wide cache of Windows account data: the groups of each user, keyed by SID, and
 * lists of all users and all groups. Building the singleton starts a long-running background task.
 * That task first loads the process account's groups, then wakes every UpdateInterval to drop
 * entries idle longer than ItemRemoveTime and refresh stale ones. Callers read through
 * GetGroupsOfUser, which fills new entries on a worker thread and waits with a timeout, or through
 * UpdateGroupsOfUser, which fills on the calling thread with a given identity. GetAllPrincipalData
 * merges domain and local-machine principals into one dictionary keyed by SID.
 */
using System.Runtime.Caching;
using System;
using System.DirectoryServices.AccountManagement;
using System.Management;
using System.Security.Principal;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Linq;
using Seagull.Framework.Utility;

namespace Seagull.Framework.ActiveDirectory
{
    public sealed class ActiveDirCache
    {
        #region Member Variables

        private static readonly Logging.Log _log = new Logging.Log();

        /// <summary>
        /// isThreadSafe makes concurrent first reads of Instance build exactly one cache, and with
        /// it exactly one background task.
        /// </summary>
        private static Lazy<ActiveDirCache> _instance = new Lazy<ActiveDirCache>(() => new ActiveDirCache(), isThreadSafe: true);

        /// <summary>
        /// Each timing is read from DiagnosticOptions once, on first use, with the matching
        /// _Default constant as fallback and the _Min constant passed as minValue; after that it
        /// stays fixed for the life of the process.
        /// </summary>
        private static Lazy<TimeSpan> _updateInterval = new Lazy<TimeSpan>(() => GetUpdateInterval());
        private static Lazy<TimeSpan> _itemRemoveTime = new Lazy<TimeSpan>(() => GetItemRemoveTime());
        private static Lazy<TimeSpan> _itemExpireTime = new Lazy<TimeSpan>(() => GetItemExpireTime());
        private static Lazy<TimeSpan> _itemInUseTime = new Lazy<TimeSpan>(() => GetItemInUseTime());

        /// <summary>
        /// In minutes: data older than the expire time is refreshed, entries not accessed for the
        /// remove time are dropped, only entries accessed within the in-use time get a background
        /// refresh, and the interval is the pause between background passes.
        /// </summary>
        public const int ActiveDirCacheItemExpireTimeInMinutes_Default = 30;    //TimeSpan.FromMinutes(30)
        public const int ActiveDirCacheItemExpireTimeInMinutes_Min = 5;         //TimeSpan.FromMinutes(5)

        public const int ActiveDirCacheItemRemoveTimeInMinutes_Default = 60;    //TimeSpan.FromMinutes(60)
        public const int ActiveDirCacheItemRemoveTimeInMinutes_Min = 5;         //TimeSpan.FromMinutes(5)

        public const int ActiveDirCacheItemInUseTimeInMinutes_Default = 15;     //TimeSpan.FromMinutes(15)
        public const int ActiveDirCacheItemInUseTimeInMinutes_Min = 1;          //TimeSpan.FromMinutes(1)

        public const int ActiveDirCacheUpdateIntervalInMinutes_Default = 5;     //TimeSpan.FromMinutes(5)
        public const int ActiveDirCacheUpdateIntervalInMinutes_Min = 1;         //TimeSpan.FromMinutes(1)

        /// <summary>
        /// Case-insensitive keys, so SIDs that differ only in letter case share one entry.
        /// </summary>
        private ConcurrentDictionary<string, ActiveDirUserGroupsCacheItem> _userCacheItems = new ConcurrentDictionary<string, ActiveDirUserGroupsCacheItem>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Both "all" items are created only on first read, and the update loop swaps in a new
        /// unstarted Lazy once they sit idle, so their data is loaded again only when someone asks.
        /// </summary>
        private Lazy<ActiveDirAllUsersCacheItem> _allUsersCacheItem = new Lazy<ActiveDirAllUsersCacheItem>(() => new ActiveDirAllUsersCacheItem());
        private Lazy<ActiveDirAllGroupsCacheItem> _allGroupsCacheItem = new Lazy<ActiveDirAllGroupsCacheItem>(() => new ActiveDirAllGroupsCacheItem());

        /// <summary>
        /// Set and cleared together by UpdateEnabled; a non-null task means the update loop is
        /// running.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        private Task _updatingTask;

        private static TimeSpan UpdateInterval => _updateInterval.Value;
        private static TimeSpan ItemExpireTime => _itemExpireTime.Value;
        private static TimeSpan ItemInUseTime => _itemInUseTime.Value;
        private static TimeSpan ItemRemoveTime => _itemRemoveTime.Value;

        private static TimeSpan GetUpdateInterval(bool writeToLog = true)
        {
            return TimeSpan.FromMinutes(DiagnosticOptions.GetIntValue(DiagnosticOptions.OptionName.ActiveDirCacheUpdateIntervalInMinutes, ActiveDirCacheUpdateIntervalInMinutes_Default, minValue: ActiveDirCacheUpdateIntervalInMinutes_Min, writeToLog: writeToLog));
        }

        private static TimeSpan GetItemExpireTime(bool writeToLog = true)
        {
            return TimeSpan.FromMinutes(DiagnosticOptions.GetIntValue(DiagnosticOptions.OptionName.ActiveDirCacheItemExpireTimeInMinutes, ActiveDirCacheItemExpireTimeInMinutes_Default, minValue: ActiveDirCacheItemExpireTimeInMinutes_Min, writeToLog: writeToLog));
        }

        private static TimeSpan GetItemInUseTime(bool writeToLog = true)
        {
            return TimeSpan.FromMinutes(DiagnosticOptions.GetIntValue(DiagnosticOptions.OptionName.ActiveDirCacheItemInUseTimeInMinutes, ActiveDirCacheItemInUseTimeInMinutes_Default, minValue: ActiveDirCacheItemInUseTimeInMinutes_Min, writeToLog: writeToLog));
        }

        private static TimeSpan GetItemRemoveTime(bool writeToLog = true)
        {
            return TimeSpan.FromMinutes(DiagnosticOptions.GetIntValue(DiagnosticOptions.OptionName.ActiveDirCacheItemRemoveTimeInMinutes, ActiveDirCacheItemRemoveTimeInMinutes_Default, minValue: ActiveDirCacheItemRemoveTimeInMinutes_Min, writeToLog: writeToLog));
        }

        /// <summary>
        /// Forces all four lazy timings now, so each option is read and logged here rather than at
        /// some later first use.
        /// </summary>
        public static void AccessLayValuesAndWriteLog()
        {
            new List<Func<TimeSpan>> { () => UpdateInterval, () => ItemExpireTime, () => ItemInUseTime, () => ItemRemoveTime }.ForEach(func => func());
        }
        #endregion



        private ActiveDirCache()
        {
            // Turning updates on here starts the background loop as soon as Instance is first
            // read.
            UpdateEnabled = true;
        }

        public bool UpdateEnabled
        {
            get
            {
                return _updatingTask != null;
            }
            set
            {
                // Enabling creates a new token and task only when none exists, so setting true
                // twice starts one loop.
                if (value)
                {
                    if (_updatingTask == null)
                    {
                        _cancelTokenSource = new CancellationTokenSource();
                        _updatingTask = StartUpdatingTask(_cancelTokenSource.Token);
                    }
                }
                else
                {
                    if (_updatingTask != null)
                    {
                        try
                        {
                            // Cancel wakes the loop's WaitOne, and Wait blocks until the current
                            // pass finishes. Any exception from these calls is swallowed, and both
                            // fields are cleared anyway.
                            _cancelTokenSource.Cancel();
                            _updatingTask.Wait();
                            _cancelTokenSource.Dispose();
                        }
                        catch { }
                    }

                    _cancelTokenSource = null;
                    _updatingTask = null;
                }
            }
        }

        public static ActiveDirCache Instance => _instance.Value;

        /// <summary>
        /// Reading this property creates the groups item if needed and asks it for data, with
        /// CancellationToken.None and 60 in the argument position where GetGroupsOfUser passes its
        /// timeoutMs.
        /// </summary>
        public Dictionary<string, PrincipalData> AllGroups => _allGroupsCacheItem.Value.GetData(CancellationToken.None, 60);

        public Dictionary<string, PrincipalData> AllUsers => _allUsersCacheItem.Value.GetData(CancellationToken.None, 60);
        
        public PrincipalData GetPrincipalData(string sid, bool isGroup) 
        {
            // A group lookup always goes through AllGroups and may start loading every group. A
            // user lookup only uses the user list if it was already created. So calling
            // GetPrincipalData(sid, false) before anything has read AllUsers returns null instead
            // of listing every user.
            var all = isGroup ? AllGroups : _allUsersCacheItem.IsValueCreated ? AllUsers : null;
            if(all != null && all.ContainsKey(sid))
            {
                return all[sid];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches the members without caching on every call. On any exception it logs a trace and
        /// returns an empty list with retrievedCompletely still false, so callers can tell a failed
        /// query from an empty group.
        /// </summary>
        public IEnumerable<string> GetMembersOfGroupFromComputerStore(string groupSid, CancellationToken cancelToken, out bool retrievedCompletely)
        {
            retrievedCompletely = false;

                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    var useComputerStore = false;
                    var members = ActiveDirGroupMembersFromComputerStoreCacheItem.GetUsersOfGroupFromComputerStoreNonCached(groupSid, useComputerStore);
                    retrievedCompletely = true;
                    return members;
                }
                catch (Exception ex)
                {
                    _log.Trace("GetMembersOfGroupFromComputerStore failed. Details: {0}", ex.Message);
                }
                
                return new List<string>();
        }

        public IEnumerable<PrincipalData> GetGroupsOfUser(string userSid, string userName, CancellationToken cancelToken, out bool isDomainUser, out bool retrievedCompletely)
        {
            // Default wait of 60000 ms, that is 60 seconds.
            return GetGroupsOfUser(userSid, userName, cancelToken, timeoutMs: 60000, isDomainUser: out isDomainUser, retrievedCompletely: out retrievedCompletely);
        }
        
        public IEnumerable<PrincipalData> GetGroupsOfUser(string userSid, string userName, CancellationToken cancelToken, double timeoutMs, out bool isDomainUser, out bool retrievedCompletely)
        {

                retrievedCompletely = false;
                isDomainUser = false;
                bool isNewItem;
                // Only the call that actually inserted the entry starts its first fill. Concurrent
                // first requests for the same SID therefore start one update, and every request
                // then waits on the same item.
                var item = GetUserGroupsCacheItem(userSid, userName, out isNewItem);

                if (isNewItem)
                {
                    Task.Factory.StartNew(() => item.UpdateSynchronously());
                }

                if (item != null)
                {
                    var data = item.GetData(cancelToken, timeoutMs);

                    // True only when the item's last completed update falls within ItemExpireTime,
                    // 30 minutes by default. A result that timed out, or that is served from older
                    // data, reports false.
                    retrievedCompletely = item.IsUpdateCompletedWithin(ItemExpireTime);
                    isDomainUser = item.IsDomainUser;

                    if (data != null)
                    {
                        return data;
                    }
                }

                // Callers never get null, only an empty list, when no data is available.
                return new List<PrincipalData>();

        }

        public void UpdateGroupsOfUser(string userSid, string userName, WindowsIdentity windowsIdentity, CancellationToken cancelToken)
        {

                bool isNewItem;
                var item = GetUserGroupsCacheItem(userSid, userName, out isNewItem);

                // Runs on the caller's thread with the supplied identity. An existing entry is
                // refreshed only if IsUpdatingItemRequired holds. With defaults, data fetched 40
                // minutes ago and accessed 5 minutes ago is refreshed, but the same data accessed
                // 20 minutes ago is not.
                if(isNewItem || IsUpdatingItemRequired(item))
                {
                    item.UpdateSynchronously(windowsIdentity);
                }

        }

        private ActiveDirUserGroupsCacheItem GetUserGroupsCacheItem(string userSid, string userName, out bool isNewItem)
        {
            ActiveDirUserGroupsCacheItem item = null;
            isNewItem = false;

            // TryGetValue first avoids building an item for a SID already cached. GetOrAdd settles
            // races, and comparing references tells whether this call's instance is the one
            // stored.
            if (!_userCacheItems.TryGetValue(userSid, out item))
            {
                var newItem = new ActiveDirUserGroupsCacheItem(userSid, userName);
                item = _userCacheItems.GetOrAdd(userSid, newItem);
                isNewItem = item == newItem;
            }

            return item;
        }

        private Task StartUpdatingTask(CancellationToken cancelToken)
        {
            // LongRunning gives the loop its own thread. WaitOne returns true once the token is
            // cancelled, which ends the loop. Otherwise it times out after UpdateInterval and a
            // pass runs.
            Task task = new Task(() =>
                                    {
                                        // The returned list is discarded; the call only seeds the
                                        // cache entry for the account the process runs as.
                                        QueryCurrentUserGroups();
                                        while (!cancelToken.WaitHandle.WaitOne(UpdateInterval))
                                        {
                                            // Any exception in a pass is swallowed, including the
                                            // cancellation thrown inside
                                            // UpdateCacheItemsSynchronously. The next WaitOne then
                                            // sees the cancelled token and exits.
                                            try
                                            {
                                                UpdateCacheItemsSynchronously<ActiveDirUserGroupsCacheItem, IEnumerable<PrincipalData>>(_userCacheItems, cancelToken);

                                                // The IsValueCreated checks keep a pass from loading
                                                // all users or all groups when nobody has asked for
                                                // them.
                                                if (_allUsersCacheItem.IsValueCreated)
                                                {
                                                    // With defaults, a list unread for more than 60
                                                    // minutes is discarded. Otherwise it is refreshed
                                                    // once its data is over 30 minutes old. Unlike user
                                                    // entries, this refresh does not depend on
                                                    // ItemInUseTime.
                                                    if (DateTime.UtcNow - _allUsersCacheItem.Value.LastAccessTime > ItemRemoveTime)
                                                    {
                                                        _allUsersCacheItem = new Lazy<ActiveDirAllUsersCacheItem>(() => new ActiveDirAllUsersCacheItem());
                                                    }
                                                    else
                                                    {
                                                        if (DateTime.UtcNow - _allUsersCacheItem.Value.DataRetrievedTime > ItemExpireTime)
                                                        {
                                                            _allUsersCacheItem.Value.UpdateSynchronously();
                                                        }
                                                    }
                                                }

                                                if (_allGroupsCacheItem.IsValueCreated)
                                                {
                                                    if (DateTime.UtcNow - _allGroupsCacheItem.Value.LastAccessTime > ItemRemoveTime)
                                                    {
                                                        // Same idle-drop and refresh rule as for all users
                                                        // above.
                                                        _allGroupsCacheItem = new Lazy<ActiveDirAllGroupsCacheItem>(() => new ActiveDirAllGroupsCacheItem());
                                                    }
                                                    else
                                                    {
                                                        if (DateTime.UtcNow - _allGroupsCacheItem.Value.DataRetrievedTime > ItemExpireTime)
                                                        {
                                                            _allGroupsCacheItem.Value.UpdateSynchronously();
                                                        }
                                                    }
                                                }
                                            }
                                            catch { }

                                            _log.Trace("ActiveDirCache Update completed");
                                        }

                                        _log.Info("ActiveDirCache Update terminated");
                                    }, cancelToken, TaskCreationOptions.LongRunning);

            task.Start();
            return task;
        }

        private IEnumerable<PrincipalData> QueryCurrentUserGroups()
        {
                try
                {
                    var windowsIdentity = WindowsIdentity.GetCurrent();

                    // The process account's groups are queried only when it is not LocalSystem.
                    // This call waits up to the 60-second default of GetGroupsOfUser, and failures
                    // are logged as warnings with an empty list returned.
                    if (!windowsIdentity.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
                    {
                        _log.Info("Current User is {0} and not LocalSystem. Query its group information.", windowsIdentity.User.Value);

                        bool isDomainUser;
                        bool isRetrievedCompletely;
                        return GetGroupsOfUser(windowsIdentity.User.Value, windowsIdentity.Name, CancellationToken.None, out isDomainUser, out isRetrievedCompletely);
                    }
                    else
                    {
                        _log.Info("Current User is LocalSystem. Don't query its group information.");
                    }
                }
                catch (Exception ex)
                {
                    _log.Warning("Failed to query current user groups. Details: {0}", ex.Message);
                }

                return new List<PrincipalData>();
        }

        private void UpdateCacheItemsSynchronously<TCacheItem, TData>(ConcurrentDictionary<string, TCacheItem> cacheItems, CancellationToken cancelToken) where TCacheItem : ActiveDirCacheItem<TData>
        {
            TCacheItem userItem;
            // Stale keys are collected first and removed afterwards.
            var keysToRemove = new List<KeyValuePair<string, TCacheItem>>();

            foreach (var kvp in cacheItems)
            {
                userItem = kvp.Value;

                if (DateTime.UtcNow - userItem.LastAccessTime > ItemRemoveTime)
                {
                    keysToRemove.Add(kvp);
                }
            }

            // Throws OperationCanceledException when shutdown was requested, before any removal or
            // refresh; the loop's catch absorbs it.
            cancelToken.ThrowIfCancellationRequested();
            keysToRemove.ForEach(keyValuePair => cacheItems.TryRemove(keyValuePair.Key, out userItem));

            // Only items whose IsValid is true are refreshed, one after another on the update
            // thread.
            foreach (var item in cacheItems.Values.Where(item => item.IsValid))
            {
                if (IsUpdatingItemRequired(item))
                {
                    item.UpdateSynchronously();
                }
            }

        }

        private bool IsUpdatingItemRequired<TData>(ActiveDirCacheItem<TData> item)
        {
            // Both must hold. With defaults of 30 minutes to expire and 15 minutes in use:
            // retrieved 31 minutes ago and accessed 10 minutes ago gives true. Accessed 16 minutes
            // ago gives false, and that entry simply waits until it is removed after 60 idle
            // minutes.
            return DateTime.UtcNow - item.DataRetrievedTime > ItemExpireTime && DateTime.UtcNow - item.LastAccessTime < ItemInUseTime;
        }

        /// <summary>
        /// Get All the groups or the users who are on domain or on machine.
        /// "isComplete" is set to false if querying the domain or the machine failed.
        /// </summary>
        internal static Dictionary<string, PrincipalData> GetAllPrincipalData(bool collectGroups, out bool isComplete)
        {
            bool internalIsComplete = true;
            Dictionary<string, PrincipalData> sidToPrincipalDictionary = new Dictionary<string, PrincipalData>();

            try
            {
                // This is the machine's DNS domain name. On a machine outside any domain it is
                // empty, so the domain query is skipped without marking the result incomplete.
                var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

                if (!string.IsNullOrWhiteSpace(domainName))
                {
                    bool isCollectGroups = collectGroups;
                    GetPrincipalDataByContextType(sidToPrincipalDictionary, ContextType.Domain, domainName, isCollectGroups);
                }
            }
            catch (Exception ex)
            {
                _log.Warning("Domain GetAllPrincipalData failed. collectGroup = {0}, ex = {1}", collectGroups, ex.Message);
                internalIsComplete = false;
            }

            try
            {
                bool isCollectGroups = collectGroups;
                // The machine query runs even when the domain query failed. A local principal with
                // the same SID as a domain one overwrites it, because the dictionary indexer
                // replaces entries.
                GetPrincipalDataByContextType(sidToPrincipalDictionary, ContextType.Machine, Environment.MachineName, isCollectGroups);
            }
            catch (Exception ex)
            {
                _log.Warning("Machine GetAllPrincipalData failed. collectGroup = {0}, ex = {1}", collectGroups, ex.Message);
                internalIsComplete = false;
            }

            isComplete = internalIsComplete;
            return sidToPrincipalDictionary;
        }


        private static void GetPrincipalDataByContextType(Dictionary<string, PrincipalData> sidToPrincipalDictionary, ContextType contextType, string contextName, bool collectGroups)
        {
            // An empty GroupPrincipal or UserPrincipal used as the query filter matches every
            // principal of that kind in the context. Exceptions are not caught here; they reach
            // GetAllPrincipalData, which logs them.
            using ( var context = new PrincipalContext(contextType, contextName) )
            using (var principal = collectGroups ? (Principal)new GroupPrincipal(context) : new UserPrincipal(context))
            using (var searcher = new PrincipalSearcher(principal))
            using (var principalSearchResult = searcher.FindAll())
            {
                string principalSid;

                foreach (var resultPrincipal in principalSearchResult)
                {
                    // Each result is disposed once its PrincipalData is built. A repeated SID
                    // keeps the last result.
                    using (resultPrincipal)
                    {
                        principalSid = resultPrincipal.Sid.ToString();
                        sidToPrincipalDictionary[principalSid] = new PrincipalData(resultPrincipal);
                    }
                }
            }
        }
    }
}
