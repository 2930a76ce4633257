/*
 * Caches, per user, which permissions and file permission bits a transaction has already granted,
 * so that repeated checks inside the same transaction skip the SecurityManager. The constructor
 * reads the security XML once to decide whether diagnostic mode is on. BeginTransaction and
 * EndTransaction nest through a depth counter: the outermost Begin sets bypass mode, and the
 * outermost End or a Reset drops every user cache. HasPermissions runs under the lock, asks the
 * manager only for what the cache lacks, merges in the cached grants, and stores new grants only
 * while a transaction is open. The suppression flags are counters, so nested suppress and end
 * calls balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.Principal;

using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
    // Service included by this client for some of the methods
    // internal to this project.
    internal class SecurityContextOverride : SecurityContext
    {
        // If a transaction is going on.
        private long _transactionDepth;
        // Suppress User interface
        private long _suppressUI;
        // Supress logging
        private long _suppressLog;
        //Prevent re-entry
        private int _reentryCount;
        // Prompt only once.
        private bool _promptedOnce;

        // Whether the client starts in diag mode.
        private bool _diagnosticMode;
        // Helps with bypassing quickly.
        private bool _bypassMode;
        // If we are skipping the double prompt check
        private bool _skipDoublePromptChecks;

        // Cached results per user.
        private Dictionary<string, UserCache> users = new Dictionary<string, UserCache>();
        // For locking
        private object _lock = new object();


        // Constructor
        internal SecurityContextOverride()
        {
            // If reading or parsing the security XML throws, the empty catch below leaves
            // diagnostic mode off.
            try
            {
                string securityMode = null;
                string secXmlString = SecurityManager.Instance.GetSecurityXmlDocument();

                if (!string.IsNullOrEmpty(secXmlString))
                {
                    SecurityXmlDoc secXml = new SecurityXmlDoc();
                    if (secXml.Load(secXmlString))
                    {
                        securityMode = secXml.Security.Mode;
                    }
                }
                // Diagnostic mode turns on only for the exact mode "Diagnostic"; empty XML, a
                // failed load or any other mode leaves it false.
                if (securityMode != null && securityMode == "Diagnostic")
                {
                    _diagnosticMode = true;
                }
            }
            catch (System.Exception)
            {
                ;
            }
        }


        // Check bypass
        protected override bool IsBypassMode()
        {
            return _bypassMode;
        }

        // Set Bypass Mode.  Done at start of a transaction.
        protected override void SetBypassMode()
        {
            // Bypass holds only when not in diagnostic mode and the service reports security
            // disabled; it is re-evaluated at the outermost BeginTransaction and on every clean.
            _bypassMode = !_diagnosticMode && !SecurityManager.Instance.IsSecurityEnabled();
        }


        // Suppress UI
        public override void SuppressUI()
        {
            // A counter rather than a bool, so with two SuppressUI calls and one EndUISuppression
            // the count is 1 and the UI stays suppressed.
            Interlocked.Increment(ref _suppressUI);
        }

        // End Supress UI
        public override void EndUISuppression()
        {
            Interlocked.Decrement(ref _suppressUI);
        }

        // Is Suppress UI on?
        public override bool IsUIsuppressed()
        {
            // Any nonzero count reads as suppressed.
            return (Interlocked.Read(ref _suppressUI) == 0 ? false : true);
        }


        // Suppress Logging.
        public override void SuppressLogging()
        {
            Interlocked.Increment(ref _suppressLog);
        }

        // Supress logging end.
        public override void EndLogSuppression()
        {
            Interlocked.Decrement(ref _suppressLog);
        }

        // Is logging Supressed.
        public override bool IsLogSuppressed()
        {
            // Same counting rule as UI suppression: any nonzero count means logging is suppressed.
            return (Interlocked.Read(ref _suppressLog) == 0 ? false : true);
        }



        // Overridden as HasPermissions
        protected override bool HasPermissions(List<FileSecurityQuery> fileSecurityQuery,
                                               List<SecurityPermission> requestedPermissions,
                                               out List<SecurityPermission> allowed,
                                               out List<SecurityPermission> potential,
                                               bool suppressLogging, bool suppressUI,
                                               string userName = null)
        {
            // Set first so that every early return hands back empty lists.
            allowed = new List<SecurityPermission>();
            potential = new List<SecurityPermission>();

            // A transaction counts as open while the depth is nonzero.
            bool transactionState = (Interlocked.Read(ref _transactionDepth) == 0 ? false : true);

            // In diagnostic mode every check outside a transaction is denied without calling the
            // manager.
            if (_diagnosticMode && !transactionState)
            {
                return false;
            }

            UserCache userResults;

            lock (_lock)
            {
                // EntryCount raises _reentryCount for the length of this block; a lock is
                // re-entrant on the same thread, so a nested call from inside the manager sees a
                // count of 2 and is denied.
                using (new EntryCount())
                {
                    if (_reentryCount > 1)
                    {
                        return false;
                    }

                    // A null userName falls back to the current Windows identity, and the cache is
                    // keyed by that name.
                    userName = userName ?? WindowsIdentity.GetCurrent().Name;
                    if (users.ContainsKey(userName))
                    {
                        userResults = users[userName];
                    }
                    else
                    {
                        users.Add(userName, userResults = new UserCache());
                    }

                    bool needsRefresh = false;
                    foreach (FileSecurityQuery fsq in fileSecurityQuery)
                    {
                        // A path not yet cached is stored with no bits and forces a call to the
                        // manager.
                        if (!userResults.previouslyAllowedFilePermissions.ContainsKey(fsq.path))
                        {
                            userResults.previouslyAllowedFilePermissions.Add(fsq.path, 0u);
                            needsRefresh = true;
                        }
                        else
                        {
                            uint allowedFilePerms = userResults.previouslyAllowedFilePermissions[fsq.path];
                            // Reuses cached bits, for example cached 0b0101 with requested 0b0111
                            // gives allowed 0b0101, which differs from requested and forces a
                            // refresh.
                            fsq.allowed = allowedFilePerms & fsq.requested;
                            // needed again if the requested is higher than the allowed.
                            if (fsq.requested != fsq.allowed)
                            {
                                needsRefresh = true;
                            }
                        }
                    }

                    // Only permissions not already cached are sent on; Except also drops
                    // duplicates in the request.
                    List<SecurityPermission> requestedPerms = new List<SecurityPermission>(requestedPermissions.Except(userResults.previouslyAllowedPermissions));

                    // If we have no requested list to server and no file paths need a refresh.
                    if (requestedPerms.Count == 0 && !needsRefresh)
                    {
                        // Everything was cached, so the caller's own requested list is returned as
                        // allowed.
                        allowed = requestedPermissions;
                        return true;
                    }

                    // Call into the Manager.
                    SecurityManager.Instance.HasPermissions(requestedPerms, out allowed, out potential, fileSecurityQuery, !suppressUI, suppressLogging, userName);

                    // Track that we have allowed the prompt so we don't prompt again.
                    _promptedOnce = _diagnosticMode && (_promptedOnce || (!suppressUI && allowed.Count > 0));

                    // Mark as allowed permissions
                    allowed.AddRange(requestedPermissions.Intersect(userResults.previouslyAllowedPermissions));

                    // Grants are cached only inside a transaction and only when logging is not
                    // suppressed.
                    if (transactionState && allowed.Count > 0 && !suppressLogging)
                    {
                        userResults.previouslyAllowedPermissions.AddRange(allowed);
                        // remove non-distinct Entries
                        IEnumerable<SecurityPermission> intersection = userResults.previouslyAllowedPermissions.Distinct();
                        // The list is replaced only when Distinct found duplicates.
                        if (intersection.Count() != userResults.previouslyAllowedPermissions.Count)
                        {
                            userResults.previouslyAllowedPermissions = intersection.ToList();
                        }
                    }

                    foreach (FileSecurityQuery fsq in fileSecurityQuery)
                    {
                        if (transactionState && !suppressLogging)
                        {
                            // OR accumulates bits across calls, so a cached 0b0101 plus a new
                            // grant of 0b0010 becomes 0b0111.
                            userResults.previouslyAllowedFilePermissions[fsq.path] |= fsq.allowed;
                        }
                    }
                }
            }

            // finally check if we are through
            foreach (FileSecurityQuery fsq in fileSecurityQuery)
            {
                // Any file whose allowed bits fall short of its requested bits fails the whole
                // check.
                if (fsq.allowed != fsq.requested)
                {
                    return false;
                }
            }

            // Succeeds when the manager's grants plus the cached ones number as many as were
            // requested.
            return allowed.Count == requestedPermissions.Count;
        }

        #region Transaction Support


        // Open a transaction
        public override void BeginTransaction()
        {
            lock (_lock)
            {
                // Bypass mode is refreshed only when the outermost transaction opens.
                if (_transactionDepth == 0)
                {
                    SetBypassMode();
                }
                _transactionDepth++;
            }
        }

        // End A transaction
        public override void EndTransaction()
        {
            lock (_lock)
            {
                // Only the outermost EndTransaction clears the caches.
                _transactionDepth--;
                if (_transactionDepth == 0)
                {
                    CleanTransaction();
                }
            }
        }

        // Reset the transactions.
        public override void ResetTransaction()
        {
            lock (_lock)
            {
                // Clears the caches at once but leaves the depth as it is.
                CleanTransaction();
            }
        }

        // Cleans all of the transaction state.
        private void CleanTransaction()
        {
            // Dropping every user cache makes the next checks ask the manager again.
            _promptedOnce = false;
            users.Clear();

            SetBypassMode();
        }

        // Skips the double prompt check.
        public override void DisableDoublePromptCheck()
        {
            _skipDoublePromptChecks = true;
        }


        #endregion

        #region Inner Classes
        // Provides auto incrementation and decrementation
        // of the reentry count for HasPermissions.
        private class EntryCount : IDisposable
        {
            private bool _disposed;

            /// <summary>
            /// Counts this entry through the shared Instance, which must be a
            /// SecurityContextOverride.
            /// </summary>
            public EntryCount()
            {
                ((SecurityContextOverride)Instance).EntryCountInc();
            }

            /// <summary>
            /// If Dispose is never called, the finalizer still lowers the count.
            /// </summary>
            ~EntryCount()
            {
                this.Dispose();
            }

            public void Dispose()
            {
                // Guards against a second decrement when both Dispose and the finalizer run.
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                ((SecurityContextOverride)Instance).EntryCountDec();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Per-user grants for one transaction: file path to granted bitmask, and the list of
        /// granted permissions.
        /// </summary>
        internal class UserCache
        {
            // Support for Effective Permissions.
            internal Dictionary<string, uint> previouslyAllowedFilePermissions = new Dictionary<string, uint>();
            internal List<SecurityPermission> previouslyAllowedPermissions = new List<SecurityPermission>();
        }
        #endregion Inner Classes


        #region ChangeIndependence Support Methods

        // Called by the constructor
        internal void EntryCountInc()
        {
            // Called from the using block in HasPermissions, which runs under _lock.
            _reentryCount++;
        }
        // Called by the Dispose of inner class
        internal void EntryCountDec()
        {
            _reentryCount--;
        }

        #endregion ChangeIndependence Support Methods
    }
}
