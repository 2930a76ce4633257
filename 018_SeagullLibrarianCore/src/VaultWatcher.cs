namespace Seagull.Librarian.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Seagull.Services.SecuritySettings.Client;

    /// <summary>
    /// This class generates events whenever a transaction to a monitored folder occurs  
    /// A folder selected in constructor. Watcher will watch all files under this folder 
    /// and, if WatchSubfolders is set, its subfolders
    /// </summary>
    public class VaultWatcher : IDisposable
    {
        #region Events
        /// <summary>
        /// Event fired when a file is checked in <para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> CheckedIn;

        /// <summary>
        /// Event fired when a file is checked out <para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> CheckedOut;

        /// <summary>
        /// Event fired when a checkout is undone<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> CheckoutUndone;

        /// <summary>
        /// Event fired when a comment is added to an item<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> CommentAdded;

        /// <summary>
        /// Event fired when a file is added<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> FileAdded;

        /// <summary>
        /// Event fired when a file is deleted<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> FileDeleted;

        /// <summary>
        /// Event fired when a file is moved or renamed or both<para />
        /// </summary>
        public event EventHandler<VaultWatcherRenameArgs> FileRenamed;

        /// <summary>
        /// Event fired when a file is undeleted<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> FileUndeleted;

        /// <summary>
        /// Event fired when a folder is added<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> FolderAdded;

        /// <summary>
        /// Event fired when a folder is deleted<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> FolderDeleted;

        /// <summary>
        /// Event fired when a file is rolled back<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> RolledBack;

        /// <summary>
        /// Event fired wher the workflow state of a file is changed<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> WorkflowStateChanged;

        /// <summary>
        /// Event fired when there is a watcher error<para />
        /// </summary>
        public event EventHandler<VaultWatcherArgs> WatcherErrorOccurred;

        /// <summary>
        /// Raises the ArgsEvent event
        /// </summary>
        protected virtual void OnCheckedIn(VaultWatcherArgs e)
        {
            // Each raiser runs its handlers synchronously on the watcher thread, so a slow handler
            // delays the next poll.
            if (CheckedIn != null)
            {
                CheckedIn(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnCheckedOut(VaultWatcherArgs e)
        {
            if (CheckedOut != null)
            {
                CheckedOut(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnCheckoutUndone(VaultWatcherArgs e)
        {
            if (CheckoutUndone != null)
            {
                CheckoutUndone(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnCommentAdded(VaultWatcherArgs e)
        {
            if (CommentAdded != null)
            {
                CommentAdded(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnFileAdded(VaultWatcherArgs e)
        {
            if (FileAdded != null)
            {
                FileAdded(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnFileDeleted(VaultWatcherArgs e)
        {
            if (FileDeleted != null)
            {
                FileDeleted(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherRenameArgs event
        /// </summary>
        protected virtual void OnFileRenamed(VaultWatcherRenameArgs e)
        {
            if (FileRenamed != null)
            {
                FileRenamed(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnFileUndeleted(VaultWatcherArgs e)
        {
            if (FileUndeleted != null)
            {
                FileUndeleted(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnFolderAdded(VaultWatcherArgs e)
        {
            if (FolderAdded != null)
            {
                FolderAdded(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnFolderDeleted(VaultWatcherArgs e)
        {
            if (FolderDeleted != null)
            {
                FolderDeleted(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnRolledBack(VaultWatcherArgs e)
        {
            if (RolledBack != null)
            {
                RolledBack(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnWorkflowStateChanged(VaultWatcherArgs e)
        {
            if (WorkflowStateChanged != null)
            {
                WorkflowStateChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the VaultWatcherArgs event
        /// </summary>
        protected virtual void OnWatcherError(VaultWatcherArgs e)
        {
            if (WatcherErrorOccurred != null)
            {
                WatcherErrorOccurred(this, e);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// Stores folder VaultItem this watcher monitors
        /// </summary>
        private VaultItem m_rootFolder;

        /// <summary>
        /// Stores the DbConnection to the Library database
        /// </summary>
        private DbConnection m_dbConnection;

        /// <summary>
        /// Timestamp of the last transaction seen. Intially set to null to indicate that
        /// watch has not been run yet.
        /// </summary>
        private long? m_lastTransactionID = null;

        /// <summary>
        /// to store search filter, initially set to empty string
        /// </summary>
        private string m_searchFilter = String.Empty;

        /// <summary>
        /// stores how often to poll the Vault
        /// </summary>
        private TimeSpan m_pollInterval = new TimeSpan(0, 0, 0, 1);

        /// <summary>
        /// The thread to use for watching vault
        /// </summary>
        private Thread m_watchThread;

        /// <summary>
        /// Stores boolean value to indicate if the watcher has started watching
        /// </summary>
        private bool m_isWatching;

        /// <summary>
        /// Required properties to cache up to make client-side rendering faster.
        /// </summary>
        internal static readonly VaultItem.Property[] CachedProperties = new VaultItem.Property[] {
				VaultItem.Property.Comment,
				VaultItem.Property.CreatedTime,
				VaultItem.Property.HeadRevision,
				VaultItem.Property.IsDeleted,
				VaultItem.Property.IsDirectory,
				VaultItem.Property.IsInDraft,
				VaultItem.Property.IsPublished,
				VaultItem.Property.ItemID,
				VaultItem.Property.Locked,              
				VaultItem.Property.LockedByUser,
				VaultItem.Property.ModifiedTime,
				VaultItem.Property.Name,
				VaultItem.Property.Path,
				VaultItem.Property.Revision,
				VaultItem.Property.RevisionTransaction,
				VaultItem.Property.Size,
				VaultItem.Property.State,
				VaultItem.Property.Transaction,
				VaultItem.Property.TransactionPath,
				VaultItem.Property.TransactionID
            };

        /// <summary>
        /// wildcard string if set
        /// </summary>
        private string m_searchFilterWildcard;

        /// <summary>
        /// regular expression if set
        /// </summary>
        private string m_searchFilterRegex;

        /// <summary>
        /// set filter if non-null
        /// </summary>
        private bool m_searchFilterSet;

        /// <summary>
        /// stores the regex search filter used for watching
        /// </summary>
        private Regex m_regex;

        /// <summary>
        /// stores the filter type
        /// </summary>
        private SearchFilter m_searchFilterType;

        /// <summary>
        /// Stores whether subfolders are watched as well
        /// </summary>
        private bool m_searchSubfolders;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Constructs a VaultWatcher object for a folder
        /// </summary>
        /// <param name="folderName">full path of the folder to watch</param>
        public VaultWatcher(String folderName)
        {
            // An empty path is rejected with the same exception as a null one.
            if (String.IsNullOrEmpty(folderName))
            {
                throw new ArgumentNullException("folderName");
            }

            // The root folder is loaded once here. Its path is used as the folder key for every
            // later frame.
            using (new ScopedSecurityContext())
            {
                m_rootFolder = Vault.Get(folderName, CachedProperties);
            }
            // The connection is created here but not opened.
            m_dbConnection = DataAccess.VaultProvider.CreateConnection();
        }

        /// <summary>
        /// Constructs a VaultWatcher object for a folder
        /// </summary>
        /// <param name="folder"> VaultItem representing root folder to watch</param>
        public VaultWatcher(VaultItem folder)
            : this(folder.Path)
        {
        }

        #endregion
        #region Properites

        /// <summary>
        /// Sets whether or not to watch subfolders, false by default
        /// </summary>
        /// <value>
        /// true if watching subfolders, false otherwise
        /// </value>
        public bool WatchSubfolders
        {
            set
            {
                m_searchSubfolders = value;
            }

            get
            {
                return m_searchSubfolders;
            }
        }

        /// <summary>
        /// Search filter for which files to watch, can be set to either Wildcard or RegularExpression
        /// </summary>
        /// <value>
        /// one of the SearchFilter enum value
        /// </value>
        public SearchFilter SearchFilterType
        {
            set
            {
                // The filter type decides whether m_regex ignores case, and that is fixed when
                // Watch starts. A running watch is therefore stopped and started again to pick up
                // the change.
                bool wasWatching = m_isWatching;
                if (wasWatching)
                {
                    StopWatching();
                }

                m_searchFilterType = value;
                if (wasWatching)
                {
                    StartWatching();
                }
            }
            get
            {
                return m_searchFilterType;
            }
        }

        /// <summary>
        /// get the filter pattern set
        /// </summary>
        /// <value></value>
        public string SearchFilterString
        {
            get
            {
                // With no filter set this returns the empty string.
                if (!m_searchFilterSet)
                {
                    return m_searchFilter;
                }

                switch (m_searchFilterType)
                {
                    case SearchFilter.WildCard:
                        return m_searchFilterWildcard;
                    case SearchFilter.RegularExpression:
                        return m_searchFilterRegex;
                    default:
                        return m_searchFilter;
                }
            }
            set
            {
                // The pattern is compiled only when the thread starts, so a running watch is
                // restarted. The restart also clears m_lastTransactionID, and the new watch starts
                // from the current time.
                bool wasWatching = m_isWatching;
                if (wasWatching)
                {
                    StopWatching();
                }
                // Null or empty turns filtering off; the stored pattern strings for each type are
                // kept.
                if (String.IsNullOrEmpty(value))
                {
                    m_searchFilter = String.Empty;
                    m_searchFilterSet = false;
                    if (wasWatching)
                    {
                        StartWatching();
                    }
                    return;
                }
                switch (m_searchFilterType)
                {
                    case SearchFilter.WildCard:
                        m_searchFilterWildcard = value;
                        // A wildcard becomes an anchored regex. For example, "*.btw" is escaped to
                        // "\*\.btw", and the replacements turn it into "^.*\.btw$". A '?' becomes
                        // '.'. The conversion uses the filter type in effect at this moment, so
                        // set SearchFilterType before setting the string.
                        m_searchFilter = "^" + Regex.Escape(value).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                        break;
                    case SearchFilter.RegularExpression:
                        m_searchFilterRegex = value;
                        m_searchFilter = value;
                        break;
                    default:
                        break;
                }
                m_searchFilterSet = true;
                if (wasWatching)
                {
                    StartWatching();
                }
            }
        }

        /// <summary>
        /// Specifies type of search filter being used
        /// </summary>
        public enum SearchFilter
        {
            /// <summary>
            /// use wildcards for matching
            /// </summary>
            WildCard,
            /// <summary>
            /// use regular expressions for matching
            /// </summary>
            RegularExpression
        };

        /// <summary>
        /// set/get polling interval
        /// </summary>
        /// <value></value>
        public TimeSpan PollInterval
        {
            set
            {
                // Zero is accepted; a zero interval polls continuously with the 10 ms pause. The
                // new value is used from the next sleep onward, without a restart.
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentException("PollInterval must be positive", "PollInterval");
                }
                m_pollInterval = value;
            }
            get
            {
                return m_pollInterval;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Create a dictionary containing all folders within startingFolder as
        /// keys and  VaultItems as values.  Uses the m_searchSubfolders field
        /// to determine if the dictionary should contain folders only one deep
        /// of subfolders.
        /// </summary>
        /// <param name="startingFolder">root folder where 
        /// to start getting the listing of subfolders. 
        /// if null starts from the vault root
        /// </param>
        /// <returns></returns>
        internal Dictionary<string, VaultItem> BuildVaultFolderDictionary(VaultItem startingFolder)
        {
            Dictionary<string, VaultItem> folderDictionary = new Dictionary<string, VaultItem>();
            ReadOnlyCollection<VaultItem> folderList;
            ListingFlags flags;
            using (new ScopedSecurityContext())
            {
                // A null starting folder is keyed by the vault root string with a null value. Code
                // reading the values must allow for that.
                if (startingFolder == null)
                {
                    folderDictionary.Add(Constants.VaultRootString, null);
                }
                else
                {
                    // If the watched folder no longer exists, an empty dictionary comes back. The
                    // next comparison then raises FolderDeleted for every folder seen before,
                    // including the root.
                    if (!Vault.Exists(startingFolder.Path))
                    {
                        return folderDictionary;
                    }
                    folderDictionary.Add(startingFolder.Path, startingFolder);
                }

                flags = ListingFlags.HideFiles | ListingFlags.HideDeleted;

                // m_searchSubfolders is read on every frame, so WatchSubfolders takes effect on
                // the next poll without a restart. Turning it on raises FolderAdded for each newly
                // included subfolder, and turning it off raises FolderDeleted for each one
                // dropped.
                if (m_searchSubfolders)
                {
                    if (startingFolder != null)
                    {
                        folderList = Vault.GetDirectoryListing(startingFolder.Path, flags | ListingFlags.Recursive);
                    }
                    else
                    {
                        folderList = Vault.GetDirectoryListing(Constants.VaultRootString, flags | ListingFlags.Recursive);
                    }
                }
                else
                {
                    if (startingFolder != null)
                    {
                        folderList = Vault.GetDirectoryListing(startingFolder.Path, flags);
                    }
                    else
                    {
                        folderList = Vault.GetDirectoryListing(Constants.VaultRootString, flags);
                    }
                }

                // Set up a Dictionary for easy lookup of folders.
                foreach (VaultItem folder in folderList)
                {
                    // Dictionary.Add throws if the listing returns a path that is already a key.
                    folderDictionary.Add(folder.Path, folder);
                }
            }

            return folderDictionary;
        }

        /// <summary>
        /// Process one frame of transactions since ProcessFrame was last called.  Called
        /// by the watcher thread, but can be called independently for debug.
        /// </summary>
        /// <param name="watchStartTime">
        /// this is the time when the watcher started watching. 
        /// This is used when the watcher initially comes up to 
        /// get all the transactions occurring since this point.
        /// </param>
        /// <param name="lastFolderDictionary">
        /// Dictionary containing the VaultItems for all of the folders.
        /// </param>
        /// <returns>New folder dictionary</returns>
        internal Dictionary<string, VaultItem> ProcessFrame(DateTime watchStartTime, Dictionary<string, VaultItem> lastFolderDictionary)
        {
            Dictionary<string, VaultItem> currentFolderDictionary = null;

            using (new ScopedSecurityContext(ScopedSecurityContext.UISuppression.Disable))
            {
                // Folder adds and deletes are found by comparing a fresh listing with the previous
                // frame's listing, not from the transaction log. The first frame compares against
                // the listing Watch built just before, so folders that already exist raise no
                // events.
                currentFolderDictionary = BuildVaultFolderDictionary(m_rootFolder);
            }


            // Check for added or deleted folders.
            foreach (string folderFullName in currentFolderDictionary.Keys)
            {
                VaultItem item = currentFolderDictionary[folderFullName];
                if (!lastFolderDictionary.ContainsKey(folderFullName))
                {
                    OnFolderAdded(new VaultWatcherArgs(item,
                                                       item.Path,
                                                       TransactionType.Add));
                }
            }

            foreach (string folderFullName in lastFolderDictionary.Keys)
            {
                if (!currentFolderDictionary.ContainsKey(folderFullName))
                {
                    VaultItem item = lastFolderDictionary[folderFullName];
                    OnFolderDeleted(new VaultWatcherArgs(item,
                                                      item.Path,
                                                      TransactionType.Delete));
                }
            }


            // Grab all transactions that occurred to this folder since
            // the last poll.
            VaultTransactionCollection transactionCollection;

            // A null ID means this is the first frame since the watch started, or since
            // StopWatching reset it. Only the first frame uses the time window from watchStart to
            // now.
            if (!m_lastTransactionID.HasValue)
            {
                transactionCollection = GetTransactions(null,
                                           watchStartTime,
                                           DateTime.Now);
            }
            else
            {
                transactionCollection = GetTransactions(m_lastTransactionID,
                                        null,
                                        null);
            }

            // by this time we've got the events we need. Now go through 
            // the event trace one by one and find out the file path and the transactio type and
            // raise appropriate event
            foreach (VaultTransaction item in transactionCollection)
            {
                // Set the ID of the last transaction seen in this polling cycle, so when we come
                // back around we don't see any transactions which we have already alerted on.
                if (!m_lastTransactionID.HasValue || (m_lastTransactionID.HasValue && m_lastTransactionID.Value < item.TransactionID))
                {
                    m_lastTransactionID = item.TransactionID;
                }

                string transactionFilePath = item.Path;

                // if watching certain type of file, match the file path with the matching criteria
                // if it doesn't match just ignore the event in this poll cycle
                if (m_searchFilterSet && !m_regex.IsMatch(transactionFilePath))
                {
                    continue;
                }

                string parentFolderOfFile = GetFolderNameOfFile(transactionFilePath);

                // if the parent folder of the file is not be watchwd
                // then just ignore; renames are sorted out by ProcessRenameTransaction
                if (item.TypeOfTransaction != TransactionType.Rename)
                {
                    if (!m_searchSubfolders)
                    {
                        if (parentFolderOfFile != m_rootFolder.Path)
                        {
                            continue;
                        }
                    }
                    else if (!currentFolderDictionary.ContainsKey(parentFolderOfFile) &&
                        !lastFolderDictionary.ContainsKey(parentFolderOfFile))
                    {
                        continue;
                    }
                }

                VaultItem vaultItem = null;
                // We also need to get a handle to the VaultItem for this file before
                // we fire the event. Other implementation would result in event being
                // delayed which can give the wrong impression that events were not immediately
                // followed by the handlers specified by the callers.
                try
                {
                    using (new ScopedSecurityContext(ScopedSecurityContext.UISuppression.Disable))
                    {
                        // The item is fetched before the event is raised, so handlers get it
                        // together with the notification. A file that can no longer be fetched
                        // raises WatcherErrorOccurred and ends the frame.
                        vaultItem = Vault.Get(transactionFilePath, CachedProperties);
                    }
                }
                catch (VaultException vf_ex)
                {
                    // We couldn't get the VaultItem for this file, probably because the file was
                    // deleted already. We'll fire off the VaultWatcherEvent with the path of this file
                    // as a VaultItem failed to be constructed
                    OnWatcherError(new VaultWatcherArgs("Unable to get file " +
                                             transactionFilePath +
                                             ": " +
                                             vf_ex.Message));
                    // Ending the frame here leaves the rest of this batch unraised for now.
                    // m_lastTransactionID has only advanced to the failing item, so the next poll
                    // queries from there. The folder dictionary is still returned, so the folder
                    // events already raised are not repeated.
                    return currentFolderDictionary;
                }

                string transactionComment = item.Comment;
                using (new ScopedSecurityContext(ScopedSecurityContext.UISuppression.Disable))
                {
                    switch (item.TypeOfTransaction)
                    {
                        case TransactionType.CheckIn:
                            OnCheckedIn(new VaultWatcherArgs(vaultItem,
                                                          vaultItem.Path,
                                                          TransactionType.CheckIn,
                                                          transactionComment));
                            break;
                        case TransactionType.CheckOut:
                            OnCheckedOut(new VaultWatcherArgs(vaultItem,
                                                           vaultItem.Path,
                                                           TransactionType.CheckOut,
                                                           transactionComment));
                            break;
                        // A Revert transaction is reported as CheckoutUndone.
                        case TransactionType.Revert:
                            OnCheckoutUndone(new VaultWatcherArgs(vaultItem,
                                                               vaultItem.Path,
                                                               TransactionType.Revert,
                                                               transactionComment));
                            break;
                        case TransactionType.AddComment:
                            OnCommentAdded(new VaultWatcherArgs(vaultItem,
                                                             vaultItem.Path,
                                                             TransactionType.AddComment,
                                                             transactionComment));
                            break;
                        case TransactionType.Add:
                            OnFileAdded(new VaultWatcherArgs(vaultItem,
                                                             vaultItem.Path,
                                                             TransactionType.Add,
                                                             transactionComment));
                            break;
                        case TransactionType.Delete:
                            OnFileDeleted(new VaultWatcherArgs(vaultItem,
                                                               vaultItem.Path,
                                                               TransactionType.Delete,
                                                               transactionComment));
                            break;
                        case TransactionType.Rename:
                            // here we have to figure out if the rename is about
                            // a file TO this folder, or an FROM this folder.
                            ProcessRenameTransaction(vaultItem, currentFolderDictionary, transactionComment);

                            break;
                        case TransactionType.Undelete:
                            OnFileUndeleted(new VaultWatcherArgs(vaultItem,
                                                               vaultItem.Path,
                                                               TransactionType.Undelete,
                                                               transactionComment));
                            break;
                        case TransactionType.Rollback:
                            OnRolledBack(new VaultWatcherArgs(vaultItem,
                                                            vaultItem.Path,
                                                            TransactionType.Rollback,
                                                            transactionComment));
                            break;
                        case TransactionType.ChangeState:
                            OnWorkflowStateChanged(new VaultWatcherArgs(vaultItem,
                                                                     vaultItem.Path,
                                                                     TransactionType.ChangeState,
                                                                     transactionComment));
                            break;

                        default:
                            // Transaction types not listed here are reported through
                            // WatcherErrorOccurred and do not stop the frame.
                            OnWatcherError(new VaultWatcherArgs("Unrecognized action " + item.TypeOfTransaction + " for file " + item.Path));
                            break;
                    }
                }
            }

            return currentFolderDictionary;
        }

        /// <summary>
        /// Determine if the rename is about a file to or from this folder.
        /// The file is renamed only if it has been moved to the same folder.
        /// Otherwise, the file is either added or deleted.
        /// </summary>
        /// <param name="item">The item to be renamed or moved.</param>
        /// <param name="folderDictionary">The dictionary of folders
        /// maintained by this class</param>
        /// <param name="transactionComment">The transaction comment</param>
        private void ProcessRenameTransaction(VaultItem item, Dictionary<string, VaultItem> folderDictionary, string transactionComment)
        {
            string folderPathOfFile = GetFolderNameOfFile(item.Path);

            // get the previous path
            List<VaultItem.Property> propertyList = new List<VaultItem.Property>();
            propertyList.Add(VaultItem.Property.TransactionPath);
            ReadOnlyCollection<VaultItem> itemHistory = Vault.GetFileHistory(item.Path, propertyList);

            // With fewer than two history entries, FileRenamed is raised with an empty old path,
            // whatever folders are being watched.
            if (itemHistory.Count < 2)
            {
                // We only have one entry in the file history, cannot find a previous name
                OnFileRenamed(new VaultWatcherRenameArgs(item,
                             item.Path,
                             String.Empty,
                             TransactionType.Rename,
                             transactionComment));
                return;
            }

            // The entry before the last one in the file history holds the old path.
            string previousFileName = itemHistory[itemHistory.Count - 2].TransactionPath;
            string previousFolderName = GetFolderNameOfFile(previousFileName);

            // A move between two watched folders raises FileAdded for the new path and FileDeleted
            // for the old one, not FileRenamed. FileRenamed is raised only when the folder stays
            // the same.
            if (m_searchSubfolders)
            {
                if (folderDictionary.ContainsKey(folderPathOfFile))
                {
                    if (folderPathOfFile == previousFolderName)
                    {
                        OnFileRenamed(new VaultWatcherRenameArgs(
                                     item,
                                     item.Path,
                                     previousFileName,
                                     TransactionType.Rename,
                                     transactionComment));
                    }
                    else
                    {
                        OnFileAdded(new VaultWatcherArgs(item,
                                                       item.Path,
                                                       TransactionType.Add,
                                                       transactionComment));
                    }
                }
                if (folderDictionary.ContainsKey(previousFolderName))
                {
                    if (folderPathOfFile != previousFolderName)
                    {
                        VaultItem itemToBeDeleted = new VaultItem();
                        itemToBeDeleted.IsDirectory = false;
                        itemToBeDeleted.Path = previousFileName;
                        itemToBeDeleted.Name = item.Name;

                        OnFileDeleted(new VaultWatcherArgs(itemToBeDeleted,
                                                           previousFileName,
                                                           TransactionType.Delete,
                                                           transactionComment));
                    }
                }
            }
            else
            {
                // Without subfolders only the root folder counts. A move into it raises FileAdded,
                // a move out raises FileDeleted, and a rename within it raises FileRenamed.
                if (folderPathOfFile == m_rootFolder.Path)
                {
                    if (previousFolderName == folderPathOfFile)
                    {
                        OnFileRenamed(new VaultWatcherRenameArgs(
                                 item,
                                 item.Path,
                                 previousFileName,
                                 TransactionType.Rename,
                                 transactionComment));

                    }
                    else
                    {
                        OnFileAdded(new VaultWatcherArgs(item,
                                                   item.Path,
                                                   TransactionType.Add,
                                                   transactionComment));
                    }
                }
                else if (previousFolderName == m_rootFolder.Path)
                {
                    VaultItem itemToBeDeleted = new VaultItem();
                    itemToBeDeleted.IsDirectory = false;
                    itemToBeDeleted.Path = previousFileName;
                    itemToBeDeleted.Name = item.Name;

                    OnFileDeleted(new VaultWatcherArgs(itemToBeDeleted,
                                                       previousFileName,
                                                       TransactionType.Delete,
                                                       transactionComment));
                }
            }
        }

        /// <summary>
        /// Performs the watch on its own thread
        /// </summary>
        /// <param name="watchStartTime">
        /// when was the watch started
        /// </param>
        internal void Watch(object watchStartTime)
        {
            // The flag is set here on the watcher thread, not by StartWatching. It only reads true
            // once this thread has begun running.
            m_isWatching = true;
            DateTime watchStart = (DateTime)watchStartTime;

            // Do initial population of the folder dictionary.
            Dictionary<string, VaultItem> folderDictionary = null;
            using (new ScopedSecurityContext(ScopedSecurityContext.UISuppression.Disable))
            {
                folderDictionary = BuildVaultFolderDictionary(m_rootFolder);
            }

            switch (m_searchFilterType)
            {
                case SearchFilter.WildCard:
                    // Only wildcard patterns are matched case-insensitively; regular expressions
                    // are matched exactly as written. The Regex is compiled once, when the thread
                    // starts, which is why changing the filter string or type restarts the watch.
                    m_regex = new Regex(m_searchFilter, RegexOptions.IgnoreCase);
                    break;
                case SearchFilter.RegularExpression:
                default:
                    // no case specific - same pattern for both filter types
                    m_regex = new Regex(m_searchFilter);
                    break;
            }

            while (true)
            {
                DateTime pollStart = DateTime.Now;
                Dictionary<string, VaultItem> tempFolderDictionary = ProcessFrame(watchStart, folderDictionary);
                DateTime pollEnd = DateTime.Now;
                // ProcessFrame returns null only if BuildVaultFolderDictionary does; the previous
                // listing is then kept for the next comparison.
                if (tempFolderDictionary != null)
                {
                    folderDictionary = tempFolderDictionary;
                }
                TimeSpan processFrameDuration = pollEnd.Subtract(pollStart);

                // Sleep off the time left in the PollInterval
                if (m_pollInterval.TotalMilliseconds <= processFrameDuration.TotalMilliseconds)
                {
                    // Processing took longer than the poll interval; sleep for a little bit
                    // here to let other threads get some much needed attention.
                    Thread.Sleep(10);

                }
                else
                {
                    Thread.Sleep(m_pollInterval.Subtract(processFrameDuration));
                }
            }
        }

        /// <summary>
        /// Returns all libdata transactions between
        /// ticksFromTime and ticksToTime.
        /// </summary>
        /// <param name="transactionID">
        /// beginning transaction, if set all, newer indexes are returned
        /// </param>
        /// <param name="startTime">
        /// starting time grab transactions
        /// </param>
        /// <param name="endTime">
        /// ending time to stop grabbing the transactions
        /// </param>
        /// <returns>new transaction</returns>
        internal VaultTransactionCollection GetTransactions(long? transactionID,
                                    DateTime? startTime,
                                    DateTime? endTime)
        {
            // The full form is "EXEC SPGetLibTransactions
            // @BeginningTransactionID=@BeginningTransactionID, @UseLocalDateTimeFilter=1,
            // @StartTime=@StartTime, @EndTime=@EndTime". The comma before the time part is added
            // only when an ID is also given. With neither an ID nor both times, no arguments are
            // passed.
            string commandString = "EXEC SPGetLibTransactions";

            if (transactionID.HasValue)
            {
                commandString += " @BeginningTransactionID=@BeginningTransactionID";
            }

            bool filterByTime = startTime.HasValue && endTime.HasValue;

            if (filterByTime)
            {
                if (transactionID.HasValue)
                {
                    commandString += ",";
                }

                // The Kind of startTime alone picks a local or a UTC filter. DateTime.Now is
                // Local, so the first poll always uses the local filter.
                if (startTime.Value.Kind == DateTimeKind.Local)
                {
                    commandString += " @UseLocalDateTimeFilter=1";
                }
                else
                {
                    commandString += " @UseUTCDateTimeFilter=1";
                }

                commandString += ", @StartTime=@StartTime, @EndTime=@EndTime";
            }

            DataTable table = new DataTable();
            using (DbCommand oCmd = DataAccess.VaultProvider.CreateCommand())
            {
                if (m_dbConnection.State == ConnectionState.Closed)
                    m_dbConnection = DataAccess.VaultProvider.CreateConnection();

                oCmd.Connection = m_dbConnection;
                oCmd.CommandText = commandString;

                if (transactionID.HasValue)
                {
                    AddParameter(oCmd, "@BeginningTransactionID", transactionID.Value);
                }

                if (filterByTime)
                {
                    // Times are sent as Ticks in Int64 parameters, not as DateTime values.
                    AddParameter(oCmd, "@StartTime", startTime.Value.Ticks);
                    AddParameter(oCmd, "@EndTime", endTime.Value.Ticks);
                }

                using (DbDataAdapter oDbAdapter = DataAccess.VaultProvider.CreateDataAdapter())
                {
                    oDbAdapter.SelectCommand = oCmd;
                    oDbAdapter.Fill(table);
                }
            }

            // The rows are bound to transactions after the adapter and command are disposed. The
            // DataTable holds the data on its own.
            return VaultTransactionCollection.Bind(table);
        }

        /// <summary>
        /// Adds a 64-bit integer parameter to a command
        /// </summary>
        /// <param name="command">command to add the parameter to</param>
        /// <param name="name">name of the parameter</param>
        /// <param name="value">value of the parameter</param>
        private static void AddParameter(DbCommand command, string name, long value)
        {
            // All parameters are typed Int64 so that IDs and tick counts go to the procedure as
            // 64-bit integers.
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = DbType.Int64;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Get the folder name of the file used as key for the folder dictionary
        /// </summary>
        /// <param name="path">full path of the file</param>
        /// <returns></returns>
        private string GetFolderNameOfFile(string path)
        {
            // find the parent folder's name of the file just renamed if any
            int index = path.LastIndexOf('/');
            // When the last '/' is at index 5 the slash is kept in the returned folder name; at
            // any other index it is dropped. For example, "a/b/c.btw" gives "a/b". A path with no
            // '/' (index -1), or with its only '/' at index 0, is returned unchanged. The result
            // is compared with dictionary keys and with m_rootFolder.Path, so any change here must
            // keep it in the same form as those paths.
            if (index == 5)
                ++index;

            // if the folder name is valid
            if (index > 0)
            {
                return path.Substring(0, index);
            }

            return path;
        }

        /// <summary>
        /// Asynchronously calls Watch()
        /// </summary>
        public void StartWatching()
        {
            DateTime watchStart = DateTime.Now;

            // A second call made while the watch is running does nothing. watchStart is taken
            // before the check, so the thread's time window starts at the call.
            if (!m_isWatching)
            {
                m_watchThread = new Thread(Watch);
                // As a background thread, it does not keep the process alive.
                m_watchThread.IsBackground = true;
                m_watchThread.Start(watchStart);
            }
        }

        /// <summary>
        /// Stops a VaultWatcher instance from watching
        /// </summary>
        public void StopWatching()
        {
            if (m_isWatching)
            {
                // The thread is aborted wherever it is, possibly in the middle of raising an
                // event.
                m_watchThread.Abort();
                m_isWatching = false;
                // Clearing the ID makes the next start query by time from its own start time.
                // Transactions made while stopped are never reported.
                m_lastTransactionID = null;
            }
        }


        /// <summary>
        /// Stops all watching and closes all handles in the member vault
        /// and finishes any outstanding requests.  Upon return this
        /// object is no longer usable
        /// </summary>
        /// <remarks>
        /// Safe to call multiple times
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_isWatching)
                {
                    m_watchThread.Abort();
                    // Join waits until the aborted thread has ended before the connection it uses
                    // is disposed.
                    m_watchThread.Join();
                    m_isWatching = false;
                    // After this, a second call finds m_isWatching false and m_dbConnection null,
                    // and does nothing.
                    m_lastTransactionID = null;
                }
                if (m_dbConnection != null)
                {
                    m_dbConnection.Dispose();
                    m_dbConnection = null;
                }
            }
        }

        /// <summary>
        /// calls <see cref="Dispose(bool)"/> to do the actual disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // A finalizer would have nothing left to do once the thread and connection are
            // released.
            GC.SuppressFinalize(this);
        }
        
        #endregion
    }
}
